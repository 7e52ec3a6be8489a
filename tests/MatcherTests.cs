/*
 * Checks how Matcher tracks which cards each seat may hold, on small hand-built deals. Each test
 * deals through Deal, which attaches the shared trick and hands to the matcher by reference. The
 * tests then add cards to trick, replace hands, and report voids, reveals, the talon and discards.
 * Finally they check the ranks or suits that Possible, Loser, Winner, TrumpWinner and LowWinners
 * return.
 */
using System.Collections;
using D;
using Xunit;

/// <summary>
/// The Matcher on small deals; a card is written suit * 10 + rank, and cards in no hand are the talon.
/// </summary>
public class MatcherTests
{
	/// <summary>
	/// xUnit makes a new instance for each test, so every test starts with an empty trick and a
	/// fresh matcher. The later calls are expected to see changes made to trick and to entries of
	/// hands.
	/// </summary>
	Line trick = new Line();
	Line[] hands;
	Matcher matcher = new Matcher();

	static Line Hand( params int[] cards )
	{
		var line = new Line();
		foreach ( int card in cards )
			line.Add( new ColorPalette( card / 10 , card % 10 ) );
		return line;
	}

	void Deal( params Line[] dealt )
	{
		hands = dealt;
		var views = new PlayerView[3];
		matcher.AttachTrick( ref trick );
		matcher.AttachHands( ref hands , ref views );
	}

	/// <summary>
	/// Seat 0 holds suit-1 ranks 8 and 3, seat 1 holds 7 and 2, and seat 2 holds 5. Ranks 1, 4 and
	/// 6 of suit 1 are in no hand.
	/// </summary>
	void Standard() => Deal( Hand( 18 , 13 ) , Hand( 17 , 12 , 21 ) , Hand( 15 , 28 ) );

	static int[] Ranks( ArrayList ranks ) => ( int[] ) ranks.ToArray( typeof( int ) );

	[Fact]
	public void KAfterDeal()
	{
		Standard();
		// The set 1, 3, 4, 5, 6, 8 is ranks 1 to 8 of suit 1 without seat 1's own 2 and 7. After
		// 18 and 16 go into trick, 8 and 6 drop out, and they stay out once trick is cleared.
		Assert.Equal( new[] { 2 , 7 } , Ranks( matcher.Possible( 1 , 1 , 1 ) ) );
		Assert.Equal( new[] { 1 , 3 , 4 , 5 , 6 , 8 } , Ranks( matcher.Possible( 1 , 2 , 1 ) ) );
		trick.Add( hands[0][0] );
		hands[0].RemoveAt( 0 );
		trick.Add( new ColorPalette( 1 , 6 ) );
		Assert.Equal( new[] { 1 , 3 , 4 , 5 } , Ranks( matcher.Possible( 1 , 2 , 1 ) ) );
		trick.Clear();
		Assert.Equal( new[] { 1 , 3 , 4 , 5 } , Ranks( matcher.Possible( 1 , 2 , 1 ) ) );
	}

	[Fact]
	public void KAfterVoid()
	{
		Standard();
		// Once seat 2 is shown void in suit 1 it gets no ranks, while seat 0 keeps all six.
		matcher.ShowVoid( 2 , 1 );
		Assert.Empty( matcher.Possible( 1 , 2 , 1 ) );
		Assert.Equal( new[] { 1 , 3 , 4 , 5 , 6 , 8 } , Ranks( matcher.Possible( 1 , 0 , 1 ) ) );
	}

	[Fact]
	public void KAfterReveal()
	{
		Standard();
		// After seat 2's hand is revealed to seat 1, seat 1 sees only the 5 there and drops 5 from
		// seat 0. Seat 0's view of seat 2, ranks 1 to 8 less its own 8 and 3, is unchanged.
		matcher.Reveal( 1 , hands[2] , 2 );
		Assert.Equal( new[] { 5 } , Ranks( matcher.Possible( 1 , 2 , 1 ) ) );
		Assert.Equal( new[] { 1 , 3 , 4 , 6 , 8 } , Ranks( matcher.Possible( 1 , 0 , 1 ) ) );
		Assert.Equal( new[] { 1 , 2 , 4 , 5 , 6 , 7 } , Ranks( matcher.Possible( 0 , 2 , 1 ) ) );
	}

	[Fact]
	public void KAfterTalonAndDiscards()
	{
		Standard();
		Line talon = Hand( 16 , 14 );
		matcher.ShowTalon( 0 , ref talon );
		hands[0] = Hand( 18 , 16 , 14 , 13 );
		// Seen by seat 1, the talon ranks 6 and 4 leave seat 2's list but stay possible for seat
		// 0.
		Assert.Equal( new[] { 1 , 3 , 5 , 8 } , Ranks( matcher.Possible( 1 , 2 , 1 ) ) );
		Assert.Equal( new[] { 1 , 3 , 4 , 5 , 6 , 8 } , Ranks( matcher.Possible( 1 , 0 , 1 ) ) );
		hands[0] = Hand( 18 , 16 );
		Line discards = Hand( 14 , 13 );
		var views = new PlayerView[3];
		matcher.SetAside( 0 , ref discards , ref views , false );
		// Seat 0 now holds 8 and 6 and has set aside 4 and 3, so its view of seat 2 is 1, 2, 5 and
		// 7. Seat 1's view of seat 0 does not change.
		Assert.Equal( new[] { 1 , 2 , 5 , 7 } , Ranks( matcher.Possible( 0 , 2 , 1 ) ) );
		Assert.Equal( new[] { 1 , 3 , 4 , 5 , 6 , 8 } , Ranks( matcher.Possible( 1 , 0 , 1 ) ) );
	}

	[Fact]
	public void LeadThatNeedNotWin()
	{
		Deal( Hand( 18 , 13 ) , Hand( 17 , 12 ) , Hand( 15 ) );
		int rank = 8;
		// rank goes in as 8 and is overwritten, so it is reset before the second call. The call
		// returns 7 while seat 0 still holds 18, and 2 once that card is removed.
		Assert.True( matcher.Loser( 1 , 1 , 0 , ref rank ) );
		Assert.Equal( 7 , rank );
		hands[0].RemoveAt( 0 );
		rank = 8;
		Assert.True( matcher.Loser( 1 , 1 , 0 , ref rank ) );
		Assert.Equal( 2 , rank );
	}

	[Fact]
	public void FollowThatNoneBeats()
	{
		Deal( Hand() , Hand( 18 , 15 ) , Hand( 16 , 24 ) );
		trick.Add( new ColorPalette( 1 , 3 ) );
		int top = 3;
		// With 13 in trick, the answer is seat 1's 8. Once seat 2 is shown void in suit 1, the
		// call returns false.
		Assert.True( matcher.Winner( 1 , 2 , 1 , 1 , ref top , true ) );
		Assert.Equal( 8 , top );
		matcher.ShowVoid( 2 , 1 );
		top = 3;
		Assert.False( matcher.Winner( 1 , 2 , 1 , 1 , ref top , true ) );
	}

	[Fact]
	public void TrumpThatNoneBeats()
	{
		Deal( Hand() , Hand( 28 , 22 ) , Hand( 14 , 26 ) );
		trick.Add( new ColorPalette( 1 , 3 ) );
		int top = 0;
		// Seat 1 holds 28 and 22. The answer is 2 before seat 2 is shown void in suit 1, and 8
		// after.
		Assert.True( matcher.TrumpWinner( 1 , 2 , 1 , 1 , ref top ) );
		Assert.Equal( 2 , top );
		matcher.ShowVoid( 2 , 1 );
		top = 0;
		Assert.True( matcher.TrumpWinner( 1 , 2 , 1 , 1 , ref top ) );
		Assert.Equal( 8 , top );
	}

	[Fact]
	public void SuitsWhereTheLowestWins()
	{
		Deal( Hand( 13 ) , Hand( 18 , 17 , 25 ) , Hand( 26 ) );
		var suits = new ArrayList();
		// Ranks is reused here to turn the suits list into an int[]. Suit 1 is listed until seats
		// 0 and 2 are both shown void in it. The list is cleared between calls so the second
		// result is checked on its own.
		matcher.LowWinners( 1 , ref suits );
		Assert.Equal( new[] { 1 } , Ranks( suits ) );
		matcher.ShowVoid( 0 , 1 );
		matcher.ShowVoid( 2 , 1 );
		suits.Clear();
		matcher.LowWinners( 1 , ref suits );
		Assert.Empty( suits );
	}
}
