/*
 * The buttons' images. They are hidden resources the program does not hold, so every image is a
 * blank placeholder: a flat box with a thin border, no art. Blank also makes the placeholders of
 * the card sheet and of the panels' buttons.
 */
using System;
using System.Drawing;

namespace E
{
	public class ImageLoader : IDisposable
	{
		/// <summary>
		/// Button image index, 32 by 32 whatever the index (ButtonImage(0) is the confirm button); the caller
		/// owns it.
		/// </summary>
		public Bitmap ButtonImage( int index )
		{
			return Blank( 32 , 32 , Color.SeaGreen , Color.Honeydew );
		}

		/// <summary>
		/// A new bitmap filled with fill and framed by a 1 px border.
		/// </summary>
		internal static Bitmap Blank( int width , int height , Color fill , Color border )
		{
			Bitmap bitmap = new Bitmap( width , height );
			using ( Graphics graphics = Graphics.FromImage( bitmap ) )
				Frame( graphics , new Rectangle( 0 , 0 , width , height ) , fill , border );
			return bitmap;
		}

		/// <summary>
		/// Fills bounds and draws a 1 px border just inside it.
		/// </summary>
		internal static void Frame( Graphics graphics , Rectangle bounds , Color fill , Color border )
		{
			using ( SolidBrush brush = new SolidBrush( fill ) )
				graphics.FillRectangle( brush , bounds );
			using ( Pen pen = new Pen( border ) )
				graphics.DrawRectangle( pen , bounds.X , bounds.Y , bounds.Width - 1 , bounds.Height - 1 );
		}

		/// <summary>
		/// The loader keeps nothing: every image it gives belongs to the caller.
		/// </summary>
		public void Dispose()
		{
		}
	}
}
