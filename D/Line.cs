/*
 * An ordered list of cards: a hand, the trick, the taken pile, the talon or the deck. Cards that
 * come in through Take are kept by suit, and by falling rank within a suit, so a suit's cards
 * stand together with the highest first. Arrange sets where the line stands on the table and
 * PlaceOf gives each card's place under that layout. SetHandler sets the handler that Click calls
 * for a clicked card.
 */
using System;
using System.Collections;
using System.Drawing;

namespace D
{
	public class Line : ArrayList
	{
		private static Random random = new Random();
		private Point origin;
		private int direction = 1;
		private float step;
		private int shift;
		private H.CardClick handler;
		/// <summary>
		/// How far a card picked by a click is raised.
		/// </summary>
		public int Lift = 10;
		/// <summary>
		/// Cards the line holds at most; the talon's is 2.
		/// </summary>
		public int Limit;

		public new ColorPalette this[int index]
		{
			get
			{
				return ( ColorPalette ) base[index];
			}
			set
			{
				base[index] = value;
			}
		}

		/// <summary>
		/// A random figure below Count, so it is below 9 for sure once nine cards or fewer remain.
		/// </summary>
		public int RandomIndex
		{
			get
			{
				return Count == 0 ? 0 : random.Next( Count );
			}
		}

		public int CountOf( int suit )
		{
			int count = 0;
			foreach ( ColorPalette card in this )
			{
				if ( card.Suit == suit )
					count++;
			}
			return count;
		}

		/// <summary>
		/// The highest card of suit, or null.
		/// </summary>
		public ColorPalette Highest( int suit )
		{
			ColorPalette best = null;
			foreach ( ColorPalette card in this )
			{
				if ( card.Suit == suit && ( best == null || card.Rank > best.Rank ) )
					best = card;
			}
			return best;
		}

		/// <summary>
		/// The lowest card of suit, or null.
		/// </summary>
		public ColorPalette Lowest( int suit )
		{
			ColorPalette best = null;
			foreach ( ColorPalette card in this )
			{
				if ( card.Suit == suit && ( best == null || card.Rank < best.Rank ) )
					best = card;
			}
			return best;
		}

		public ColorPalette Find( int suit , int rank )
		{
			foreach ( ColorPalette card in this )
			{
				if ( card.Suit == suit && card.Rank == rank )
					return card;
			}
			return null;
		}

		public bool Holds( int suit , int rank )
		{
			return Find( suit , rank ) != null;
		}

		/// <summary>
		/// Strength of suit: the jack counts 1, the queen 2, the king 3 and the ace 4. extra grows
		/// by the suit's length, so a caller can sum both over several suits. Suit 5 adds nothing.
		/// </summary>
		public int Strength( int suit , ref int extra )
		{
			int strength = 0;
			foreach ( ColorPalette card in this )
			{
				if ( card.Suit == suit )
				{
					extra++;
					if ( card.Rank > 4 )
						strength += card.Rank - 4;
				}
			}
			return strength;
		}

		/// <summary>
		/// Moves from[index] into its sorted place in this line, face up or down.
		/// </summary>
		public void Take( ref Line from , int index , bool faceUp )
		{
			ColorPalette card = from[index];
			from.RemoveAt( index );
			card.FaceUp = faceUp;
			card.Raised = 0;
			int place = 0;
			while ( place < Count && ( this[place].Suit < card.Suit || this[place].Suit == card.Suit && this[place].Rank > card.Rank ) )
				place++;
			Insert( place , card );
			Lay();
		}

		/// <summary>
		/// direction 1 runs right, 2 runs down and 8 runs down and right together; with 8, 1 &lt;&lt; x
		/// cards share each step. The cards the line holds move to their new places.
		/// </summary>
		public void Arrange( Point origin , int direction , float step , int x )
		{
			this.origin = origin;
			this.direction = direction;
			this.step = step;
			shift = x;
			Lay();
		}

		public Point PlaceOf( int index )
		{
			int offset = ( int ) ( step * ( direction == 8 ? index >> shift : index ) );
			return new Point( origin.X + ( direction == 2 ? 0 : offset ) , origin.Y + ( direction == 1 ? 0 : offset ) );
		}

		private void Lay()
		{
			for ( int index = 0 ; index < Count ; index++ )
			{
				this[index].Place = PlaceOf( index );
				this[index].Line = this;
			}
		}

		public void SetHandler( H.CardClick handler )
		{
			this.handler = handler;
		}

		/// <summary>
		/// The topmost card at x, y is raised by Lift and handed to the handler; 0 when no card is
		/// there or no handler is set.
		/// </summary>
		public int Click( int x , int y )
		{
			for ( int index = Count - 1 ; index >= 0 ; index-- )
			{
				ColorPalette card = this[index];
				if ( card.Bounds.Contains( x , y ) )
				{
					if ( handler == null )
						return 0;
					card.Raised = Lift;
					handler( card , new global::D.ClickPoint( x , y ) );
					return index + 1;
				}
			}
			return 0;
		}
	}
}
