/*
 * Settings the whole table shares: the card size (a by b), the score sheet's area (n) and the
 * toggle mark ScorePanel draws (o). K is ScorePanel's confirm: the table takes the new settings.
 */
using System.Drawing;

namespace D
{
	public class GameState
	{
		public static int a;
		public static int b;
		public static Rectangle n;
		/// <summary>
		/// The mark is a hidden image: a blank placeholder stands in for it.
		/// </summary>
		public static Icon o = Icon.FromHandle( new Bitmap( 16 , 16 ).GetHicon() );

		public static void K()
		{
			if ( F.Y != null )
				F.Y.Invalidate( true );
		}
	}
}
