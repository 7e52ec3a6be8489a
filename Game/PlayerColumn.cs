/*
 * Holds one seat's score history as short lists: running totals, running scores capped at
 * Scoreboard.CurrentTotal, and two running columns kept against the other seats. Each list keeps
 * only its last few values. The limits depend on seat and seat count, and some shrink when a value
 * grows too long. The TryGet methods hand out entries one index at a time for Scoreboard to draw
 * and move a stored position with each call, so LayoutLabels must reset the positions before each
 * pass.
 */
using System;
using System.Collections;
using System.Drawing;

namespace Game
{
	public class PlayerColumn
	{
		/// <summary>
		/// Returns false with empty output once index is past the last entry; callers loop from 0
		/// until then.
		/// </summary>
		public delegate bool LabelProvider( out string text , out Point position , int index );
		
		public const int ColumnOffset = 40;
		
		/// <summary>
		/// Start points for labels; the TryGet methods move them along as labels are read.
		/// </summary>
		private Point totalPosition;
		private Point scorePosition;
		/// <summary>
		/// Maximum number of entries kept per list; columnLimit is shared by both column lists.
		/// </summary>
		private int totalLimit;
		private int scoreLimit;
		private int columnLimit;
		private int seat;
		
		private ArrayList totals = new ArrayList();
		private ArrayList scores = new ArrayList();
		private ArrayList[] columnValues = new ArrayList[] { new ArrayList() , new ArrayList() };
		private Point[] columnPositions = new Point[2];
		public Point[] LabelPositions = new Point[2];
		
		public PlayerColumn( int seat , bool threePlayers )
		{
			this.seat = seat;
			// Two seats: 7 scores, 5 totals and 5 column entries. Three seats: seats 0 and 1 keep
			// 7 scores, 5 totals and 3 column entries; seat 2 keeps 4 scores, 2 totals and 2
			// column entries.
			if ( !threePlayers )
			{
				scoreLimit = 7;
				totalLimit = columnLimit = 5;
				return;
			}
			if ( seat != 2 )
			{
				columnLimit = 3;
				scoreLimit = 7;
				totalLimit = 5;
				return;
			}
			totalLimit = 2;
			scoreLimit = 4;
			columnLimit = 2;
		}
		
		/// <summary>
		/// Stores the running sum, dropping the oldest entry when full. With a limit of 2, a sum
		/// longer than two characters, such as 105 or -10, clears the history and drops the limit
		/// to 1 until ReduceTotal restores it.
		/// </summary>
		public void PushTotal( int value )
		{
			int count = totals.Count;
			if ( count == 0 )
			{
				totals.Add( value );
				return;
			}
			int last = ( int ) totals[count - 1];
			int sum = value + last;
			if ( totalLimit == 2 && sum.ToString().Length > totalLimit )
			{
				totalLimit = 1;
				totals.Clear();
			}
			else if ( count == totalLimit )
				totals.RemoveAt( 0 );
			totals.Add( sum );
		}
		
		public int TakeScore( int value )
		{
			// Returns the part of value that does not fit under CurrentTotal; a seat already at
			// the cap stores nothing and returns all of it.
			int count = scores.Count;
			if ( count == 0 )
				return StoreScore( value );
			int last = ( int ) scores[count - 1];
			if ( last == Scoreboard.CurrentTotal )
				return value;
			if ( count == scoreLimit )
				scores.RemoveAt( 0 );
			return StoreScore( value + last );
		}
		
		public void PushColumnValue( int value , int column )
		{
			int count = columnValues[column].Count;
			if ( count == 0 )
			{
				columnValues[column].Add( value );
				return;
			}
			int last = ( int ) columnValues[column][count - 1];
			int sum = value + last;
			// The oldest entry is dropped before the length check, so a full three-entry list
			// loses two entries when a sum reaches four characters, such as 1000 or -100. The
			// limit then falls to 2 for both columns, and the other column drops down to it on
			// its next entry.
			while ( columnValues[column].Count >= columnLimit )
				columnValues[column].RemoveAt( 0 );
			if ( columnLimit == 3 && sum.ToString().Length >= 4 )
			{
				columnLimit--;
				columnValues[column].RemoveAt( 0 );
			}
			columnValues[column].Add( sum );
		}
		
		private int StoreScore( int value )
		{
			// With CurrentTotal 20, 23 stores 20 and returns 3, while 17 stores 17 and returns 0.
			if ( value <= Scoreboard.CurrentTotal )
			{
				scores.Add( value );
				return 0;
			}
			scores.Add( Scoreboard.CurrentTotal );
			return value - Scoreboard.CurrentTotal;
		}
		
		public void ReduceTotal( int value )
		{
			int count = totals.Count;
			// Appends the latest total minus value, floored at 0, as a new entry and leaves an
			// empty history alone. The fullness check uses the old limit before a limit of 1 is
			// put back to 2.
			if ( count != 0 )
			{
				int last = ( int ) totals[count - 1];
				last = last >= value ? last - value : 0;
				if ( count == totalLimit )
					totals.RemoveAt( 0 );
				if ( totalLimit == 1 )
					totalLimit = 2;
				totals.Add( last );
			}
		}
		
		public bool IsFinished
		{
			get
			{
				// A seat is finished when its latest capped score equals CurrentTotal.
				return scores.Count != 0 && ( int ) scores[scores.Count - 1] == Scoreboard.CurrentTotal;
			}
		}
		
		public int LatestTotal
		{
			get
			{
				if ( totals.Count == 0 )
					return 0;
				return ( int ) totals[totals.Count - 1];
			}
		}
		
		private void AdvancePosition( ref Point position , bool advance , int length )
		{
			// Moves by LabelBounds' current width, which still holds the previous label's width,
			// and only then sizes the box for this label. Seat 0 steps right, seat 1 left and seat
			// 2 up, so seat 0's labels "5" then "12" sit 32 px apart.
			if ( advance )
			{
				switch ( seat )
				{
					case 0:
						position.X += Scoreboard.LabelBounds.Width;
						break;
					case 1:
						position.X -= Scoreboard.LabelBounds.Width;
						break;
					default:
						position.Y -= Scoreboard.LabelBounds.Width;
						break;
				}
			}
			Scoreboard.SetWidthForLength( length );
		}
		
		public bool TryGetTotal( out string text , out Point position , int index )
		{
			if ( totals.Count <= index )
				return NoMoreLabels( out text , out position );
			int value = ( int ) totals[index];
			text = value == 0 ? Scoreboard.SignPrefixes[1] : value.ToString();
			AdvancePosition( ref totalPosition , index != 0 , text.Length );
			position = totalPosition;
			return true;
		}
		
		public bool TryGetOverflow( out string text , out Point position , int index )
		{
			if ( scores.Count <= index )
				return NoMoreLabels( out text , out position );
			text = ( ( int ) scores[index] ).ToString();
			AdvancePosition( ref scorePosition , index != 0 , text.Length );
			position = scorePosition;
			return true;
		}
		
		public bool TryGetColumnLabel( out string text , out Point position , int index )
		{
			// Indices run through column 0 and then column 1, and the item index restarts so that
			// column 1 begins at its own start point: with 2 entries in column 0, index 3 is
			// column 1, item 1.
			int firstCount = columnValues[0].Count;
			if ( firstCount + columnValues[1].Count <= index )
				return NoMoreLabels( out text , out position );
			int itemIndex = index;
			int column = 0;
			if ( firstCount <= index )
			{
				column++;
				itemIndex -= firstCount;
			}
			text = ( ( int ) columnValues[column][itemIndex] ).ToString();
			AdvancePosition( ref columnPositions[column] , itemIndex != 0 , text.Length );
			position = columnPositions[column];
			return true;
		}
		
		public int GetColumnValue( int column )
		{
			int count = columnValues[column].Count;
			// Latest value of the column, or 0 when it is empty.
			if ( count-- == 0 )
				return 0;
			return ( int ) columnValues[column][count];
		}
		
		private bool NoMoreLabels( out string text , out Point position )
		{
			text = "";
			position = Point.Empty;
			return false;
		}
		
		public void LayoutLabels( int index , bool threePlayers )
		{
			// In the two-seat layout, seat 1 stacks its lists at x 416, which is 40 left of 456,
			// and seat 0 uses the case 0 positions. In the three-seat layout x halves to 228,
			// which only seat 1's totals use, at x 243.
			int x = 456;
			if ( !threePlayers )
			{
				if ( index == 1 )
				{
					x -= ColumnOffset;
					totalPosition = new Point( x , 128 );
					scorePosition = new Point( x , 69 );
					columnPositions[0] = new Point( x , 10 );
					LabelPositions[0] = new Point( x - 20 , 61 - Scoreboard.LabelBounds.Height );
					return;
				}
			}
			else
			{
				x >>= 1;
			}
			switch ( index )
			{
				case 0:
					totalPosition = new Point( 7 , 240 - Scoreboard.LabelBounds.Height );
					scorePosition = new Point( 7 , 300 - Scoreboard.LabelBounds.Height );
					columnPositions[0] = new Point( 7 , 360 - Scoreboard.LabelBounds.Height );
					LabelPositions[0] = new Point( 7 , 305 );
					if ( threePlayers )
					{
						// Only the three-seat layout gives seat 0 a second column and a second
						// label slot.
						columnPositions[1] = new Point( 240 , 360 - Scoreboard.LabelBounds.Height );
						LabelPositions[1] = new Point( 240 , 305 );
					}
					break;
				case 1:
					totalPosition = new Point( x + 15 , 125 );
					scorePosition = new Point( 320 , 66 );
					columnPositions[0] = new Point( 170 , 7 );
					LabelPositions[0] = new Point( 160 , 60 - Scoreboard.LabelBounds.Height );
					columnPositions[1] = new Point( 400 , 7 );
					LabelPositions[1] = new Point( 350 , LabelPositions[0].Y );
					break;
				case 2:
					// Seat 2's start points come from ScaleValue of grid rows: row 1 plus 19 (143)
					// maps to x 307, and row 0 plus 16 (81) maps to x 389.
					totalPosition = new Point( Scoreboard.ScaleValue( Scoreboard.RowPositions[1] + 19 ) , Scoreboard.RowPositions[3] - 16 );
					scorePosition = new Point( Scoreboard.ScaleValue( Scoreboard.RowPositions[0] + 16 ) , Scoreboard.RowPositions[4] - 16 );
					columnPositions[0] = new Point( 465 , 334 );
					LabelPositions[0] = new Point( Scoreboard.ColumnPositions[0] + 1 , Scoreboard.RowPositions[4] - 2 );
					columnPositions[1] = new Point( 465 , 165 );
					LabelPositions[1] = new Point( LabelPositions[0].X , 165 );
					break;
			}
		}
	}
}
