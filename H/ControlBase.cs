/*
 * Base of ChoicePanel and ScorePanel: a panel with five denomination buttons in c (suits 1 to 4,
 * then no trump), each with its own image, laid in a row from ( 5 , 2 ), whose clicks all go to
 * OnSelected, and the wide accept (B) and decline (q) images. The images are hidden resources, so
 * each is a blank placeholder in the panel's colours: 80 by 40 for a denomination, 200 by 40
 * (five half widths, as ChoicePanel sizes its wide buttons) for accept and decline. The panel is
 * at least as wide as the row plus room for a 32 px button 42 px in from its right edge, where
 * ScorePanel puts its confirm.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace H
{
	public class ControlBase : Control
	{
		/// <summary>
		/// A switch the table turns off once it is built.
		/// </summary>
		public static bool r = true;
		protected B.ButtonBase[] c = new B.ButtonBase[5];
		/// <summary>
		/// The decline image; B() gives the accept image.
		/// </summary>
		protected Image q;
		private Image accept;

		public ControlBase( Point location , Size size , Color fore , Color back )
		{
			const int width = 80 , height = 40;
			Location = location;
			Size = new Size( Math.Max( size.Width , 5 * width + 52 ) , size.Height );
			ForeColor = fore;
			BackColor = back;
			for ( int index = 0 ; index < 5 ; index++ )
			{
				c[index] = new B.ButtonBase();
				c[index].A = E.ImageLoader.Blank( width , height , back , fore );
				c[index].Size = new Size( width , height );
				c[index].Location = new Point( 5 + index * width , 2 );
				c[index].Click += new EventHandler( OnSelected );
				Controls.Add( c[index] );
			}
			accept = E.ImageLoader.Blank( ( width >> 1 ) * 5 , height , back , fore );
			q = E.ImageLoader.Blank( ( width >> 1 ) * 5 , height , back , fore );
		}

		/// <summary>
		/// The accept image, kept by the panel.
		/// </summary>
		protected Image B()
		{
			return accept;
		}

		/// <summary>
		/// A click on one of the buttons in c.
		/// </summary>
		protected virtual void OnSelected( object sender , EventArgs e )
		{
		}

		protected override void Dispose( bool disposing )
		{
			if ( disposing )
			{
				accept.Dispose();
				q.Dispose();
			}
			base.Dispose( disposing );
		}
	}
}
