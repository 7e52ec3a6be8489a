/*
 * The card table, base of PuzzleForm. It holds the deck m, the talon f, the trick d, the pile e of
 * taken and discarded cards and one hand per seat in i, and it runs a game one step at a time:
 * MainForm's timer calls Step, and Step does what the flow state t asks. Started deals one card
 * per step through UndoOrRemove, Playing hands the step to UpdateFrame, Declaring shows the talon
 * and gives it away through ProcessTurnEnd, Exchanging waits for the person's two discards or lets
 * a computer declarer discard through OnConfirm, and RoundEnded hands over to StartRound. A trick
 * that is complete goes to its winner in CloseTrick; an empty hand ends the round through
 * CanFinish, which shows the score sheet and either waits for a click to deal again or closes the
 * game. Every card is drawn through App.Tiling's TileRenderer.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using App.Tiling;

namespace D
{
	public abstract class CardTable : UserControl
	{
		/// <summary>
		/// The state of one round. A is the contract's trump (0 for none), b marks the exchange,
		/// SuitPlace is where the contract's suit is shown and MarkerPlace where the turn marker
		/// stands.
		/// </summary>
		public class RoundState
		{
			public int A;
			public bool b;
			public Point SuitPlace;
			public Point MarkerPlace;
			public Point a;

			/// <summary>
			/// The trump as the trick winner reads it.
			/// </summary>
			public int TrickTrump
			{
				get
				{
					return A;
				}
			}
		}

		/// <summary>
		/// The deck's figures: Cards in all, Ace ranks a suit (the ace), King, Queen.
		/// </summary>
		public class Figures
		{
			public int Cards;
			public int Ace;
			public int King;
			public int Queen;
		}

		/// <summary>
		/// The trump the trick winner uses; SetCurrentStep sets it.
		/// </summary>
		public static int trump;

		private static Random random = new Random();
		protected Line d = new Line();
		protected Line e = new Line();
		protected Line f = new Line();
		protected Line m = new Line();
		protected Line[] i;
		protected int g;
		protected int h;
		protected int q;
		protected ArrayList j;
		protected Control k = new Control();
		protected PlayerView[] n;
		protected Figures o = new Figures();
		protected int[] p;
		protected MainForm.FlowState t;
		protected RoundState v;
		protected string w = "";
		protected Point markerPlace;
		private System.Reflection.Module module;
		private TileRenderer renderer = new TileRenderer();
		private Hashtable faces = new Hashtable();
		/// <summary>
		/// The person's discards while it exchanges, and the button that confirms them.
		/// </summary>
		private ArrayList picked = new ArrayList();
		private B.ButtonBase confirm = new B.ButtonBase();
		/// <summary>
		/// Set while the score sheet covers the table.
		/// </summary>
		private bool sheetShown;

		protected CardTable( PlayerView[] views , int firstHand , System.Reflection.Module module )
		{
			this.module = module;
			n = views;
			g = h = firstHand;
			GameState.CardWidth = renderer.Width;
			GameState.CardHeight = renderer.Height;
			Size = new Size( 496 , 480 );
			BackColor = Color.DarkGreen;
			DoubleBuffered = true;
			i = CreateSlots();
			k.Size = new Size( Width , Fonts.Label.Height + 4 );
			k.BackColor = ColorPalette.ToColor( ColorPalette.ColorCode.B );
			k.Paint += new PaintEventHandler( OnBarPaint );
			Controls.Add( k );
			using ( E.ImageLoader loader = new E.ImageLoader() )
				confirm.Image = loader.ButtonImage( 0 );
			confirm.Size = confirm.Image.Size;
			confirm.Visible = false;
			confirm.Click += new EventHandler( OnConfirmClick );
			Controls.Add( confirm );
			InitializeState();
			t = MainForm.FlowState.Started;
		}

		#region steps
		/// <summary>
		/// One step of the game; the next is scheduled through MainForm.Current unless the table waits for the
		/// person, a panel or a click on the score sheet.
		/// </summary>
		public void Step()
		{
			MainForm.FlowState state = t;
			switch ( t )
			{
				case MainForm.FlowState.Started:
					if ( m.Count == o.Cards )
						LayoutInitial();
					UndoOrRemove();
					break;
				case MainForm.FlowState.Playing:
					if ( !IsPlayedOut )
						UpdateFrame();
					break;
				case MainForm.FlowState.Declaring:
					if ( f.Count != 0 && !f[0].FaceUp )
					{
						foreach ( ColorPalette card in f )
							card.FaceUp = true;
						Pause( 800 );
					}
					else
						ProcessTurnEnd();
					break;
				case MainForm.FlowState.Exchanging:
					if ( v.b )
						ProcessTurnEnd();
					else if ( PersonDeclares )
					{
						picked.Clear();
						i[q].SetHandler( new H.CardClick( Pick ) );
						t = MainForm.FlowState.AwaitingPlayer;
						ShowMarker( markerPlace );
					}
					else
						OnConfirm();
					break;
				case MainForm.FlowState.RoundEnded:
					StartRound();
					break;
			}
			Invalidate( true );
			// StartRound schedules the next step itself, or leaves it to the panel it opened.
			if ( state != MainForm.FlowState.RoundEnded && !IsIdle )
				MainForm.Current.ScheduleStep();
		}

		private bool IsIdle
		{
			get
			{
				return t == MainForm.FlowState.AwaitingPlayer || t == MainForm.FlowState.AwaitingDialog || t == MainForm.FlowState.Scoring || t == MainForm.FlowState.Closed;
			}
		}

		/// <summary>
		/// Lets the person see the table for a moment; nothing waits when the table is not shown.
		/// </summary>
		private void Pause( int milliseconds )
		{
			if ( Parent != null && Parent.Visible )
			{
				Refresh();
				System.Threading.Thread.Sleep( milliseconds );
			}
		}

		/// <summary>
		/// Between two tricks, CanFinish scores the round once it is played out.
		/// </summary>
		private bool IsPlayedOut
		{
			get
			{
				return d.Count == 0 && CanFinish();
			}
		}

		/// <summary>
		/// A new deal: the next seat leads the bidding and every count starts again.
		/// </summary>
		private void Deal()
		{
			sheetShown = false;
			h = ( h + 1 ) % n.Length;
			g = h;
			p = new int[SlotCount];
			trump = v.TrickTrump;
			v.SuitPlace = Point.Empty;
			foreach ( Line hand in i )
				hand.SetHandler( null );
			t = MainForm.FlowState.Started;
			MainForm.Current.ScheduleStep();
		}
		#endregion

		#region overridable steps
		protected virtual void InitializeState()
		{
			if ( v == null )
				v = new RoundState();
			o.Cards = ( int ) ( ( ArrayList ) InitialSlots[0] )[0];
			o.Ace = o.Cards >> 2;
			o.King = o.Ace - 1;
			o.Queen = o.Ace - 2;
			for ( int suit = 1 ; suit <= 4 ; suit++ )
			{
				for ( int rank = 1 ; rank <= o.Ace ; rank++ )
					m.Add( new ColorPalette( suit , rank ) );
			}
			p = new int[SlotCount];
			j = new ArrayList( PlayerCount );
		}

		protected abstract Line[] CreateSlots();

		protected abstract ArrayList InitialSlots { get; }

		protected abstract int SlotCount { get; }

		protected abstract int PlayerCount { get; }

		/// <summary>
		/// The deal starts: the talon's place, and the turn marker's above seat 0's bar.
		/// </summary>
		protected virtual void LayoutInitial()
		{
			f.Arrange( new Point( Width - ( 2 + GameState.CardWidth << 1 ) , 2 ) , 1 , 0 , 0 );
			markerPlace = new Point( ( Width >> 1 ) - 6 , k.Top - 14 );
		}

		protected virtual void LayoutControls()
		{
			confirm.Location = new Point( Width - confirm.Width - 8 , k.Top - confirm.Height - 4 );
		}

		/// <summary>
		/// Called once the deck is empty: the hands take their places and the round starts.
		/// </summary>
		protected virtual void UndoOrRemove()
		{
			LayoutControls();
			StartRound();
		}

		protected abstract void StartRound();

		/// <summary>
		/// Trick play: a computer seat leads or follows, then the turn passes. True while the
		/// table waits for the person.
		/// </summary>
		protected virtual bool UpdateFrame()
		{
			if ( d.Count == 0 )
			{
				ApplyHint();
				if ( d.Count == 0 )
					ChooseGuess( false );
			}
			else
				ComputeSelection();
			AdvanceTurn();
			return t == MainForm.FlowState.AwaitingPlayer;
		}

		protected abstract void ApplyHint();

		protected abstract void ChooseGuess( bool forced );

		protected abstract void ComputeSelection();

		/// <summary>
		/// The led suit must be followed; a seat without it must play a trump when it holds one.
		/// </summary>
		protected virtual bool IsValidChoice( ColorPalette card )
		{
			if ( d.Count == 0 || card.Suit == d[0].Suit )
				return true;
			Line hand = card.Line;
			if ( hand.CountOf( d[0].Suit ) != 0 )
				return false;
			return card.Suit == trump || hand.CountOf( trump ) == 0;
		}

		protected virtual void AdvanceTurn()
		{
			if ( ++g == SlotCount )
				g = 0;
			if ( IsComplete )
				CloseTrick();
		}

		protected virtual bool IsComplete
		{
			get
			{
				return d.Count == SlotCount;
			}
		}

		/// <summary>
		/// g led the trick; the highest trump, else the highest card of the led suit, takes it.
		/// </summary>
		protected virtual void AdvanceRound()
		{
			int best = 0;
			for ( int index = 1 ; index < d.Count ; index++ )
			{
				ColorPalette card = d[index];
				ColorPalette top = d[best];
				if ( card.Suit == top.Suit && card.Rank > top.Rank || card.Suit == trump && top.Suit != trump )
					best = index;
			}
			g = ( g + best ) % SlotCount;
			CountGuess();
		}

		/// <summary>
		/// The trick's cards go face down onto the pile of taken cards.
		/// </summary>
		protected virtual void CountGuess()
		{
			while ( d.Count != 0 )
			{
				ColorPalette card = d[0];
				d.RemoveAt( 0 );
				card.FaceUp = false;
				e.Add( card );
			}
			Invalidate();
		}

		/// <summary>
		/// True once the seat to act has no cards left.
		/// </summary>
		protected virtual bool TryFinishRound()
		{
			return i[g].Count == 0;
		}

		/// <summary>
		/// Asked between tricks; PuzzleForm scores the round once it is played out and calls
		/// this. The round is over and scored: the sheet is shown, and a click deals again while
		/// IsWaiting; otherwise the game is closed.
		/// </summary>
		protected virtual bool CanFinish()
		{
			sheetShown = true;
			ShowMarker( Point.Empty );
			t = IsWaiting ? MainForm.FlowState.Scoring : MainForm.FlowState.Closed;
			Invalidate();
			return true;
		}

		protected abstract bool IsWaiting { get; }

		/// <summary>
		/// The shown talon joins the declarer's hand, and the exchange begins.
		/// </summary>
		protected virtual void ProcessTurnEnd()
		{
			while ( f.Count != 0 )
				i[q].Take( ref f , f.Count - 1 , q == 0 );
			t = MainForm.FlowState.Exchanging;
		}

		/// <summary>
		/// The person confirmed its two discards: they go face down onto e.
		/// </summary>
		protected virtual void OnConfirm()
		{
			foreach ( ColorPalette card in picked )
			{
				i[q].Remove( card );
				card.FaceUp = false;
				card.Raised = 0;
				e.Insert( RandomBelow( e.Count ) , card );
			}
			picked.Clear();
			confirm.Visible = false;
			i[q].SetHandler( null );
			ResetPlaces( i[q].Count , ref i[q] );
			FinishGame();
		}

		protected abstract void FinishGame();

		protected virtual bool HandleClick( MouseEventArgs e )
		{
			return i[0].Click( e.X , e.Y ) != 0;
		}

		public abstract void DrawBoard( Graphics graphics );

		/// <summary>
		/// Darkens the sheet's area; a null graphics draws nothing.
		/// </summary>
		public virtual void DrawOverlay( Graphics graphics )
		{
			if ( graphics != null )
				graphics.FillRectangle( Brushes.Black , GameState.SheetBounds );
		}

		protected virtual void ReleaseResources()
		{
			foreach ( Bitmap face in faces.Values )
				face.Dispose();
			faces.Clear();
		}

		/// <summary>
		/// Part of the hidden texts, which this table does not decode.
		/// </summary>
		protected abstract object CombineBytes( object first , object second );
		#endregion

		#region helpers
		/// <summary>
		/// The person acts in this exchange when it is the declarer.
		/// </summary>
		protected bool PersonDeclares
		{
			get
			{
				return q == 0;
			}
		}

		/// <summary>
		/// A random number from 0 to count - 1, and 0 for 0.
		/// </summary>
		protected int RandomBelow( int count )
		{
			return count > 0 ? random.Next( count ) : 0;
		}

		protected bool TurnHolds( int suit )
		{
			return i[g].CountOf( suit ) != 0;
		}

		/// <summary>
		/// Plays card from its line onto the trick, face up.
		/// </summary>
		protected void PlayCard( ColorPalette card , ref Line from )
		{
			from.Remove( card );
			card.FaceUp = true;
			d.Add( card );
			ResetPlaces( d.Count , ref d );
			ResetPlaces( from.Count , ref from );
		}

		/// <summary>
		/// The suit seat discards from: its shortest, a trump only when avoidTrump is off or
		/// nothing else is held.
		/// </summary>
		protected int DiscardSuit( int seat , bool avoidTrump )
		{
			int best = 0;
			for ( int suit = 1 ; suit <= 4 ; suit++ )
			{
				int count = i[seat].CountOf( suit );
				if ( count != 0 && !( avoidTrump && suit == trump ) && ( best == 0 || count < i[seat].CountOf( best ) ) )
					best = suit;
			}
			return best != 0 ? best : i[seat][0].Suit;
		}

		/// <summary>
		/// The table's texts are hidden; each one shows as a stand-in that names its id.
		/// </summary>
		protected string W( short id )
		{
			return "#" + id;
		}

		/// <summary>
		/// Puts the first count cards of hand back in their places, none raised.
		/// </summary>
		protected void ResetPlaces( int count , ref Line hand )
		{
			for ( int index = 0 ; index < count ; index++ )
			{
				hand[index].Place = hand.PlaceOf( index );
				hand[index].Raised = 0;
			}
			Invalidate();
		}

		/// <summary>
		/// Gathers every card back into the deck, face down.
		/// </summary>
		protected void GatherDeck()
		{
			Line[] lines = new Line[i.Length + 3];
			i.CopyTo( lines , 0 );
			lines[i.Length] = d;
			lines[i.Length + 1] = e;
			lines[i.Length + 2] = f;
			foreach ( Line line in lines )
			{
				foreach ( ColorPalette card in line )
				{
					card.FaceUp = false;
					m.Add( card );
				}
				line.Clear();
			}
			ResetPlaces( m.Count , ref m );
		}

		/// <summary>
		/// Shuffles the deck.
		/// </summary>
		protected void Shuffle()
		{
			for ( int index = m.Count - 1 ; index > 0 ; index-- )
			{
				int other = RandomBelow( index + 1 );
				ColorPalette card = m[index];
				m[index] = m[other];
				m[other] = card;
			}
			ResetPlaces( m.Count , ref m );
		}

		/// <summary>
		/// Shows the turn marker at place; Point.Empty hides it.
		/// </summary>
		protected void ShowMarker( Point place )
		{
			Invalidate( MarkerBounds );
			v.MarkerPlace = place;
			Invalidate( MarkerBounds );
		}

		private Rectangle MarkerBounds
		{
			get
			{
				return new Rectangle( v.MarkerPlace , new Size( 12 , 12 ) );
			}
		}

		/// <summary>
		/// The trick is complete: it goes to its winner, who acts next.
		/// </summary>
		protected void CloseTrick()
		{
			Pause( 400 );
			AdvanceRound();
			TryFinishRound();
			Invalidate();
		}

		/// <summary>
		/// Draws the turn marker, the contract's suit, and the score sheet with the taken tricks
		/// while the sheet is shown.
		/// </summary>
		protected void DrawMarks( PaintEventArgs e )
		{
			Graphics graphics = e.Graphics;
			if ( v.MarkerPlace != Point.Empty )
				graphics.FillEllipse( new SolidBrush( ColorPalette.ToColor( ColorPalette.ColorCode.Highlight ) ) , MarkerBounds );
			if ( t > MainForm.FlowState.Started && t < MainForm.FlowState.Scoring && v.SuitPlace != Point.Empty )
				graphics.DrawImage( Face( 5 , v.A ) , new Rectangle( v.SuitPlace , new Size( 14 , 14 ) ) );
			if ( sheetShown )
			{
				DrawOverlay( graphics );
				DrawBoard( graphics );
			}
		}

		/// <summary>
		/// Draws each seat's taken tricks as a stack of backs, one step of offsets a trick.
		/// </summary>
		protected void DrawTakenTricks( int[] counts , Point[] origins , Point[] offsets , Graphics graphics )
		{
			Bitmap back = renderer.AlternateTile( 0 );
			for ( int seat = 0 ; seat < origins.Length ; seat++ )
			{
				Point place = origins[seat];
				for ( int trick = 0 ; trick < counts[seat] ; trick++ )
				{
					graphics.DrawImage( back , new Rectangle( place , new Size( GameState.CardWidth , GameState.CardHeight ) ) );
					place.Offset( offsets[seat] );
				}
			}
		}

		/// <summary>
		/// The width left after a margin on both sides and one card, in y + 1 steps.
		/// </summary>
		public static float StepWidth( int x , int y )
		{
			return ( float ) ( 496 - 2 * x - GameState.CardWidth ) / ( y + 1 );
		}

		/// <summary>
		/// The list 1 to count.
		/// </summary>
		public static ArrayList Numbers( int count )
		{
			ArrayList list = new ArrayList();
			for ( int index = 1 ; index <= count ; index++ )
				list.Add( index );
			return list;
		}
		#endregion

		#region drawing and input
		/// <summary>
		/// A face composed once and kept; ranks 7 to 10 are composed tiles, the jack to the ace
		/// tiles 11 to 14.
		/// </summary>
		private Bitmap Face( int type , int index )
		{
			int key = type * 16 + index;
			if ( !faces.ContainsKey( key ) )
				faces[key] = renderer.ComposeTile( type , index );
			return ( Bitmap ) faces[key];
		}

		protected override void OnPaint( PaintEventArgs e )
		{
			base.OnPaint( e );
			Line[] lines = new Line[i.Length + 3];
			lines[0] = m;
			lines[1] = f;
			i.CopyTo( lines , 2 );
			lines[lines.Length - 1] = d;
			foreach ( Line line in lines )
			{
				foreach ( ColorPalette card in line )
				{
					Bitmap tile = card.FaceUp ? Face( card.Suit , card.Rank + 6 ) : renderer.AlternateTile( 0 );
					e.Graphics.DrawImage( tile , card.Bounds );
				}
			}
		}

		private void OnBarPaint( object sender , PaintEventArgs e )
		{
			using ( B.GraphicsWrapper wrapper = new B.GraphicsWrapper( e.Graphics ) )
				wrapper.DrawText( w , ColorPalette.ToColor( ColorPalette.ColorCode.Highlight ) , Fonts.Label , k.ClientRectangle );
		}

		protected override void OnMouseDown( MouseEventArgs e )
		{
			base.OnMouseDown( e );
			if ( t == MainForm.FlowState.Scoring )
				Deal();
			else if ( t == MainForm.FlowState.AwaitingPlayer && ( IsPlayedOut || HandleClick( e ) ) )
				Invalidate( true );
		}

		/// <summary>
		/// The person's click on a card while it exchanges: up to two cards stay raised, a second
		/// click lowers one again.
		/// </summary>
		private void Pick( ColorPalette card , ClickPoint position )
		{
			if ( picked.Contains( card ) )
			{
				picked.Remove( card );
				card.Raised = 0;
			}
			else if ( picked.Count < 2 )
				picked.Add( card );
			else
				card.Raised = 0;
			confirm.Visible = picked.Count == 2;
			Invalidate();
		}

		private void OnConfirmClick( object sender , EventArgs e )
		{
			if ( picked.Count == 2 )
			{
				ShowMarker( Point.Empty );
				OnConfirm();
				Invalidate( true );
			}
		}

		protected override void Dispose( bool disposing )
		{
			if ( disposing )
				ReleaseResources();
			base.Dispose( disposing );
		}
		#endregion
	}
}
