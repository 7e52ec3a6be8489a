/*
 * Keeps a static score sheet for two or three seats and draws it. ResetPlayers runs first and
 * builds one PlayerColumn per seat. RecordScore, SettleScore, AdjustScore and BalanceScores then
 * feed each seat's totals, its scores capped at CurrentTotal and its columns kept against
 * opponents. DrawScoreboard re-lays every column's label positions and draws the grid for the seat
 * count. Once every seat has reached CurrentTotal, it also draws the net result between each pair.
 * LabelBounds is shared scratch state that is resized for each label just before that label is
 * drawn.
 */
using System;
using System.Collections;
using System.Drawing;

namespace Game
{
	public class Scoreboard
	{
		private delegate void TextDrawer( Point position , Brush brush , Graphics graphics , string text );
		
		/// <summary>
		/// Cap that every seat's score runs up to; the setup panel sets it on confirm, and it is
		/// shown in the centre badge.
		/// </summary>
		public static int CurrentTotal;
		/// <summary>
		/// Latched by AreAllFinished and cleared only by ResetPlayers; DrawScoreboard shows results
		/// only while it is set.
		/// </summary>
		private static bool allFinished;
		
		private static Font scoreFont = new Font( FontFamily.GenericSansSerif , 11f , FontStyle.Italic );
		private static Pen linePen = new Pen( D.ColorPalette.ToColor( ( D.ColorPalette.ColorCode ) 5952982 ) );
		private static SolidBrush backgroundBrush = new SolidBrush( D.ColorPalette.ToColor( ( D.ColorPalette.ColorCode ) 1331 ) );
		private static SolidBrush labelBrush = new SolidBrush( D.ColorPalette.ToColor( ( D.ColorPalette.ColorCode ) 5952982 ) );
		private static SolidBrush plusBrush = new SolidBrush( D.ColorPalette.ToColor( ( D.ColorPalette.ColorCode ) 65536 ) );
		private static SolidBrush minusBrush = new SolidBrush( D.ColorPalette.ToColor( ( D.ColorPalette.ColorCode ) 16776961 ) );
		/// <summary>
		/// Y positions of the five horizontal grid lines; index 2 is the middle line that both
		/// layouts split on.
		/// </summary>
		public static int[] RowPositions = new int[] { 65 , 124 , 184 , 244 , 304 };
		/// <summary>
		/// End x of each horizontal line in the three-seat layout. ResetPlayers mirrors entries 0
		/// and 1 into 4 and 3, giving 408, 326, 94, 326, 408, so the lines step in toward the
		/// middle and back out.
		/// </summary>
		public static int[] ColumnPositions = new int[] { 408 , 326 , 94 , 0 , 0 };
		private static ArrayList players = new ArrayList();
		/// <summary>
		/// Scratch box that score labels are drawn into. SetWidthForLength resizes it per label,
		/// and ResetPlayers sets its height to the font height and its top to 67 plus that height.
		/// </summary>
		public static Rectangle LabelBounds = new Rectangle( 0 , 0 , 40 , 14 );
		/// <summary>
		/// FormatScore puts entry 0 before positive values; TryGetTotal shows entry 1 in place of a
		/// zero total.
		/// </summary>
		public static string[] SignPrefixes = new string[2];
		
		public static void ResetPlayers( int count )
		{
			ColumnPositions[4] = ColumnPositions[0];
			ColumnPositions[3] = ColumnPositions[1];
			players.Clear();
			allFinished = false;
			bool threePlayers = count == 3;
			int index = 0;
			while ( index < count )
				players.Add( new PlayerColumn( index++ , threePlayers ) );
			LabelBounds.Height = scoreFont.Height;
			LabelBounds.Location = new Point( 6 , 67 + LabelBounds.Height );
		}
		
		private static void DrawTwoPlayers( Graphics graphics , D.PlayerView[] views , ArrayList results )
		{
			foreach ( int row in RowPositions )
				graphics.DrawLine( linePen , 6 , row , 490 , row );
			DrawColumns( graphics );
			using ( B.GraphicsWrapper wrapper = new B.GraphicsWrapper( graphics ) )
			{
				// The first view's text sits just under the middle line on the left; the second
				// goes through DrawTextBox toward a point above the middle line at x 390.
				Rectangle nameBounds = new Rectangle( 6 , RowPositions[2] + 2 , 100 , scoreFont.Height );
				wrapper.DrawText( views[0].Name , D.ColorPalette.ToColor( ( D.ColorPalette.ColorCode ) 65536 ) , scoreFont , nameBounds );
				nameBounds.Location = LabelBounds.Location;
				DrawTextBox( wrapper , views[1].Name , nameBounds , new Point( 390 , RowPositions[2] - scoreFont.Height - 2 ) , D.ColorPalette.ToColor( ( D.ColorPalette.ColorCode ) 65536 ) , graphics );
			}
			if ( results != null )
			{
				// With two seats only results[0] exists, which is seat 0's net against seat 1; a
				// positive net counts as a win.
				int result = ( int ) results[0];
				DrawResult( graphics , result , result > 0 );
			}
		}
		
		/// <summary>
		/// Picks the colour by sign and the text by value: 12 gives SignPrefixes[0] + "12", -5
		/// gives "-5" in the other colour, and 0 gives an empty string, which DrawIfNotEmpty skips.
		/// </summary>
		private static void FormatScore( out Brush brush , out string text , int value )
		{
			brush = value >= 0 ? plusBrush : minusBrush;
			text = value.ToString();
			if ( value > 0 )
			{
				text = SignPrefixes[0] + text;
				return;
			}
			if ( value == 0 )
				text = "";
		}
		
		/// <summary>
		/// Returns a fresh list 0..n-1 on each call, so callers can remove seats from it without
		/// touching players.
		/// </summary>
		public static ArrayList GetPlayerIndices()
		{
			ArrayList indices = new ArrayList();
			for ( int i = 0 ; i < players.Count ; i++ )
				indices.Add( i );
			return indices;
		}
		
		private static void DrawThreePlayers( Graphics graphics , D.PlayerView[] views , ArrayList results )
		{
			// The three-seat sheet splits from a centre at (245, 184): one line runs left along
			// the middle row, and two run to the top-right and bottom-right corners.
			Point center = new Point( 245 , RowPositions[2] );
			graphics.DrawLine( linePen , 6 , RowPositions[2] , center.X , center.Y );
			graphics.DrawLine( linePen , center.X , center.Y , 490 , 6 );
			graphics.DrawLine( linePen , center.X , center.Y , 490 , 364 );
			for ( int i = 0 ; i < 5 ; i++ )
				graphics.DrawLine( linePen , 6 , RowPositions[i] , ColumnPositions[i] , RowPositions[i] );
			graphics.DrawLine( linePen , ColumnPositions[0] , RowPositions[0] , ColumnPositions[0] , RowPositions[4] );
			graphics.DrawLine( linePen , ColumnPositions[1] , RowPositions[1] , ColumnPositions[1] , RowPositions[3] );
			graphics.DrawLine( linePen , ColumnPositions[0] , RowPositions[2] , 490 , RowPositions[2] );
			int divider = 234;
			graphics.DrawLine( linePen , divider , 6 , divider , RowPositions[0] );
			graphics.DrawLine( linePen , divider , RowPositions[4] , divider , 364 );
			DrawColumns( graphics );
			// Seat 2's labels go through the side drawer, while DrawColumns handles seats 0 and 1.
			PlayerColumn third = ( PlayerColumn ) players[2];
			DrawSideLabels( new PlayerColumn.LabelProvider( third.TryGetTotal ) , graphics );
			DrawSideLabels( new PlayerColumn.LabelProvider( third.TryGetOverflow ) , graphics );
			DrawSideLabels( new PlayerColumn.LabelProvider( third.TryGetColumnLabel ) , graphics );
			int difference = 0;
			Brush brush;
			string text;
			// results[1] is seat 1's net against seat 2, shown as is for seat 1 and negated for
			// seat 2. results[2] is seat 2's net against seat 0, shown as is for seat 2 and
			// negated in seat 0's second slot, which is drawn directly.
			if ( results != null )
			{
				difference = ( int ) results[1];
				FormatScore( out brush , out text , difference );
				DrawIfNotEmpty( text , new TextDrawer( DrawLinkedLabel ) , GetPlayerLabelPosition( 1 , 1 ) , brush , graphics );
				FormatScore( out brush , out text , -1 * difference );
				DrawIfNotEmpty( text , new TextDrawer( DrawSideLinkedLabel ) , GetPlayerLabelPosition( 2 , 1 ) , brush , graphics );
				difference = ( int ) results[2];
				FormatScore( out brush , out text , difference );
				DrawIfNotEmpty( text , new TextDrawer( DrawSideLinkedLabel ) , GetPlayerLabelPosition( 2 , 0 ) , brush , graphics );
				FormatScore( out brush , out text , -1 * difference );
				center = GetPlayerLabelPosition( 0 , 1 );
				graphics.DrawString( text , scoreFont , brush , center.X , center.Y );
			}
			Color textColor = D.ColorPalette.ToColor( ( D.ColorPalette.ColorCode ) 65536 );
			using ( B.GraphicsWrapper wrapper = new B.GraphicsWrapper( graphics ) )
			{
				Rectangle nameBounds = new Rectangle( 6 , RowPositions[2] + 2 , 100 , scoreFont.Height );
				wrapper.DrawText( views[0].Name , textColor , scoreFont , nameBounds );
				nameBounds.Location = LabelBounds.Location;
				DrawTextBox( wrapper , views[1].Name , nameBounds , new Point( RowPositions[3] - 106 , RowPositions[2] - scoreFont.Height - 2 ) , textColor , graphics );
				DrawBadgeLabel( wrapper , views[2].Name , nameBounds , new Point( ColumnPositions[3] + 1 , RowPositions[3] + 1 ) , textColor , graphics );
			}
			if ( results != null )
			{
				int result = ( int ) results[0];
				// difference now holds results[2], so seat 0 wins when its net against seat 1
				// minus seat 2's net against it is positive: nets of 30 and 10 give 20, a win.
				DrawResult( graphics , result , result - difference > 0 );
			}
		}
		
		public static void DrawTextBox( B.GraphicsWrapper wrapper , string text , Rectangle bounds , Point target , Color color , Graphics graphics )
		{
			wrapper.DrawText( text , color , scoreFont , bounds );
			B.DrawHelper.TurnHalf( bounds , target , graphics , backgroundBrush );
		}
		
		private static void DrawLabels( PlayerColumn.LabelProvider provider , Graphics graphics )
		{
			string text;
			Point position;
			// Providers move their stored position on every call after index 0, so this loop only
			// places labels correctly right after LayoutLabels has reset them. It stops at the
			// first index with no entry.
			for ( int i = 0 ; provider.Invoke( out text , out position , i ) ; i++ )
				graphics.DrawString( text , scoreFont , labelBrush , position.X , position.Y );
		}
		
		private static void DrawColumns( Graphics graphics )
		{
			// Seat 0's labels are drawn straight at their positions and seat 1's through
			// DrawLinkedLabel; each seat's pass goes totals, capped scores, then columns.
			PlayerColumn column = ( PlayerColumn ) players[0];
			DrawLabels( new PlayerColumn.LabelProvider( column.TryGetTotal ) , graphics );
			DrawLabels( new PlayerColumn.LabelProvider( column.TryGetOverflow ) , graphics );
			DrawLabels( new PlayerColumn.LabelProvider( column.TryGetColumnLabel ) , graphics );
			column = ( PlayerColumn ) players[1];
			DrawLinkedLabels( new PlayerColumn.LabelProvider( column.TryGetTotal ) , graphics );
			DrawLinkedLabels( new PlayerColumn.LabelProvider( column.TryGetOverflow ) , graphics );
			DrawLinkedLabels( new PlayerColumn.LabelProvider( column.TryGetColumnLabel ) , graphics );
		}
		
		public static int ScaleValue( int value )
		{
			// Maps a value linearly and in reverse onto 0..496: 376 gives 0, 0 gives 496, and 143
			// gives 496 * 233 / 376 = 307 after integer truncation.
			return 496 * ( 376 - value ) / 376;
		}
		
		private static void DrawResult( Graphics graphics , int result , bool won )
		{
			Brush brush;
			string text;
			// A zero net draws as an empty string for seat 0 and is skipped entirely for seat 1.
			FormatScore( out brush , out text , result );
			Point position = GetPlayerLabelPosition( 0 , 0 );
			graphics.DrawString( text , scoreFont , brush , position.X , position.Y );
			FormatScore( out brush , out text , -1 * result );
			DrawIfNotEmpty( text , new TextDrawer( DrawLinkedLabel ) , GetPlayerLabelPosition( 1 , 0 ) , brush , graphics );
			if ( won )
			{
				H.ResultNotifier.Won();
				return;
			}
			H.ResultNotifier.Lost();
		}
		
		public static void RecordScore( int player , int value )
		{
			// Zero scores are dropped so that they add no repeated running total to the history.
			if ( value != 0 )
				( ( PlayerColumn ) players[player] ).PushTotal( value );
		}
		
		/// <summary>
		/// Adds value to the seat's capped score. Any excess over CurrentTotal passes to the first
		/// other seat and then, with three seats, to the second. Each part an opponent absorbs is
		/// credited to the seat's column for that opponent at ten times its size, and whatever
		/// nobody absorbs comes off the seat's total. With CurrentTotal 20, seat 0 at 18 scoring 5
		/// overflows 3; seat 1 at 19 takes 1 and returns 2. Column 0 gains 10, and with two seats
		/// the total drops by 2.
		/// </summary>
		public static void SettleScore( int player , int value )
		{
			int rest = ( ( PlayerColumn ) players[player] ).TakeScore( value );
			if ( rest != 0 )
			{
				ArrayList others = GetPlayerIndices();
				others.Remove( player );
				// An opponent already at CurrentTotal returns rest unchanged, so no column entry
				// is made for it.
				int left = ( ( PlayerColumn ) players[( int ) others[0]] ).TakeScore( rest );
				if ( left != rest )
					( ( PlayerColumn ) players[player] ).PushColumnValue( ( rest - left ) * 10 , 0 );
				if ( left == 0 )
					return;
				if ( players.Count == 3 )
				{
					rest = left;
					others.RemoveAt( 0 );
					left = ( ( PlayerColumn ) players[( int ) others[0]] ).TakeScore( rest );
					if ( left != rest )
						( ( PlayerColumn ) players[player] ).PushColumnValue( ( rest - left ) * 10 , 1 );
				}
				if ( left != 0 )
					( ( PlayerColumn ) players[player] ).ReduceTotal( left );
			}
		}
		
		public static void AdjustScore( int player , int opponent , int value )
		{
			ArrayList others = GetPlayerIndices();
			// The column index is the opponent's position among the other seats: for seat 1 with
			// three seats, opponent 0 uses column 0 and opponent 2 uses column 1.
			others.Remove( player );
			( ( PlayerColumn ) players[player] ).PushColumnValue( value , others.IndexOf( opponent ) );
		}
		
		public static bool AreAllFinished()
		{
			// Once true, the check is skipped until ResetPlayers; with no players it returns true.
			if ( !allFinished )
			{
				foreach ( PlayerColumn column in players )
				{
					if ( !column.IsFinished )
						return false;
				}
			}
			allFinished = true;
			return allFinished;
		}
		
		public static void BalanceScores()
		{
			if ( AreAllFinished() )
			{
				int lowest = ( ( PlayerColumn ) players[0] ).LatestTotal;
				for ( int i = 1 ; i < players.Count ; i++ )
				{
					int total = ( ( PlayerColumn ) players[i] ).LatestTotal;
					if ( total < lowest )
						lowest = total;
				}
				// Subtracting the lowest total from every seat leaves the lowest seat at 0, so
				// only the others have anything left to hand out.
				if ( lowest != 0 )
				{
					foreach ( PlayerColumn column in players )
						column.ReduceTotal( lowest );
				}
				ArrayList indices = GetPlayerIndices();
				foreach ( int index in indices )
				{
					PlayerColumn column = ( PlayerColumn ) players[index];
					int total = column.LatestTotal;
					// Each remaining total is zeroed, and total * 10 / seat count goes to every
					// other seat. With two seats at 30 and 12, both drop by 12; seat 0's 18 is
					// then cleared and 18 * 10 / 2 = 90 goes to seat 1's column 0.
					if ( total != 0 )
					{
						column.ReduceTotal( total );
						total = total * 10 / players.Count;
						foreach ( int other in indices )
						{
							if ( other != index )
							{
								// Finds index's column in the other seat's lists, using the same
								// mapping as AdjustScore: the slot drops by one when the other
								// seat comes before index. So index 2 lands in slot 1 for seats 0
								// and 1, and index 1 lands in slot 0 for seat 0 and slot 1 for
								// seat 2.
								int slot = index;
								if ( other == 0 || ( other == 1 && slot == 2 ) )
									slot--;
								( ( PlayerColumn ) players[other] ).PushColumnValue( total , slot );
							}
						}
					}
				}
			}
		}
		
		private static void DrawSideLabels( PlayerColumn.LabelProvider provider , Graphics graphics )
		{
			string text;
			Point position;
			for ( int i = 0 ; provider.Invoke( out text , out position , i ) ; i++ )
				DrawSideLinkedLabel( position , labelBrush , graphics , text );
		}
		
		private static void DrawLinkedLabels( PlayerColumn.LabelProvider provider , Graphics graphics )
		{
			string text;
			Point position;
			for ( int i = 0 ; provider.Invoke( out text , out position , i ) ; i++ )
				DrawLinkedLabel( position , labelBrush , graphics , text );
		}
		
		private static void DrawLinkedLabel( Point position , Brush brush , Graphics graphics , string text )
		{
			// Draws at LabelBounds' own location, not at position. LabelBounds has already been
			// sized for this text by DrawIfNotEmpty or by the provider's AdvancePosition before
			// each call.
			graphics.DrawString( text , scoreFont , brush , LabelBounds.X , LabelBounds.Y );
			B.DrawHelper.TurnHalf( LabelBounds , position , graphics , backgroundBrush );
		}
		
		private static void DrawSideLinkedLabel( Point position , Brush brush , Graphics graphics , string text )
		{
			graphics.DrawString( text , scoreFont , brush , LabelBounds.X , LabelBounds.Y );
			B.DrawHelper.TurnQuarter( LabelBounds , position , graphics , backgroundBrush );
		}
		
		public static void SetWidthForLength( int length )
		{
			// One character gives 32 px and each further character adds 8: "105" gives 48.
			LabelBounds.Width = 32 + 8 * ( length - 1 );
		}
		
		public static void DrawScoreboard( Graphics graphics , D.PlayerView[] views , Rectangle bounds )
		{
			// LayoutLabels runs for every seat first because the label providers move their
			// positions as they are read; views.Length must equal the seat count given to
			// ResetPlayers.
			int index = 0;
			while ( index < views.Length )
				( ( PlayerColumn ) players[index] ).LayoutLabels( index++ , views.Length == 3 );
			graphics.FillRectangle( backgroundBrush , bounds );
			ArrayList results = null;
			if ( allFinished )
			{
				// Takes each seat's latest column 0 value. By the shared slot mapping, each result
				// subtracts the two entries a pair keeps for each other: seat 0 column 0 minus
				// seat 1 column 0, seat 1 column 1 minus seat 2 column 1, and seat 2 column 0
				// minus seat 0 column 1.
				results = new ArrayList();
				foreach ( PlayerColumn column in players )
					results.Add( column.GetColumnValue( 0 ) );
				results[0] = ( int ) results[0] - ( int ) results[1];
				if ( results.Count != 2 )
				{
					results[1] = ( ( PlayerColumn ) players[1] ).GetColumnValue( 1 ) - ( ( PlayerColumn ) players[2] ).GetColumnValue( 1 );
					results[2] = ( int ) results[2] - ( ( PlayerColumn ) players[0] ).GetColumnValue( 1 );
				}
			}
			if ( views.Length == 2 )
				DrawTwoPlayers( graphics , views , results );
			else
				DrawThreePlayers( graphics , views , results );
			// The badge is a 36 by 32 ellipse centred in bounds and shifted 6 px; bounds of 496 by
			// 376 put it at (236, 178).
			Rectangle badge = new Rectangle( 6 + ( ( bounds.Width - 36 ) >> 1 ) , 6 + ( ( bounds.Height - 32 ) >> 1 ) , 36 , 32 );
			graphics.FillEllipse( backgroundBrush , badge );
			graphics.DrawEllipse( linePen , badge );
			using ( B.GraphicsWrapper wrapper = new B.GraphicsWrapper( graphics ) )
			{
				wrapper.DrawText( CurrentTotal.ToString() , D.ColorPalette.ToColor( ( D.ColorPalette.ColorCode ) 65536 ) , scoreFont , badge );
			}
		}
		
		public static void DrawBadgeLabel( B.GraphicsWrapper wrapper , string text , Rectangle bounds , Point target , Color color , Graphics graphics )
		{
			wrapper.DrawText( text , color , scoreFont , bounds );
			B.DrawHelper.TurnQuarter( bounds , target , graphics , backgroundBrush );
		}
		
		private static Point GetPlayerLabelPosition( int player , int slot )
		{
			// LabelPositions come from LayoutLabels; in the two-seat layout slot 1 stays
			// Point.Empty for both seats.
			return ( ( PlayerColumn ) players[player] ).LabelPositions[slot];
		}
		
		private static void DrawIfNotEmpty( string text , TextDrawer drawer , Point position , Brush brush , Graphics graphics )
		{
			// Empty text, which FormatScore gives for 0, is skipped; otherwise LabelBounds is
			// sized before the drawer draws into it.
			if ( text.Length > 0 )
			{
				SetWidthForLength( text.Length );
				drawer.Invoke( position , brush , graphics , text );
			}
		}
	}
}
