/*
 * One card of the 32-card deck, and the table's colour palette. A card knows its Suit (1 to 4) and
 * Rank (1 to 8, 8 the ace), whether it lies FaceUp, its Place, how far a click Raised it and the
 * Line that holds it. ToColor turns a ColorCode into a Color: the named codes
 * are the table's own colours, every other code is read as an RGB value such as 0x5AD6D6.
 */
using System.Drawing;

namespace D
{
	public class ColorPalette
	{
		/// <summary>
		/// The named codes are negative so that they never meet an RGB value cast to the enum.
		/// </summary>
		public enum ColorCode
		{
			A = -1,
			B = -2,
			C = -3,
			Highlight = -4,
			Light = -5,
			Accent = -6,
		}

		public int Suit;
		public int Rank;
		public bool FaceUp;
		public Point Place;
		public int Raised;
		public Line Line;

		public ColorPalette( int suit , int rank )
		{
			Suit = suit;
			Rank = rank;
		}

		/// <summary>
		/// The card's area on the table, raised by Raised.
		/// </summary>
		public Rectangle Bounds
		{
			get
			{
				return new Rectangle( Place.X , Place.Y - Raised , GameState.CardWidth , GameState.CardHeight );
			}
		}

		public static Color ToColor( ColorCode code )
		{
			switch ( code )
			{
				case ColorCode.A:
					return Color.White;
				case ColorCode.B:
					return Color.FromArgb( 0 , 40 , 24 );
				case ColorCode.C:
					return Color.FromArgb( 90 , 214 , 214 );
				case ColorCode.Highlight:
					return Color.Yellow;
				case ColorCode.Light:
					return Color.Salmon;
				case ColorCode.Accent:
					return Color.White;
			}
			int rgb = ( int ) code;
			return Color.FromArgb( ( rgb >> 16 ) & 255 , ( rgb >> 8 ) & 255 , rgb & 255 );
		}
	}
}
