/*
 * A button drawn from its Image, stretched to its size; Click is Control's own. While the mouse
 * holds it down it is drawn pressed (one pixel down and right), and while disabled it is drawn
 * dimmed. Muted says it is drawn either way, so ChoiceButton leaves out its highlight then. The
 * button owns Image and disposes it with itself.
 */
using System.Drawing;
using System.Windows.Forms;

namespace B
{
	public class ButtonBase : Control
	{
		public Image Image;
		/// <summary>
		/// True while the button is drawn pressed or disabled.
		/// </summary>
		public bool Muted;
		private bool pressed;

		protected override void OnPaint( PaintEventArgs e )
		{
			base.OnPaint( e );
			Muted = pressed || !Enabled;
			if ( Image == null )
				return;
			Rectangle bounds = ClientRectangle;
			if ( pressed )
				bounds.Offset( 1 , 1 );
			e.Graphics.DrawImage( Image , bounds );
			if ( !Enabled )
			{
				using ( SolidBrush dim = new SolidBrush( Color.FromArgb( 128 , BackColor ) ) )
					e.Graphics.FillRectangle( dim , ClientRectangle );
			}
		}

		protected override void OnMouseDown( MouseEventArgs e )
		{
			base.OnMouseDown( e );
			SetPressed( e.Button == MouseButtons.Left );
		}

		protected override void OnMouseUp( MouseEventArgs e )
		{
			SetPressed( false );
			base.OnMouseUp( e );
		}

		protected override void OnEnabledChanged( System.EventArgs e )
		{
			base.OnEnabledChanged( e );
			Muted = pressed || !Enabled;
			Invalidate();
		}

		private void SetPressed( bool value )
		{
			if ( pressed == value )
				return;
			pressed = value;
			Muted = pressed || !Enabled;
			Invalidate();
		}

		protected override void Dispose( bool disposing )
		{
			if ( disposing && Image != null )
				Image.Dispose();
			base.Dispose( disposing );
		}
	}
}
