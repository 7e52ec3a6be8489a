using System;
using System.Drawing;
using System.Windows.Forms;

namespace H
{
	public class ControlBase : Control
	{
		public static bool r = true;
		protected B.ButtonBase[] c = new B.ButtonBase[5];
		protected Image q;

		public ControlBase( Point location , Size size , Color fore , Color back )
		{
			Location = location;
			Size = size;
			ForeColor = fore;
			BackColor = back;
			for ( int index = 0 ; index < 5 ; index++ )
			{
				c[index] = new B.ButtonBase();
				c[index].A = new Bitmap( 40 , 24 );
				c[index].Size = new Size( 40 , 24 );
				Controls.Add( c[index] );
			}
			q = new Bitmap( 100 , 24 );
		}

		protected Image B()
		{
			return new Bitmap( 100 , 24 );
		}

		protected virtual void OnSelected( object sender , EventArgs e )
		{
		}
	}
}
