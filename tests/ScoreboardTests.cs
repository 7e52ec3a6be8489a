using System.Collections;
using System.Drawing;
using System.Reflection;
using Game;
using Xunit;

public class ScoreboardTests
{
	// Seat 0 reaches the target of 10 and passes 3 to seat 1; seat 1 passes 2 on to seat 2; seat 2
	// overshoots with nobody left to take it; BalanceScores then shares out the totals left.
	static void Play(int seats)
	{
		Scoreboard.ResetPlayers(seats);
		Scoreboard.CurrentTotal = 10;
		Scoreboard.RecordScore(0, 20);
		Scoreboard.RecordScore(1, 5);
		Scoreboard.SettleScore(0, 6);
		Scoreboard.SettleScore(0, 7);
		Scoreboard.SettleScore(1, 9);
		if (seats == 3)
		{
			Scoreboard.RecordScore(2, 8);
			Scoreboard.AdjustScore(2, 0, 15);
			Assert.False(Scoreboard.AreAllFinished());
			Scoreboard.SettleScore(2, 12);
		}
		Assert.True(Scoreboard.AreAllFinished());
		Scoreboard.BalanceScores();
	}

	static PlayerColumn Seat(int seat)
	{
		var players = (ArrayList)typeof(Scoreboard).GetField("players", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
		return (PlayerColumn)players[seat];
	}

	[Fact]
	public void ThreeSeatsCrossTheTarget()
	{
		Play(3);
		// Lowest total 4 comes off all; seat 0's 16 left gives 53 to each other, seat 1's 1 gives 3.
		Assert.Equal(new[] { 33, 0, 53, 20, 68, 3 }, new[] { Seat(0).GetColumnValue(0), Seat(0).GetColumnValue(1), Seat(1).GetColumnValue(0), Seat(1).GetColumnValue(1), Seat(2).GetColumnValue(0), Seat(2).GetColumnValue(1) });
		Assert.All(new[] { 0, 1, 2 }, seat => Assert.Equal(0, Seat(seat).LatestTotal));
	}

	[Fact]
	public void AFourFigureSumCutsTheOtherColumnToo()
	{
		var column = new PlayerColumn(0, true);
		for (int i = 0; i < 3; i++)
			column.PushColumnValue(10, 1);
		column.PushColumnValue(10, 0);
		column.PushColumnValue(990, 0);
		column.PushColumnValue(10, 1);
		column.PushColumnValue(10, 1);
		// One entry in column 0 and two in column 1.
		Assert.True(column.TryGetColumnLabel(out string text, out Point position, 2));
		Assert.False(column.TryGetColumnLabel(out text, out position, 3));
		Assert.Equal(50, column.GetColumnValue(1));
	}

	[Theory]
	[InlineData(2)]
	[InlineData(3)]
	public void DrawsTheSheetWithTurnedFigures(int seats)
	{
		Play(seats);
		Scoreboard.SignPrefixes = new[] { "+", "=" };
		var views = new D.PlayerView[seats];
		for (int i = 0; i < seats; i++)
			views[i] = new D.PlayerView("Seat" + i, "" + i, 0, 0, 0);
		using (var bitmap = new Bitmap(496, 376))
		{
			using (var graphics = Graphics.FromImage(bitmap))
				Scoreboard.DrawScoreboard(graphics, views, new Rectangle(0, 0, 496, 376));
			Color back = bitmap.GetPixel(1, 1);
			// The scratch box is cleared, and seat 1's first total shows turned where it belongs.
			Rectangle box = Scoreboard.LabelBounds;
			Assert.Equal(0, Count(bitmap, box, back));
			Assert.True(Count(bitmap, seats == 3 ? new Rectangle(243, 125, 32, 18) : new Rectangle(416, 128, 32, 18), back) > 10);
		}
	}

	static int Count(Bitmap bitmap, Rectangle area, Color back)
	{
		int count = 0;
		for (int y = area.Top; y < area.Bottom; y++)
			for (int x = area.Left; x < area.Right; x++)
				if (bitmap.GetPixel(x, y) != back)
					count++;
		return count;
	}
}
