/*
 * Base of ChoicePanel and ScorePanel: a panel with five denomination buttons in suitButtons
 * (suits 1 to 4, then no trump), each with its own image, laid in a row from ( 5 , 2 ), whose
 * clicks all go to OnSelected, and the wide Accept and decline images. The images are hidden
 * resources, so each is a blank placeholder in the panel's colours: 80 by 40 for a denomination, 200 by 40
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
		protected B.ButtonBase[] suitButtons = new B.ButtonBase[5];
		/// <summary>
		/// The decline image; Accept() gives the accept image.
		/// </summary>
		protected Image decline;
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
				suitButtons[index] = new B.ButtonBase();
				suitButtons[index].Image = E.ImageLoader.Blank( width , height , back , fore );
				suitButtons[index].Size = new Size( width , height );
				suitButtons[index].Location = new Point( 5 + index * width , 2 );
				suitButtons[index].Click += new EventHandler( OnSelected );
				Controls.Add( suitButtons[index] );
			}
			accept = E.ImageLoader.Blank( ( width >> 1 ) * 5 , height , back , fore );
			decline = E.ImageLoader.Blank( ( width >> 1 ) * 5 , height , back , fore );
		}

		/// <summary>
		/// The accept image, kept by the panel.
		/// </summary>
		protected Image Accept()
		{
			return accept;
		}

		/// <summary>
		/// A click on one of the buttons in suitButtons.
		/// </summary>
		protected virtual void OnSelected( object sender , EventArgs e )
		{
		}

		protected override void Dispose( bool disposing )
		{
			if ( disposing )
			{
				accept.Dispose();
				decline.Dispose();
			}
			base.Dispose( disposing );
		}
	}
}
