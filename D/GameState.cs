/*
 * Settings the whole table shares: the card size, the score sheet's area and the toggle
 * Mark ScorePanel draws. Apply is ScorePanel's confirm: the table takes the new settings.
 */
using System.Drawing;

namespace D
{
	public class GameState
	{
		public static int CardWidth;
		public static int CardHeight;
		public static Rectangle SheetBounds;
		/// <summary>
		/// The mark is a hidden image: a blank placeholder stands in for it.
		/// </summary>
		public static Icon Mark = Icon.FromHandle( new Bitmap( 16 , 16 ).GetHicon() );

		public static void Apply()
		{
			if ( MainForm.Current != null )
				MainForm.Current.Invalidate( true );
		}
	}
}
