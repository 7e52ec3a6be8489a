// The computer seats' bidding (HandAnalyzer) and card choices (MatchResolver) on dealt hands; a card is written suit * 10 + rank.
using System.Collections;
using System.Linq;
using D;
using Game;
using Xunit;

public class AnalysisTests
{
	static Line Hand( string cards )
	{
		var hand = new Line();
		foreach ( int card in cards.Split( new[] { ' ' } , System.StringSplitOptions.RemoveEmptyEntries ).Select( int.Parse ) )
			hand.Add( new ColorPalette( card / 10 , card % 10 ) );
		return hand;
	}

	static Line[] Deal( string seat0 , string seat1 , string seat2 ) => new[] { Hand( seat0 ) , Hand( seat1 ) , Hand( seat2 ) };

	static string Cards( IEnumerable cards ) => string.Join( " " , cards.Cast<ColorPalette>().Select( card => card.Suit * 10 + card.Rank ) );

	static string Card( ColorPalette card ) => card == null ? "" : Cards( new[] { card } );

	static ArrayList List( string values ) => new ArrayList( values.Split( ' ' ).Select( int.Parse ).ToArray() );

	[Theory]
	// Five trumps to the ace and a top in every side suit: all ten tricks, one off for fewer than six trumps.
	[InlineData( "13 12 11 26 25 24 36 35 47 46" , "18 17 16 15 14 28 27 38 37 48" , "23 22 34 33 32 45 44 43 42 41" , "21 31" , true , TileMask.ThirtyTwo , 1 , 9 )]
	// Three tops in each suit and no long suit: no trump, the ten tricks less 2 with the spare, less 3 without.
	[InlineData( "15 14 13 12 11 25 24 23 22 21" , "18 17 16 28 27 26 38 37 36 48" , "35 34 33 32 31 45 44 43 42 41" , "47 46" , true , TileMask.Eight , 0 , 8 )]
	[InlineData( "15 14 13 12 11 25 24 23 22 21" , "18 17 16 28 27 26 38 37 36 48" , "35 34 33 32 31 45 44 43 42 41" , "47 46" , false , TileMask.Four , 0 , 7 )]
	// Middling cards under the first seat's tops: three tricks at most, a pass.
	[InlineData( "18 17 16 28 27 26 38 37 36 48" , "15 14 13 25 24 23 35 34 45 44" , "12 11 22 21 33 32 31 43 42 41" , "47 46" , true , TileMask.None , 0 , 0 )]
	public void BidFollowsTheTricksTheHandTakes( string seat0 , string seat1 , string seat2 , string extra , bool withSpare , TileMask result , int bestSeat , int bestScore )
	{
		var analysis = new HandAnalyzer( Deal( seat0 , seat1 , seat2 ) , Hand( extra ) , 1 , withSpare , false );
		Assert.Equal( result , analysis.Result );
		Assert.Equal( bestSeat , analysis.BestSeat );
		Assert.Equal( bestScore , analysis.BestScore );
	}

	[Theory]
	// Low runs everywhere; the talon's two aces are the set-aside pair.
	[InlineData( "17 16 14 12 25 24 22 36 34 32" , "15 13 11 23 21 33 31 45 43 41" , "27 26 38 37 35 48 47 46 44 42" , "18 28" , false , TileMask.Sixteen , "18 28" , "" )]
	// A third ace has no place: no misère, and the hand is too weak for a bid.
	[InlineData( "17 16 14 12 25 24 22 36 34 32" , "18 15 13 11 23 21 33 31 43 41" , "27 26 38 37 35 47 46 45 44 42" , "28 48" , true , TileMask.None , "" , "" )]
	// A lone 2 that the longer opponent cannot go under becomes the spare; the pair is the highest cards left.
	[InlineData( "16 15 14 13 26 24 22 38 37 36" , "12 25 23 21 35 33 31 45 43 41" , "18 17 11 34 32 48 47 46 44 42" , "27 28" , true , TileMask.Sixteen , "28 27" , "12" )]
	public void LowHandPlansMisereWithTwoSetAside( string seat0 , string seat1 , string seat2 , string extra , bool withSpare , TileMask result , string pool , string spare )
	{
		var analysis = new HandAnalyzer( Deal( seat0 , seat1 , seat2 ) , Hand( extra ) , 1 , withSpare , true );
		Assert.Equal( result , analysis.Result );
		Assert.Equal( pool , Cards( analysis.Pool ) );
		Assert.Equal( spare , Card( analysis.SpareTile ) );
	}

	[Theory]
	// Honours make 8, 12 and 13; a seat behind its rival is not leading.
	[InlineData( 1 , true , true )]
	[InlineData( 1 , false , false )]
	[InlineData( 2 , true , true )]
	public void LeadingSeatHasMoreHonoursThanItsRivals( int seat , bool first , bool leading )
	{
		Line[] hands = Deal( "14 13 12 11 28 27 25 24 23 22" , "15 26 21 38 36 34 33 32 31 47" , "16 37 35 48 46 45 44 43 42 41" );
		Assert.Equal( leading , HandAnalyzer.IsLeadingSeat( hands , seat , first ) );
	}

	[Fact]
	public void LeadingSeatCountsTheFirstSuitToo()
	{
		Line[] hands = Deal( "24 23 22 21 34 33 32 31 44 43" , "18 17 16 15 14 13 12 11 42 41" , "28 27 26 25 38 37 36 35 48 47" );
		Assert.True( HandAnalyzer.IsLeadingSeat( hands , 1 , true ) );
	}

	[Theory]
	// Suit 1: honours 1 in 3 cards, suit 2: 7 in 2, suit 3: 3 in 4, suit 4: 4 in 1.
	[InlineData( "2 2 2 2" , 0 , false , false , 3 )]
	[InlineData( "2 2 2 2" , 2 , true , false , 2 )]
	[InlineData( "2 2 2 2" , 3 , true , true , 4 )]
	[InlineData( "2 0 1 2" , 0 , false , false , 1 )]
	[InlineData( "0 0 0 0" , 0 , false , false , -1 )]
	public void PickNextTakesTheStrongerSuitOfTheBestCounts( string counts , int limit , bool skipLower , bool skipEqual , int suit )
	{
		Line hand = Hand( "15 14 13 28 27 36 35 34 33 48" );
		Assert.Equal( suit , MatchResolver.PickNext( MatchResolver.CollectMinimal( List( counts ) ) , hand , limit , skipLower , skipEqual ) );
	}

	[Theory]
	// Five tops in suit 1 and the side aces make 8; with the talon counted the total is capped at 7.
	[InlineData( false , 8 )]
	[InlineData( true , 7 )]
	public void ScoreCandidatesCountsTheLongStrongSuit( bool withTalon , int count )
	{
		Line[] hands = Deal( "13 12 11 26 25 24 38 37 47 46" , "18 17 16 15 14 28 27 32 31 48" , "23 22 36 35 34 33 45 44 43 42" );
		Line talon = withTalon ? Hand( "21 41" ) : null;
		var picks = new ArrayList();
		MatchResolver.ScoreCandidates( ref hands , 1 , ref talon , out int bestCount , out int bestSuit , ref picks );
		Assert.Equal( 1 , bestSuit );
		Assert.Equal( count , bestCount );
		// The weak pair 32 31 (entries 7 and 8) is offered for discard, the king-ace suits are not.
		Assert.Equal( new[] { 8 , 7 } , picks.Cast<int>() );
	}

	[Theory]
	// Seat 1 is void in the led suit 3; it drops the top of a suit where the others can go under it.
	[InlineData( false , "15 12 24 38" , "14 11 22 21" , "13 27 23 36" , "14" )]
	[InlineData( false , "16 15 24 38" , "14 11 22 21" , "13 27 23 36" , "" )]
	[InlineData( true , "15 12 26 23 38" , "14 13 21" , "" , "14" )]
	[InlineData( true , "15 14 26 23 38" , "13 12 21" , "" , "" )]
	public void VoidSeatDiscardsTheTopOfASuitTheFirstSeatCanUndercut( bool twoPlayer , string seat0 , string seat1 , string seat2 , string choice )
	{
		Line[] lines = Deal( seat0 , seat1 , seat2 );
		ColorPalette card = twoPlayer ? MatchResolver.FindOpposingNode( lines[0] , lines[1] , 3 ) : MatchResolver.ResolveCandidate( ref lines , 3 , 1 );
		Assert.Equal( choice , Card( card ) );
	}

	[Theory]
	// Against a misère in seat 0: lead under its lowest at once, after one round, or hand the lead to the partner.
	[InlineData( "14 12 25 23" , "13 11 21" , "16 15 22" , true , "21" )]
	[InlineData( "15 12 27" , "13 11 31" , "14 26 25" , true , "11" )]
	[InlineData( "15 14 21" , "26 33 32" , "12 11 28" , false , "26" )]
	public void MisereDefenceLeadsWhereTheDeclarerMustTakeATrick( string seat0 , string seat1 , string seat2 , bool direct , string choice )
	{
		Line[] lines = Deal( seat0 , seat1 , seat2 );
		ColorPalette card = null;
		bool resolved = MatchResolver.TryResolve( ref lines , 1 , ref card );
		Assert.Equal( direct , resolved );
		if ( !resolved )
			Assert.True( MatchResolver.TryFindSingle( ref lines , 1 , ref card ) );
		Assert.Equal( choice , Card( card ) );
	}

	[Theory]
	// Leader 3 5 and opponent 4 6: the cards beyond their length count, and so do tops nobody can beat.
	[InlineData( "3 5" , "4 6" , "1 2 7 8" , 2 , 4 )]
	[InlineData( "3 5" , "4 6" , "1 2 5 8" , 2 , 3 )]
	// A lone 9 goes on the 8, and the 7 then stands.
	[InlineData( "9" , "2" , "7 8" , 0 , 1 )]
	public void CountMatchesCountsLengthAndTops( string leader , string opponent , string held , int skip , int count )
	{
		Assert.Equal( count , MatchResolver.CountMatches( List( leader ) , List( opponent ) , List( held ) , skip , List( leader ).Count ) );
	}

	[Theory]
	// Once the 1 has drawn their tops, both others still go under the 4: it must be set aside, or the suit fails.
	[InlineData( true , true , new[] { 0 } )]
	[InlineData( false , false , new int[0] )]
	public void CanSatisfySetsAsideACardBothOthersCanGoUnder( bool collect , bool satisfied , int[] picked )
	{
		Line hand = Hand( "14 11 27 22 35" );
		var picks = new ArrayList();
		Assert.Equal( satisfied , MatchResolver.CanSatisfy( List( "2 5" ) , List( "3 6" ) , List( "1 4" ) , 1 , 2 , ref picks , collect , ref hand ) );
		Assert.Equal( picked , picks.Cast<int>() );
	}
}
