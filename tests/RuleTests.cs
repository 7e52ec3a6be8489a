/*
 * Checks single rules of the table without stepping a whole game. TableDriver's reflection helpers
 * set up the table's state and call its methods by name, among them PlayCard, IsValidChoice,
 * AdvanceTurn, AdvanceRound, ApplyHint and CombineBytes. Holding replaces the dealt hands with
 * named cards, so each trick's outcome can be worked out by hand.
 */
using System.Linq;
using D;
using Game;
using Xunit;
using static TableDriver;

[assembly: CollectionBehavior( DisableTestParallelization = true )]

/// <summary>
/// The assembly attribute above turns off parallel test runs. Dealt replaces static random fields
/// and Scoreboard keeps its players in a static field, so tests running at once would disturb each
/// other.
/// </summary>
public class RuleTests
{
	[Fact]
	public void MisereLeadPlaysTheStoredSpareCard()
	{
		PuzzleForm table = Dealt();
		Line[] hands = Hands( table );
		Set( table , "g" , 1 );
		table.SetCurrentStep( 0 , TileMask.Sixteen );
		ColorPalette spare = hands[1].Cast<ColorPalette>().First( card => card.Rank > 4 );
		var analysis = new HandAnalyzer( hands , new Line() , 1 , true , true );
		// SpareTile is a fresh ColorPalette. So if Assert.Same passes, ApplyHint played the
		// matching card from hands[1], found by suit and rank.
		analysis.SpareTile = new ColorPalette( spare.Suit , spare.Rank );
		table.State.Snapshots[0] = analysis;
		Invoke( table , "ApplyHint" );
		Assert.Same( spare , ( ( Line ) Get( table , "d" ) )[0] );
	}

	[Fact]
	public void CombinedBytesHoldTheMiddleHalvesAlone()
	{
		byte[] bytes = Enumerable.Range( 0 , 16 ).Select( value => ( byte ) value ).ToArray();
		byte[] middle = bytes.Skip( 4 ).Take( 8 ).ToArray();
		// Bytes 0 to 15 give middle as bytes 4 to 11, and the expected result is those eight bytes
		// twice.
		Assert.Equal( middle.Concat( middle ) , ( byte[] ) Invoke( Dealt() , "CombineBytes" , bytes , bytes ) );
	}

	[Fact]
	public void FollowingSuitShowsNoVoidInTrumps()
	{
		PuzzleForm table = Dealt();
		Line[] hands = Hands( table );
		// Dealt() always uses seed 1, so the same deal comes back on every run and First finds a
		// suit that seats 1 and 2 both hold.
		int led = Enumerable.Range( 1 , 4 ).First( suit => hands[1].CountOf( suit ) != 0 && hands[2].CountOf( suit ) != 0 );
		int trump = Enumerable.Range( 1 , 4 ).First( suit => suit != led && hands[2].CountOf( suit ) != 0 );
		table.SetCurrentStep( trump , TileMask.Two );
		Invoke( table , "PlayCard" , hands[1].Highest( led ) , hands[1] );
		Invoke( table , "PlayCard" , hands[2].Highest( led ) , hands[2] );
		Set( table , "g" , 2 );
		Invoke( table , "AdvanceTurn" );
		// Seat 2 followed the led suit, so seat 0 must still see trumps as possible for it.
		Assert.NotEmpty( table.State.Matcher.Possible( 0 , 2 , trump ) );
	}

	/// <summary>
	/// Gives each seat the cards named as suit * 10 + rank.
	/// </summary>
	static Line[] Holding( PuzzleForm table , params int[][] cards )
	{
		Line[] hands = Hands( table );
		for ( int seat = 0 ; seat < 3 ; seat++ )
		{
			hands[seat].Clear();
			foreach ( int card in cards[seat] )
			{
				var source = new Line { new ColorPalette( card / 10 , card % 10 ) };
				// Each card goes in through Take from a one-card Line. Seats 0 to 2 are filled, so
				// cards needs three arrays.
				hands[seat].Take( ref source , 0 , true );
			}
		}
		return hands;
	}

	[Fact]
	public void VoidSeatMustTrumpWhenItHoldsOne()
	{
		PuzzleForm table = Dealt();
		Line[] hands = Holding( table , new[] { 18 , 27 } , new[] { 31 , 22 , 43 } , new[] { 12 , 35 } );
		table.SetCurrentStep( 2 , TileMask.Two );
		Invoke( table , "PlayCard" , hands[0][0] , hands[0] );
		// With suit 1 led from 18 and suit 2 as trump, seat 1 holds no suit 1, so it may not throw
		// 43 but may trump with 22. Seat 2 still holds 12 and must follow with it.
		Assert.False( ( bool ) Invoke( table , "IsValidChoice" , hands[1].Highest( 3 ) ) );
		Assert.True( ( bool ) Invoke( table , "IsValidChoice" , hands[1].Highest( 2 ) ) );
		Assert.False( ( bool ) Invoke( table , "IsValidChoice" , hands[2].Highest( 3 ) ) );
		Assert.True( ( bool ) Invoke( table , "IsValidChoice" , hands[2].Highest( 1 ) ) );
	}

	[Theory]
	[InlineData( 2 , 2 , 1 )]
	[InlineData( 0 , 2 , 0 )]
	public void TrumpTakesTheTrickElseTheHighestOfTheLedSuit( int trump , int leader , int winner )
	{
		// With trump 2, 14 is led, 17 follows and 22 trumps, so seat 1 wins. Trump 0 matches no
		// card's suit, so 17 is the highest of suit 1 and seat 0 wins.
		PuzzleForm table = Dealt();
		Line[] hands = Holding( table , new[] { 17 , 41 } , new[] { 22 , 42 } , new[] { 14 , 43 } );
		table.SetCurrentStep( trump , TileMask.Two );
		// Seats play in turn from leader, modulo 3: leader 2 gives seats 2, 0, 1.
		for ( int seat = leader , played = 0 ; played < 3 ; played++ , seat = ( seat + 1 ) % 3 )
			Invoke( table , "PlayCard" , hands[seat][0] , hands[seat] );
		Set( table , "g" , leader );
		int[] tricks = ( int[] ) Get( table , "p" );
		Invoke( table , "AdvanceRound" );
		Assert.Equal( winner , Get( table , "g" ) );
		Assert.Equal( 1 , tricks[winner] );
		Assert.Empty( ( Line ) Get( table , "d" ) );
	}
}
