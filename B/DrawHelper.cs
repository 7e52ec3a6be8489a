/*
 * The selection mark, and the turning of the score sheet's figures toward seats 1 and 2.
 *
 * Mark tints the given rectangle of a control with a see-through highlight, drawn through the
 * control's CreateGraphics. TurnHalf and TurnQuarter copy what the caller has just drawn inside
 * box on a Graphics, clear box with the brush, and draw the copy turned: TurnHalf half a turn
 * (seat 1, across the sheet) with the turned box's top-left corner at to; TurnQuarter a quarter
 * turn anticlockwise (seat 2, at the
 * right), so the text reads upward, with the box's first column standing above to. These
 * placements fit the start points and the steps that PlayerColumn.LayoutLabels and AdvancePosition
 * give (seat 1's labels step left, seat 2's step up). Box is cleared before the copy is drawn, so
 * a target that overlaps box keeps the copy.
 *
 * Why the copy goes through cairo: a System.Drawing Graphics has no way to read its pixels back,
 * the Graphics may belong to a control (under Mono's double buffering, an X pixmap) or to a
 * Bitmap, and Mono's GetHdc hands back the GpGraphics itself, not a device context to copy from.
 * Under Mono every Graphics wraps a libgdiplus GpGraphics whose cairo backend keeps its cairo_t
 * right after the backend field; cairo_get_target gives the surface it draws on, whatever its
 * kind, and cairo copies box from it into an image surface that becomes a Bitmap. Elsewhere (no
 * libgdiplus, another backend) TurnHalf and TurnQuarter leave the text where it was drawn, in box, unturned. The
 * box is moved to device coordinates by the Graphics' transform; a scaling one is not followed.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace B
{
	public class DrawHelper : IDisposable
	{
		private const string Cairo = "libcairo.so.2";
		/// <summary>
		/// Mono's field holding the GpGraphics pointer; null where there is none.
		/// </summary>
		private static FieldInfo nativeGraphics = typeof( Graphics ).GetField( "nativeObject" , BindingFlags.Instance | BindingFlags.NonPublic );
		private SolidBrush mark = new SolidBrush( Color.FromArgb( 110 , Color.Yellow ) );

		public void Mark( Rectangle bounds , IntPtr handle )
		{
			Control control = Control.FromHandle( handle );
			if ( control == null || bounds.IsEmpty )
				return;
			using ( Graphics graphics = control.CreateGraphics() )
				graphics.FillRectangle( mark , bounds );
		}

		public static void TurnHalf( Rectangle box , Point to , Graphics graphics , Brush brush )
		{
			Turn( box , new Rectangle( to , box.Size ) , RotateFlipType.Rotate180FlipNone , graphics , brush );
		}

		public static void TurnQuarter( Rectangle box , Point to , Graphics graphics , Brush brush )
		{
			Turn( box , new Rectangle( to.X , to.Y - box.Width , box.Height , box.Width ) , RotateFlipType.Rotate270FlipNone , graphics , brush );
		}

		private static void Turn( Rectangle box , Rectangle target , RotateFlipType turn , Graphics graphics , Brush brush )
		{
			using ( Bitmap copy = Read( graphics , box ) )
			{
				if ( copy == null )
					return;
				copy.RotateFlip( turn );
				graphics.FillRectangle( brush , box );
				graphics.DrawImage( copy , target );
			}
		}

		/// <summary>
		/// What box holds on graphics' surface as a new Bitmap, or null when it cannot be read.
		/// </summary>
		private static Bitmap Read( Graphics graphics , Rectangle box )
		{
			if ( nativeGraphics == null || box.Width <= 0 || box.Height <= 0 )
				return null;
			try
			{
				IntPtr native = ( IntPtr ) nativeGraphics.GetValue( graphics );
				// Backend 0 is cairo; the cairo_t follows the backend enum, padded to a pointer.
				if ( native == IntPtr.Zero || Marshal.ReadInt32( native ) != 0 )
					return null;
				Point[] corner = new Point[] { box.Location };
				using ( Matrix transform = graphics.Transform )
					transform.TransformPoints( corner );
				IntPtr surface = cairo_get_target( Marshal.ReadIntPtr( native , IntPtr.Size ) );
				cairo_surface_flush( surface );
				IntPtr image = cairo_image_surface_create( 0 , box.Width , box.Height );
				try
				{
					IntPtr context = cairo_create( image );
					cairo_set_source_surface( context , surface , -corner[0].X , -corner[0].Y );
					cairo_paint( context );
					cairo_destroy( context );
					cairo_surface_flush( image );
					using ( Bitmap view = new Bitmap( box.Width , box.Height , cairo_image_surface_get_stride( image ) , PixelFormat.Format32bppPArgb , cairo_image_surface_get_data( image ) ) )
						return new Bitmap( view );
				}
				finally
				{
					cairo_surface_destroy( image );
				}
			}
			catch ( Exception exception ) when ( exception is DllNotFoundException || exception is EntryPointNotFoundException )
			{
				return null;
			}
		}

		public void Dispose()
		{
			mark.Dispose();
		}

		[DllImport( Cairo )]
		private static extern IntPtr cairo_get_target( IntPtr context );
		[DllImport( Cairo )]
		private static extern void cairo_surface_flush( IntPtr surface );
		[DllImport( Cairo )]
		private static extern IntPtr cairo_image_surface_create( int format , int width , int height );
		[DllImport( Cairo )]
		private static extern IntPtr cairo_image_surface_get_data( IntPtr surface );
		[DllImport( Cairo )]
		private static extern int cairo_image_surface_get_stride( IntPtr surface );
		[DllImport( Cairo )]
		private static extern IntPtr cairo_create( IntPtr surface );
		[DllImport( Cairo )]
		private static extern void cairo_set_source_surface( IntPtr context , IntPtr surface , double x , double y );
		[DllImport( Cairo )]
		private static extern void cairo_paint( IntPtr context );
		[DllImport( Cairo )]
		private static extern void cairo_destroy( IntPtr context );
		[DllImport( Cairo )]
		private static extern void cairo_surface_destroy( IntPtr surface );
	}
}
