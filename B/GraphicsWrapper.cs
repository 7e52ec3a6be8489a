/*
 * Text and boxes drawn on a Graphics it does not own. DrawText draws text centred in a rectangle on
 * both axes, on one line and clipped to the rectangle; DrawBox draws a filled box with a border,
 * 1 px, or 2 px when asked for a thick one. Dispose frees the string format it made, not the Graphics.
 */
using System;
using System.Drawing;

namespace B
{
	public class GraphicsWrapper : IDisposable
	{
		private Graphics graphics;
		private StringFormat format = new StringFormat( StringFormatFlags.NoWrap );

		public GraphicsWrapper( Graphics graphics )
		{
			this.graphics = graphics;
			format.Alignment = StringAlignment.Center;
			format.LineAlignment = StringAlignment.Center;
		}

		public void DrawText( string text , Color color , Font font , Rectangle bounds )
		{
			if ( string.IsNullOrEmpty( text ) )
				return;
			using ( SolidBrush brush = new SolidBrush( color ) )
				graphics.DrawString( text , font , brush , bounds , format );
		}

		/// <summary>
		/// Fills bounds, then draws the border on its edges, as DrawRectangle does; a thick
		/// border adds a second line just inside the first.
		/// </summary>
		public void DrawBox( Rectangle bounds , Color border , Color fill , bool thick )
		{
			using ( SolidBrush brush = new SolidBrush( fill ) )
				graphics.FillRectangle( brush , bounds );
			using ( Pen pen = new Pen( border ) )
			{
				graphics.DrawRectangle( pen , bounds );
				if ( thick )
				{
					bounds.Inflate( -1 , -1 );
					graphics.DrawRectangle( pen , bounds );
				}
			}
		}

		public void Dispose()
		{
			format.Dispose();
		}
	}
}
