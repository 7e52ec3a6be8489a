/*
 * Builds a setup panel: each button in c becomes a ChoiceButton labelled with a target score, and
 * an options area holds two toggles of which exactly one is set, plus their captions, a note and a
 * confirm button. A click in the options area flips the toggles and repaints only the toggle
 * column, and OnPanelPaint draws the boxes and the icon of the set toggle. On confirm, the chosen
 * target goes into Scoreboard.CurrentTotal and the first toggle's state into FirstToggleOn. The
 * panel then disposes itself.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Game
{
	public class ScorePanel : H.ControlBase
	{
		/// <summary>
		/// Starts true to match the initial toggles[0], and is overwritten with the first toggle's
		/// state on confirm.
		/// </summary>
		public static bool FirstToggleOn = true;
		
		private B.ButtonBase confirmButton;
		/// <summary>
		/// Targets in button order; the active button's Index picks the entry on confirm.
		/// </summary>
		private int[] targetValues = new int[] { 10 , 15 , 20 , 30 , 50 };
		/// <summary>
		/// Exactly one entry is true at a time; OnPanelMouseDown keeps them exclusive.
		/// </summary>
		private bool[] toggles = new bool[] { true , false };
		private Panel optionsPanel = new Panel();
		/// <summary>
		/// Hit areas of the two toggle boxes in optionsPanel coordinates; OnPanelPaint draws each
		/// box here and the icon 2 px right and 6 px above it.
		/// </summary>
		private Rectangle[] toggleBounds = new Rectangle[] { new Rectangle( 8 , 6 , 11 , 11 ) , new Rectangle( 8 , 31 , 11 , 11 ) };
		
		protected override void Dispose( bool disposing )
		{
			if ( disposing )
			{
				confirmButton.Dispose();
				optionsPanel.Dispose();
			}
			base.Dispose( disposing );
		}
		
		public ScorePanel( params string[] texts ) : base( new Point( 0 , 0 ) , new Size( ( D.GameState.CardWidth << 2 ) - 14 , D.GameState.CardHeight ) , D.ColorPalette.ToColor( ( D.ColorPalette.ColorCode ) 5952982 ) , D.ColorPalette.ToColor( ( D.ColorPalette.ColorCode ) 1331 ) )
		{
			// One button image is the template for every choice label; it is disposed only after
			// the loop has rendered all of them.
			Image buttonImage = suitButtons[4].Image;
			int buttonWidth = buttonImage.Width;
			int buttonHeight = buttonImage.Height;
			base.Height = 120;
			// Centres the panel in a 496 px wide area: a width of 400 gives x = 48.
			base.Location = new Point( ( 496 - base.Width ) >> 1 , 4 + D.GameState.CardHeight );
			int index = 0;
			int count = 0;
			// Each button in c is swapped for a ChoiceButton at the same spot moved 4 px down and
			// labelled with the matching targetValues entry, so c may hold at most five buttons;
			// the old button is then disposed.
			// count is passed as the button index before it is incremented, so count == 3 marks
			// index 2, whose target 20 becomes the highlighted default.
			foreach ( B.ButtonBase button in suitButtons )
			{
				Point location = button.Location;
				location.Offset( 0 , 4 );
				base.Controls.Remove( button );
				var choice = new ChoicePanel.ChoiceButton( count++ );
				choice.Location = location;
				choice.Size = new Size( buttonWidth , buttonHeight );
				choice.ClickEnabled = true;
				bool isDefault = count == 3;
				choice.Highlighted = isDefault;
				if ( isDefault )
					ChoicePanel.ChoiceButton.activeButton = choice;
				choice.Image = ( Image ) ChoicePanel.RenderLabelImage( targetValues[index].ToString() , buttonImage , new Rectangle( 0 , 0 , buttonWidth , buttonHeight ) , true );
				base.Controls.Add( choice );
				// Writing back into c leaves c[0] pointing at the new button, whose Top and Bottom
				// size the options area below.
				suitButtons[index++] = choice;
				button.Dispose();
			}
			buttonImage.Dispose();
			int top = suitButtons[0].Top;
			optionsPanel.ForeColor = D.ColorPalette.ToColor( ( D.ColorPalette.ColorCode ) 2448096 );
			optionsPanel.BackColor = D.ColorPalette.ToColor( ( D.ColorPalette.ColorCode ) 1331 );
			// The options area starts below the first button row by the same gap that row has from
			// the top, plus 1 px, and ends 12 px above the panel bottom.
			int panelTop = suitButtons[0].Bottom + top + 1;
			optionsPanel.Location = new Point( 6 , panelTop );
			optionsPanel.Size = new Size( buttonWidth * 5 - 2 , base.Height - 12 - panelTop );
			// A quarter of the height left after three button heights sets the first caption's
			// offset and the gap between captions; each caption sits 17 px below its offset.
			int spacing = ( optionsPanel.Height - 3 * buttonHeight ) >> 2;
			int labelTop = spacing;
			index = 0;
			while ( index < 2 )
			{
				Label label = new Label();
				// texts needs at least three entries: the first two caption the toggles and the
				// third is the note.
				label.Text = texts[index];
				label.Location = new Point( 25 , labelTop + 17 );
				label.ForeColor = D.ColorPalette.ToColor( ( D.ColorPalette.ColorCode ) 5952982 );
				label.Size = new Size( ( base.Width >> 1 ) - 11 , ChoicePanel.LabelFont.Height );
				label.TextAlign = ContentAlignment.TopLeft;
				label.Font = ChoicePanel.LabelFont;
				optionsPanel.Controls.Add( label );
				index++;
				labelTop += spacing + buttonHeight + 4;
			}
			optionsPanel.Paint += new PaintEventHandler( OnPanelPaint );
			optionsPanel.MouseDown += new MouseEventHandler( OnPanelMouseDown );
			var note = new Label();
			// The note fills the right half of the options area and is brought to front so it
			// stays over any caption that reaches into that half.
			note.Location = new Point( optionsPanel.Width >> 1 , 3 );
			note.Size = new Size( optionsPanel.Width >> 1 , optionsPanel.Height - 6 );
			note.Font = new Font( ChoicePanel.LabelFont.Name , ChoicePanel.LabelFont.Size , FontStyle.Italic );
			note.Disposed += ( sender , e ) => note.Font.Dispose();
			note.ForeColor = D.ColorPalette.ToColor( ( D.ColorPalette.ColorCode ) 29696 );
			note.Text = texts[2];
			note.TextAlign = ContentAlignment.MiddleCenter;
			optionsPanel.Controls.Add( note );
			note.BringToFront();
			base.Controls.Add( optionsPanel );
			confirmButton = new B.ButtonBase();
			Bitmap image = null;
			using ( var loader = new E.ImageLoader() )
				image = loader.ButtonImage( 0 );
			confirmButton.Image = image;
			confirmButton.Size = image.Size;
			// The confirm button sits 42 px in from the panel's right and bottom edges.
			confirmButton.Location = new Point( base.Width - 42 , base.Height - 42 );
			confirmButton.Click += new EventHandler( OnConfirmClick );
			base.Controls.Add( confirmButton );
		}
		
		private void OnPanelMouseDown( object sender , MouseEventArgs e )
		{
			Point location = e.Location;
			for ( int i = 0 ; i < 2 ; i++ )
			{
				// Only a click on a box that is not already set does anything: it sets that
				// toggle, moves i to the other one (1 wraps to 0) and clears it. A click on the
				// set box leaves both unchanged.
				if ( toggleBounds[i].Contains( location ) && !toggles[i] )
				{
					toggles[i++] = true;
					if ( i == 2 )
						i = 0;
					toggles[i] = false;
					// The repaint region starts at the first icon position (10, 0) and runs 41 px
					// down, covering both icon positions at y 0 and y 25 instead of the whole
					// panel.
					optionsPanel.Invalidate( new Rectangle( toggleBounds[0].X + 2 , toggleBounds[0].Y - 6 , 16 , toggleBounds[1].Y + 10 ) );
					return;
				}
			}
		}
		
		protected override void OnPaint( PaintEventArgs e )
		{
			Color border = D.ColorPalette.ToColor( ( D.ColorPalette.ColorCode ) 23296 );
			using ( B.GraphicsWrapper wrapper = new B.GraphicsWrapper( e.Graphics ) )
			{
				wrapper.DrawBox( new Rectangle( 0 , 0 , base.Width - 1 , base.Height - 1 ) , border , this.BackColor , true );
			}
			// Frames the options panel with a 1 px border just outside its bounds, drawn on this
			// control because the panel's own area starts inside that border.
			Rectangle frame = new Rectangle( optionsPanel.Left - 1 , optionsPanel.Top - 1 , optionsPanel.Width + 1 , optionsPanel.Height + 1 );
			using ( Pen pen = new Pen( border ) )
				e.Graphics.DrawRectangle( pen , frame );
		}
		
		private void OnPanelPaint( object sender , PaintEventArgs e )
		{
			using ( B.GraphicsWrapper wrapper = new B.GraphicsWrapper( e.Graphics ) )
			{
				for ( int i = 0 ; i < 2 ; i++ )
				{
					wrapper.DrawBox( toggleBounds[i] , D.ColorPalette.ToColor( ( D.ColorPalette.ColorCode ) 23296 ) , D.ColorPalette.ToColor( ( D.ColorPalette.ColorCode ) 657931 ) , false );
					if ( toggles[i] )
						e.Graphics.DrawIcon( D.GameState.Mark , toggleBounds[i].X + 2 , toggleBounds[i].Y - 6 );
				}
			}
		}
		
		private void OnConfirmClick( object sender , EventArgs e )
		{
			// The active button's Index picks the target, so activeButton is read before it is
			// cleared. Clearing it drops the static reference to a button that is disposed with
			// this panel.
			Scoreboard.CurrentTotal = targetValues[ChoicePanel.ChoiceButton.activeButton.Index];
			ChoicePanel.ChoiceButton.activeButton = null;
			FirstToggleOn = toggles[0];
			D.GameState.Apply();
			// Disposing the panel also disposes its child controls and runs the Dispose override
			// above.
			base.Dispose();
		}
	}
}
