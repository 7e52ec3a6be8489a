using Xunit;
public class SmokeTests
{
	[Fact]
	public void Deck()
	{
		var line = new D.Line();
		line.Add(new D.ColorPalette(1, 8));
		Assert.Equal(1, line.Q(1));
	}
}
