/*
 * A button drawn from its image A, stretched to its size; Click is Control's own. While the mouse
 * holds it down it is drawn pressed (one pixel down and right), and while disabled it is drawn
 * dimmed. E says it is drawn either way, so ChoiceButton leaves out its highlight then. The button
 * owns A and disposes it with itself.
 */
using System.Drawing;
using System.Windows.Forms;

namespace B
{
	public class ButtonBase : Control
	{
		public Image A;
		/// <summary>
		/// True while the button is drawn pressed or disabled.
		/// </summary>
		public bool E;
		private bool pressed;

		protected override void OnPaint( PaintEventArgs e )
		{
			base.OnPaint( e );
			E = pressed || !Enabled;
			if ( A == null )
				return;
			Rectangle bounds = ClientRectangle;
			if ( pressed )
				bounds.Offset( 1 , 1 );
			e.Graphics.DrawImage( A , bounds );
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
			E = pressed || !Enabled;
			Invalidate();
		}

		private void SetPressed( bool value )
		{
			if ( pressed == value )
				return;
			pressed = value;
			E = pressed || !Enabled;
			Invalidate();
		}

		protected override void Dispose( bool disposing )
		{
			if ( disposing && A != null )
				A.Dispose();
			base.Dispose( disposing );
		}
	}
}
