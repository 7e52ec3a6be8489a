/*
 * An ordered list of cards: a hand, the trick, the taken pile, the talon or the deck. Cards that
 * come in through A are kept by suit, and by falling rank within a suit, so a suit's cards stand
 * together with the highest first. E sets where the line stands on the table and B gives each
 * card's place under that layout. S sets the handler that J calls for a clicked card.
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
		private H.R handler;
		/// <summary>
		/// How far a card picked by a click is raised.
		/// </summary>
		public int b = 10;
		/// <summary>
		/// Cards the line holds at most; the talon's is 2.
		/// </summary>
		public int Y;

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
		public int Z
		{
			get
			{
				return Count == 0 ? 0 : random.Next( Count );
			}
		}

		public int Q( int suit )
		{
			int count = 0;
			foreach ( ColorPalette card in ( ArrayList ) this )
			{
				if ( card.P == suit )
					count++;
			}
			return count;
		}

		/// <summary>
		/// The highest card of suit, or null.
		/// </summary>
		public ColorPalette X( int suit )
		{
			ColorPalette best = null;
			foreach ( ColorPalette card in ( ArrayList ) this )
			{
				if ( card.P == suit && ( best == null || card.O > best.O ) )
					best = card;
			}
			return best;
		}

		/// <summary>
		/// The lowest card of suit, or null.
		/// </summary>
		public ColorPalette P( int suit )
		{
			ColorPalette best = null;
			foreach ( ColorPalette card in ( ArrayList ) this )
			{
				if ( card.P == suit && ( best == null || card.O < best.O ) )
					best = card;
			}
			return best;
		}

		public ColorPalette X( int suit , int rank )
		{
			foreach ( ColorPalette card in ( ArrayList ) this )
			{
				if ( card.P == suit && card.O == rank )
					return card;
			}
			return null;
		}

		public bool O( int suit , int rank )
		{
			return X( suit , rank ) != null;
		}

		/// <summary>
		/// Strength of suit: the jack counts 1, the queen 2, the king 3 and the ace 4. extra grows
		/// by the suit's length, so a caller can sum both over several suits. Suit 5 adds nothing.
		/// </summary>
		public int W( int suit , ref int extra )
		{
			int strength = 0;
			foreach ( ColorPalette card in ( ArrayList ) this )
			{
				if ( card.P == suit )
				{
					extra++;
					if ( card.O > 4 )
						strength += card.O - 4;
				}
			}
			return strength;
		}

		/// <summary>
		/// Moves from[index] into its sorted place in this line, face up or down.
		/// </summary>
		public void A( ref Line from , int index , bool faceUp )
		{
			ColorPalette card = from[index];
			from.RemoveAt( index );
			card.N = faceUp;
			card.a = 0;
			int place = 0;
			while ( place < Count && ( this[place].P < card.P || this[place].P == card.P && this[place].O > card.O ) )
				place++;
			Insert( place , card );
			Lay();
		}

		/// <summary>
		/// direction 1 runs right, 2 runs down and 8 runs down and right together; with 8, 1 &lt;&lt; x
		/// cards share each step. The cards the line holds move to their new places.
		/// </summary>
		public void E( Point origin , int direction , float step , int x )
		{
			this.origin = origin;
			this.direction = direction;
			this.step = step;
			shift = x;
			Lay();
		}

		public Point B( int index )
		{
			int offset = ( int ) ( step * ( direction == 8 ? index >> shift : index ) );
			return new Point( origin.X + ( direction == 2 ? 0 : offset ) , origin.Y + ( direction == 1 ? 0 : offset ) );
		}

		private void Lay()
		{
			for ( int index = 0 ; index < Count ; index++ )
			{
				this[index].K = B( index );
				this[index].C = this;
			}
		}

		public void S( H.R handler )
		{
			this.handler = handler;
		}

		/// <summary>
		/// The topmost card at x, y is raised by b and handed to the handler; 0 when no card is
		/// there or no handler is set.
		/// </summary>
		public int J( int x , int y )
		{
			for ( int index = Count - 1 ; index >= 0 ; index-- )
			{
				ColorPalette card = this[index];
				if ( card.L.Contains( x , y ) )
				{
					if ( handler == null )
						return 0;
					card.a = b;
					handler( card , new global::D.P( x , y ) );
					return index + 1;
				}
			}
			return 0;
		}
	}
}
