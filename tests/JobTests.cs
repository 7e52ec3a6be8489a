/*
 * One test a job of the program, each through the window and table as the program joins them.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using D;
using Game;
using Xunit;
using static TableDriver;

public class JobTests
{
	/// <summary>
	/// The bool passed to MainForm sets the seat count: false gives a PlayerView array of three
	/// read from n, and true gives two.
	/// </summary>
	[Fact]
	public void StartOpensTheTableForThreeOrTwoSeats()
	{
		// Closed at the end, so that their running timers step no table in a later test.
		using ( var window = new MainForm( false ) )
		using ( var twoSeats = new MainForm( true ) )
		{
			Assert.IsType<PuzzleForm>( window.Table );
			Assert.Equal( 3 , ( ( PlayerView[] ) Get( window.Table , "n" ) ).Length );
			Assert.Equal( 2 , ( ( PlayerView[] ) Get( twoSeats.Table , "n" ) ).Length );
			Assert.Equal( "#2" , twoSeats.Text );
		}
	}

	/// <summary>
	/// Dealt stops with the setup ScorePanel open. Index 3 of its suitButtons plus confirm is
	/// expected to make the target 30, where Run's index 0 gives 10. Confirming also closes the
	/// panel and moves the flow to Playing.
	/// </summary>
	[Fact]
	public void SetupTakesTheTargetAndToggleThenPlayGoesOn()
	{
		PuzzleForm table = Dealt();
		var panel = Panel<ScorePanel>( table );
		Assert.NotNull( panel );
		Click( ( Control ) ( ( Array ) Get( panel , "suitButtons" ) ).GetValue( 3 ) );
		// The left press at (10,33) is sent straight to the panel's handler. FirstToggleOn is
		// checked false after the panel is confirmed.
		Invoke( panel , "OnPanelMouseDown" , null , new MouseEventArgs( MouseButtons.Left , 1 , 10 , 33 , 0 ) );
		Click( Button( panel , "confirmButton" ) );
		Assert.Equal( 30 , Scoreboard.CurrentTotal );
		Assert.False( ScorePanel.FirstToggleOn );
		Assert.True( panel.IsDisposed );
		Assert.Equal( MainForm.FlowState.Playing , State( table ) );
	}

	[Fact]
	public void DealGivesTenCardsEachAndTwoToTheTalon()
	{
		PuzzleForm table = Dealt();
		Line[] hands = Hands( table );
		Assert.All( hands , hand => Assert.Equal( 10 , hand.Count ) );
		Assert.Equal( 2 , ( ( Line ) Get( table , "f" ) ).Count );
		Assert.Empty( ( Line ) Get( table , "m" ) );
		Assert.All( hands[0].Cast<ColorPalette>() , card => Assert.True( card.FaceUp ) );
		Assert.All( hands[1].Cast<ColorPalette>() , card => Assert.False( card.FaceUp ) );
		// Three hands of ten plus the two cards in f make 32. Each rank stays below 10, so suit *
		// 10 + rank is unique per card, and 32 distinct keys show that no card was dealt twice.
		Assert.Equal( 32 , hands.SelectMany( hand => hand.Cast<ColorPalette>() ).Concat( ( ( Line ) Get( table , "f" ) ).Cast<ColorPalette>() ).Select( card => card.Suit * 10 + card.Rank ).Distinct().Count() );
	}

	[Fact]
	public void PersonPlaysOnlyWhatTheRulesAllow()
	{
		PuzzleForm table = Dealt();
		// Answer handles every panel on the way. The run stops once the local trick has a card,
		// the table awaits a click and g is 0.
		Run( table , () => State( table ) == MainForm.FlowState.AwaitingPlayer && ( ( Line ) Get( table , "d" ) ).Count != 0 && ( int ) Get( table , "g" ) == 0 , Answer );
		Line hand = Hands( table )[0];
		Line trick = ( Line ) Get( table , "d" );
		int led = trick[0].Suit;
		// The CountOf test does not depend on the card. So wrong is null whenever the hand holds
		// nothing of the led suit, the refusal check is skipped, and any card then counts as
		// right.
		ColorPalette wrong = hand.Cast<ColorPalette>().FirstOrDefault( card => card.Suit != led && hand.CountOf( led ) != 0 );
		if ( wrong != null )
		{
			// Clicking a card off the led suit while still holding that suit must leave both the
			// hand and the flow state unchanged.
			ClickCard( table , wrong );
			Assert.True( hand.Contains( wrong ) );
			Assert.Equal( MainForm.FlowState.AwaitingPlayer , State( table ) );
		}
		ColorPalette right = hand.Cast<ColorPalette>().First( card => card.Suit == led || hand.CountOf( led ) == 0 );
		int before = hand.Count;
		ClickCard( table , right );
		Assert.False( hand.Contains( right ) );
		Assert.Equal( before - 1 , hand.Count );
	}

	[Fact]
	public void AllPassRoundLetsTheTalonLeadAndRaisesTheStage()
	{
		PuzzleForm table = Dealt();
		// Each seat's slot is then set to TileMask.None before Step. The assertions below expect
		// that Step to switch Phase to TileMask.All and raise Stage to 1.
		Run( table , () => State( table ) == MainForm.FlowState.RoundEnded && table.State.Focus == -1 , Pass );
		for ( int seat = 0 ; seat < 3 ; seat++ )
			table.State.Sequence.SetSlot( seat , TileMask.None );
		Line talon = ( Line ) Get( table , "f" );
		// The first talon card is captured before Step, so it can be checked by reference as the
		// first card placed in d.
		ColorPalette first = talon[0];
		table.Step();
		Assert.Equal( TileMask.All , ( TileMask ) Get( table.State , "Phase" ) );
		Assert.Equal( 1 , PuzzleForm.SessionState.Stage );
		Run( table , () => ( ( Line ) Get( table , "d" ) ).Contains( first ) , Pass );
		Assert.Same( first , ( ( Line ) Get( table , "d" ) )[0] );
		Run( table , () => State( table ) == MainForm.FlowState.Scoring , Pass );
		int[] tricks = ( int[] ) Get( table , "p" );
		// Ten cards per hand make ten tricks, so the counts in p must sum to 10 by the time
		// Scoring is reached.
		Assert.Equal( 10 , tricks.Sum() );
	}

	[Fact]
	public void RoundEndShowsTheScoreSheetOverTheTable()
	{
		PuzzleForm table = Dealt();
		// The colour at (20,20) comes from a full render taken during Scoring. A left press at
		// (10,10) then sends the flow back to Started.
		Run( table , () => State( table ) == MainForm.FlowState.Scoring , Answer );
		using ( var bitmap = new Bitmap( table.Width , table.Height ) )
		{
			table.DrawToBitmap( bitmap , new Rectangle( Point.Empty , table.Size ) );
			Assert.Equal( Color.FromArgb( 0 , 5 , 51 ).ToArgb() , bitmap.GetPixel( 20 , 20 ).ToArgb() );
		}
		ClickAt( table , new Point( 10 , 10 ) );
		Assert.Equal( MainForm.FlowState.Started , State( table ) );
	}

	[Fact]
	public void GameEndsOnceEverySeatReachesTheTarget()
	{
		PuzzleForm table = Dealt();
		// done never holds, so Run stops only on Closed or when its 20000-step budget runs out. If
		// the budget runs out first, the Closed assertion fails.
		Run( table , () => false , Answer );
		Assert.Equal( MainForm.FlowState.Closed , State( table ) );
		Assert.True( Scoreboard.AreAllFinished() );
	}

	[Fact]
	public void TwoSeatGameRunsToItsEnd()
	{
		// This is the same unbounded run as above, on the two-seat table that Dealt(true) builds.
		PuzzleForm table = Dealt( true );
		Run( table , () => false , Answer );
		Assert.Equal( MainForm.FlowState.Closed , State( table ) );
	}

	[Fact]
	public void CardsAreDrawnThroughTheTileRenderer()
	{
		PuzzleForm table = Dealt();
		var renderer = new App.Tiling.TileRenderer();
		Line[] hands = Hands( table );
		using ( var bitmap = new Bitmap( table.Width , table.Height ) )
		{
			table.DrawToBitmap( bitmap , new Rectangle( Point.Empty , table.Size ) );
			ColorPalette face = hands[0][hands[0].Count - 1];
			ColorPalette back = hands[1][hands[1].Count - 1];
			// Each sample point has the same offset inside the card's Bounds as inside the
			// renderer's bitmap: the face card's centre, and 4 pixels above the back card's bottom
			// edge.
			Point inFace = new Point( face.Bounds.X + face.Bounds.Width / 2 , face.Bounds.Y + face.Bounds.Height / 2 );
			Point inBack = new Point( back.Bounds.X + back.Bounds.Width / 2 , back.Bounds.Bottom - 4 );
			// The face tile is built from the card's Suit and Rank + 6, and the back tile from
			// AlternateTile(0). Matching ARGB values tie the table's drawing to the renderer.
			Assert.Equal( renderer.ComposeTile( face.Suit , face.Rank + 6 ).GetPixel( face.Bounds.Width / 2 , face.Bounds.Height / 2 ).ToArgb() , bitmap.GetPixel( inFace.X , inFace.Y ).ToArgb() );
			Assert.Equal( renderer.AlternateTile( 0 ).GetPixel( back.Bounds.Width / 2 , back.Bounds.Height - 4 ).ToArgb() , bitmap.GetPixel( inBack.X , inBack.Y ).ToArgb() );
		}
	}

	static ChoicePanel BiddingPanel( PuzzleForm table )
	{
		// This passes until a ChoicePanel with compact false is open; Whisting waits for the
		// compact kind instead.
		Run( table , () => Panel<ChoicePanel>( table ) != null && !( bool ) Get( Panel<ChoicePanel>( table ) , "compact" ) , Pass );
		return Panel<ChoicePanel>( table );
	}

	static Control Denomination( ChoicePanel panel , int index ) => ( Control ) ( ( Array ) Get( panel , "suitButtons" ) ).GetValue( index );

	[Fact]
	public void PersonBidsThroughThePanelWhichRefusesAnIncompleteChoice()
	{
		PuzzleForm table = Dealt();
		ChoicePanel panel = BiddingPanel( table );
		// A denomination clicked before any level leaves the panel open and puts "#8" into w.
		Click( Denomination( panel , 0 ) );
		Assert.Equal( "#8" , Get( table , "w" ) );
		Assert.False( panel.IsDisposed );
		// In Choice's numbering, index 4 is level 10. Adding denomination 4 completes the choice,
		// which closes the panel and records TileMask.OneTwentyEight for seat 0 and Message "10".
		Click( Choice( panel , 4 ) );
		Click( Denomination( panel , 4 ) );
		Assert.True( panel.IsDisposed );
		Assert.Equal( TileMask.OneTwentyEight , table.State.Sequence.GetSlot( 0 ) );
		Assert.Equal( "10" , table.State.Message );
		Assert.Equal( 0 , table.State.A );
	}

	[Fact]
	public void DeclarerTakesTheTalonDiscardsTwoAndNamesTheContract()
	{
		PuzzleForm table = Dealt();
		ChoicePanel panel = BiddingPanel( table );
		Click( Choice( panel , 4 ) );
		Click( Denomination( panel , 4 ) );
		Line hand = Hands( table )[0];
		// Twelve cards here and an empty f afterwards show that the two cards from f joined seat
		// 0's hand.
		Run( table , () => State( table ) == MainForm.FlowState.AwaitingPlayer && hand.Count == 12 , Answer );
		Assert.Equal( 0 , Get( table , "q" ) );
		Assert.Empty( ( Line ) Get( table , "f" ) );
		// The two cards are captured as objects before clicking, so the check against e holds
		// whatever order the hand takes after each click.
		ColorPalette first = hand[0] , second = hand[5];
		ClickCard( table , first );
		ClickCard( table , second );
		Click( ( Control ) Get( table , "confirm" ) );
		Assert.Equal( 10 , hand.Count );
		Assert.True( ( ( Line ) Get( table , "e" ) ).Contains( first ) && ( ( Line ) Get( table , "e" ) ).Contains( second ) );
		Run( table , () => Panel<ChoicePanel>( table ) != null , Answer );
		panel = Panel<ChoicePanel>( table );
		// On the next panel the accept button, index 5, is disabled, so a level must be named
		// again. Doing that closes the panel and leaves the state waiting.
		Assert.False( Choice( panel , 5 ).Enabled );
		Click( Choice( panel , 4 ) );
		Click( Denomination( panel , 4 ) );
		Assert.True( panel.IsDisposed );
		Assert.True( table.State.IsWaiting );
	}

	/// <summary>
	/// Passes in the bidding until a computer seat declares, then whists.
	/// </summary>
	static PuzzleForm Whisting()
	{
		PuzzleForm table = Dealt();
		// Unlike BiddingPanel, this waits for a compact panel. Button 6 on it leaves seat 0's slot
		// at TileMask.One, as the next test checks.
		Run( table , () => Panel<ChoicePanel>( table ) != null && ( bool ) Get( Panel<ChoicePanel>( table ) , "compact" ) , Pass );
		Click( Choice( Panel<ChoicePanel>( table ) , 6 ) );
		return table;
	}

	[Fact]
	public void PersonAnswersTheDeclarerWithAWhist()
	{
		PuzzleForm table = Whisting();
		Assert.Equal( TileMask.One , table.State.Sequence.GetSlot( 0 ) );
		Run( table , () => ( ( Line ) Get( table , "d" ) ).Count != 0 , Pass );
		// Once a card is in d, q is non-zero, whereas it was 0 when seat 0 named the contract
		// itself.
		Assert.NotEqual( 0 , Get( table , "q" ) );
	}

	[Fact]
	public void WhistOpensThePassersHandForThePerson()
	{
		PuzzleForm table = Whisting();
		// The run is capped at 3000 steps. It waits until redraws are done and the awaited g
		// equals Rounds, and that hand must then be all face up and lose exactly one card on its
		// next play.
		Run( table , () => table.State.Rounds > 0 && !table.State.NeedsRedraw && State( table ) == MainForm.FlowState.AwaitingPlayer && ( int ) Get( table , "g" ) == table.State.Rounds , Pass , 3000 );
		Assert.True( table.State.Rounds > 0 );
		Line passer = Hands( table )[table.State.Rounds];
		Assert.All( passer.Cast<ColorPalette>() , card => Assert.True( card.FaceUp ) );
		int before = passer.Count;
		Run( table , () => passer.Count < before , Pass );
		Assert.Equal( before - 1 , passer.Count );
	}

	[Fact]
	public void PersonsMisereIsPlayedThroughAndScored()
	{
		PuzzleForm table = Dealt();
		ChoicePanel panel = BiddingPanel( table );
		// On the full bidding panel, button 6 records TileMask.Sixteen for seat 0. Phase keeps
		// that value once play starts, and by Scoring all three hands are empty.
		Click( Choice( panel , 6 ) );
		Assert.Equal( TileMask.Sixteen , table.State.Sequence.GetSlot( 0 ) );
		Run( table , () => ( ( Line ) Get( table , "d" ) ).Count != 0 , Answer );
		Assert.Equal( TileMask.Sixteen , ( TileMask ) Get( table.State , "Phase" ) );
		Run( table , () => State( table ) == MainForm.FlowState.Scoring , Answer );
		Assert.Equal( 0 , Hands( table )[0].Count + Hands( table )[1].Count + Hands( table )[2].Count );
	}
}
