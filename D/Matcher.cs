/*
 * The Matcher: what each seat can know of where the cards lie, and the card choices the computer
 * seats build on that. A seat knows its own hand, every card played, the talon once shown, its own
 * discards when it declared, the hands shown to it and the suits where a seat showed a void. Any
 * other card may lie in any hand it does not know, or in the unseen talon or discards.
 */
using System;
using System.Collections;

namespace D
{
	public class Matcher : IDisposable
	{
		private const int Seats = 3;
		private const int Ranks = 8;
		/// <summary>
		/// The number of suits.
		/// </summary>
		public int Suits = 4;
		private Line trick;
		private Line[] hands;
		private Line undealt = new Line();
		private Line opened = new Line();
		private Line aside = new Line();
		private Line seen = new Line();
		private Line[,] revealed = new Line[Seats , Seats];
		private bool[,] voids = new bool[Seats , 5];
		private int declarer = -1;

		public void AttachTrick( ref Line trick )
		{
			this.trick = trick;
		}

		/// <summary>
		/// Attaches the hands right after the deal: the cards then in no hand are the talon.
		/// </summary>
		public void AttachHands( ref Line[] hands , ref PlayerView[] views )
		{
			this.hands = hands;
			for ( int suit = 1 ; suit <= Suits ; suit++ )
			{
				for ( int rank = 1 ; rank <= Ranks ; rank++ )
				{
					if ( !Held( suit , rank ) )
						undealt.Add( new ColorPalette( suit , rank ) );
				}
			}
		}

		/// <summary>
		/// seat showed that it holds no card of suit.
		/// </summary>
		public void ShowVoid( int seat , int suit )
		{
			Look();
			voids[seat , suit] = true;
		}

		/// <summary>
		/// A new list of ranks, ascending: those viewer holds in suit when viewer is seat, else
		/// those seat may hold as far as viewer knows, exactly a hand's cards once viewer saw it.
		/// </summary>
		public ArrayList Possible( int viewer , int seat , int suit )
		{
			Look();
			Line known = viewer == seat ? hands[seat] : revealed[viewer , seat];
			ArrayList ranks = new ArrayList();
			for ( int rank = 1 ; rank <= Ranks ; rank++ )
			{
				if ( known != null ? known.Holds( suit , rank ) : May( viewer , seat , suit , rank ) )
					ranks.Add( rank );
			}
			return ranks;
		}

		/// <summary>
		/// viewer has seen seat's hand, and follows it from now on.
		/// </summary>
		public void Reveal( int viewer , Line hand , int seat )
		{
			revealed[viewer , seat] = hand;
		}

		/// <summary>
		/// The talon was shown to all, and goes into declarer's hand.
		/// </summary>
		public void ShowTalon( int declarer , ref Line talon )
		{
			this.declarer = declarer;
			opened.AddRange( talon );
		}

		/// <summary>
		/// discards holds the cards declarer set aside, which declarer alone knows.
		/// </summary>
		public void SetAside( int declarer , ref Line discards , ref PlayerView[] views , bool shown )
		{
			this.declarer = declarer;
			aside.AddRange( discards );
		}

		/// <summary>
		/// The highest card of suit that seat holds below rank and that need not take the trick:
		/// a card on the trick or a seat still to play may beat it. count cards lie on the trick.
		/// </summary>
		public bool Loser( int seat , int suit , int count , ref int rank )
		{
			for ( int lower = rank - 1 ; lower > 0 ; lower-- )
			{
				if ( !hands[seat].Holds( suit , lower ) )
					continue;
				ColorPalette top = trick.Highest( suit );
				if ( ( top != null && top.Rank > lower ) || !Safe( seat , 0 , count , suit , suit , lower , false ) )
				{
					rank = lower;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// The lowest card of led that seat holds above top and that no seat still to play can
		/// beat, by a higher card of led or, when ruffs is set, by a trump.
		/// </summary>
		public bool Winner( int seat , int trump , int count , int led , ref int top , bool ruffs )
		{
			return Lowest( seat , trump , count , led , led , ref top , ruffs );
		}

		/// <summary>
		/// The lowest trump that seat holds above top and that no seat still to play can beat.
		/// </summary>
		public bool TrumpWinner( int seat , int trump , int count , int led , ref int top )
		{
			return Lowest( seat , trump , count , led , trump , ref top , true );
		}

		/// <summary>
		/// Adds the suits where seat's lowest card beats all that the other seats may hold, while
		/// one of them may still hold the suit.
		/// </summary>
		public void LowWinners( int seat , ref ArrayList suits )
		{
			for ( int suit = 1 ; suit <= Suits ; suit++ )
			{
				ColorPalette lowest = hands[seat].Lowest( suit );
				if ( lowest == null )
					continue;
				bool held = false;
				bool beaten = false;
				foreach ( int other in Later( seat , 0 ) )
				{
					ArrayList ranks = Possible( seat , other , suit );
					held |= ranks.Count != 0;
					beaten |= Above( ranks , lowest.Rank );
				}
				if ( held && !beaten )
					suits.Add( suit );
			}
		}

		public void Dispose()
		{
			trick = null;
			hands = null;
			revealed = null;
		}

		/// <summary>
		/// The trick's cards count as seen, so a talon card turned onto it stays known.
		/// </summary>
		private void Look()
		{
			foreach ( ColorPalette card in trick )
			{
				if ( !seen.Holds( card.Suit , card.Rank ) )
					seen.Add( card );
			}
		}

		private bool Held( int suit , int rank )
		{
			foreach ( Line hand in hands )
			{
				if ( hand.Holds( suit , rank ) )
					return true;
			}
			return false;
		}

		/// <summary>
		/// Played: seen on the trick, or gone from the hands while neither set aside nor lying in
		/// the unseen talon.
		/// </summary>
		private bool Gone( int suit , int rank )
		{
			return seen.Holds( suit , rank ) || ( !Held( suit , rank ) && !aside.Holds( suit , rank )
				&& ( !undealt.Holds( suit , rank ) || opened.Holds( suit , rank ) ) );
		}

		private bool May( int viewer , int seat , int suit , int rank )
		{
			if ( voids[seat , suit] || hands[viewer].Holds( suit , rank ) || Gone( suit , rank ) )
				return false;
			if ( ( viewer == declarer && aside.Holds( suit , rank ) ) || ( seat != declarer && opened.Holds( suit , rank ) ) )
				return false;
			for ( int other = 0 ; other < Seats ; other++ )
			{
				Line hand = revealed[viewer , other];
				if ( other != seat && hand != null && hand.Holds( suit , rank ) )
					return false;
			}
			return true;
		}

		/// <summary>
		/// The seats still to play after seat when count cards lie on the trick.
		/// </summary>
		private static ArrayList Later( int seat , int count )
		{
			ArrayList seats = new ArrayList();
			for ( int step = 1 ; step < Seats - count ; step++ )
				seats.Add( ( seat + step ) % Seats );
			return seats;
		}

		private static bool Above( ArrayList ranks , int rank )
		{
			return ranks.Count != 0 && ( int ) ranks[ranks.Count - 1] > rank;
		}

		/// <summary>
		/// Whether other, as seat knows it, may beat a card of suit and rank in a trick led in
		/// led: by a higher card of led, or, void in led, by a trump when ruffs counts.
		/// </summary>
		private bool Beats( int seat , int other , int trump , int led , int suit , int rank , bool ruffs )
		{
			ArrayList following = Possible( seat , other , led );
			if ( following.Count != 0 )
				return suit == led && Above( following , rank );
			if ( !ruffs || trump == 0 || led == trump )
				return false;
			ArrayList trumps = Possible( seat , other , trump );
			return suit == trump ? Above( trumps , rank ) : trumps.Count != 0;
		}

		private bool Safe( int seat , int trump , int count , int led , int suit , int rank , bool ruffs )
		{
			foreach ( int other in Later( seat , count ) )
			{
				if ( Beats( seat , other , trump , led , suit , rank , ruffs ) )
					return false;
			}
			return true;
		}

		/// <summary>
		/// The lowest card of suit that seat holds above top and no seat still to play can beat.
		/// </summary>
		private bool Lowest( int seat , int trump , int count , int led , int suit , ref int top , bool ruffs )
		{
			for ( int higher = top + 1 ; higher <= Ranks ; higher++ )
			{
				if ( hands[seat].Holds( suit , higher ) && Safe( seat , trump , count , led , suit , higher , ruffs ) )
				{
					top = higher;
					return true;
				}
			}
			return false;
		}
	}
}
