/*
 * The start: opens the main window with the table for three seats, or for two seats and the
 * third hand when started with an argument.
 */
using System;
using System.Windows.Forms;

namespace Game
{
	public static class Program
	{
		[STAThread]
		public static void Main( string[] args )
		{
			Application.EnableVisualStyles();
			Application.Run( new D.MainForm( args.Length > 0 ) );
		}
	}
}
