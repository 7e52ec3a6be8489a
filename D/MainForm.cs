/*
 * The main window. It creates the table, a PuzzleForm for three seats or for two seats and the
 * third hand, and sets the game going. Current is the window of the running game: ScheduleStep
 * schedules the table's next step on the window's timer, and a step asked for while one is
 * pending is the same step.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace D
{
	public class MainForm : Form
	{
		/// <summary>
		/// The flow state of the table, CardTable.t.
		/// </summary>
		public enum FlowState
		{
			Started,
			Playing,
			AwaitingPlayer,
			AwaitingDialog,
			Declaring,
			Exchanging,
			RoundEnded,
			Scoring,
			Closed,
		}

		public static MainForm Current;
		private Timer timer = new Timer();
		private CardTable table;

		public MainForm( bool twoSeats )
		{
			Current = this;
			PlayerView[] views = new PlayerView[twoSeats ? 2 : 3];
			views[0] = new PlayerView( "0" , "0" , 0 , 0 , 0 );
			views[1] = new PlayerView( "1" , "1" , 60 , 50 , 30 );
			if ( !twoSeats )
				views[2] = new PlayerView( "2" , "2" , 40 , 60 , 20 );
			table = new Game.PuzzleForm( views , new Random().Next( views.Length ) , GetType().Module );
			FormBorderStyle = FormBorderStyle.FixedSingle;
			MaximizeBox = false;
			ClientSize = table.Size;
			Controls.Add( table );
			timer.Interval = 100;
			timer.Tick += new EventHandler( OnTick );
			ScheduleStep();
		}

		public CardTable Table
		{
			get
			{
				return table;
			}
		}

		public void ScheduleStep()
		{
			timer.Start();
		}

		private void OnTick( object sender , EventArgs e )
		{
			timer.Stop();
			table.Step();
		}

		protected override void Dispose( bool disposing )
		{
			if ( disposing )
				timer.Dispose();
			base.Dispose( disposing );
		}
	}
}
