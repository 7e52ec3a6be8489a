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

	[Fact]
	public void FollowingSuitShowsNoVoidInTrumps()
	{
		PuzzleForm table = Dealt();
		Line[] hands = Hands( table );
		int led = Enumerable.Range( 1 , 4 ).First( suit => hands[1].Q( suit ) != 0 && hands[2].Q( suit ) != 0 );
		int trump = Enumerable.Range( 1 , 4 ).First( suit => suit != led && hands[2].Q( suit ) != 0 );
		table.SetCurrentStep( trump , TileMask.Two );
		Invoke( table , "C" , hands[1].X( led ) , hands[1] );
		Invoke( table , "C" , hands[2].X( led ) , hands[2] );
		Set( table , "g" , 2 );
		Invoke( table , "AdvanceTurn" );
		Assert.NotEmpty( table.State.Matcher.K( 0 , 2 , trump ) );
	}
}
