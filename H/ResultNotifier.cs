/*
 * The notice at the game's end: Won the person won, Lost it lost. The score sheet calls them on every
 * paint, so the notice is shown once only, as a small non-modal window posted to the main window's
 * queue, never from inside a paint and never blocking. Its texts are hidden strings: the stand-ins
 * "#D" and "#E" show in their place. Without a main window there is nothing to show it over.
 */
using System.Drawing;
using System.Windows.Forms;

namespace H
{
	public class ResultNotifier
	{
		private static bool shown;

		public static void Won()
		{
			Show( "#D" );
		}

		public static void Lost()
		{
			Show( "#E" );
		}

		private static void Show( string text )
		{
			Form owner = global::D.MainForm.Current;
			if ( shown || owner == null || !owner.IsHandleCreated )
				return;
			shown = true;
			owner.BeginInvoke( new MethodInvoker( delegate
			{
				Form notice = new Form();
				notice.Text = text;
				notice.FormBorderStyle = FormBorderStyle.FixedToolWindow;
				notice.ShowInTaskbar = false;
				notice.StartPosition = FormStartPosition.Manual;
				notice.ClientSize = new Size( 200 , 60 );
				notice.Location = new Point( owner.Left + ( owner.Width - notice.Width ) / 2 , owner.Top + ( owner.Height - notice.Height ) / 2 );
				Label label = new Label();
				label.Text = text;
				label.Dock = DockStyle.Fill;
				label.TextAlign = ContentAlignment.MiddleCenter;
				notice.Controls.Add( label );
				notice.Show( owner );
			} ) );
		}
	}
}
