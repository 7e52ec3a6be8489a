using System.Linq;
using D;
using Game;
using Xunit;
using static TableDriver;

[assembly: CollectionBehavior( DisableTestParallelization = true )]

public class RuleTests
{
	[Fact]
	public void MisereLeadPlaysTheStoredSpareCard()
	{
		PuzzleForm table = Dealt();
		Line[] hands = Hands( table );
		Set( table , "g" , 1 );
		table.SetCurrentStep( 0 , TileMask.Sixteen );
		ColorPalette spare = hands[1].Cast<ColorPalette>().First( card => card.O > 4 );
		var analysis = new HandAnalyzer( hands , new Line() , 1 , true , true );
		analysis.SpareTile = new ColorPalette( spare.P , spare.O );
		table.State.Snapshots[0] = analysis;
		Invoke( table , "ApplyHint" );
		Assert.Same( spare , ( ( Line ) Get( table , "d" ) )[0] );
	}
}
