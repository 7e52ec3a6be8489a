using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using D;
using Game;
using Xunit;
using static TableDriver;

public class GameTests
{
	static void PlayWholeGame( bool twoSeats , int seed )
	{
		var window = new F( twoSeats );
		I table = window.Table;
		var random = new Random( seed );
		int step = 0;
		for ( ; step < 20000 && State( table ) != F.Q.Closed ; step++ )
		{
			F.Q state = State( table );
			if ( state == F.Q.AwaitingDialog )
			{
				var score = Panel<ScorePanel>( table );
				var choice = Panel<ChoicePanel>( table );
				if ( score != null )
				{
					Click( ( Control ) ( ( Array ) Get( score , "c" ) ).GetValue( 0 ) );
					Click( Button( score , "confirmButton" ) );
				}
				else if ( choice != null )
				{
					var buttons = ( Array ) Get( choice , "buttons" );
					var accept = ( Control ) buttons.GetValue( 5 );
					var decline = ( Control ) buttons.GetValue( 6 );
					int roll = random.Next( 10 );
					if ( roll < 6 && accept.Enabled )
						Click( accept );
					else if ( roll < 7 && decline.Enabled )
						Click( decline );
					else
					{
						for ( int level = 0 ; level < 5 && !choice.IsDisposed ; level++ )
						{
							var button = ( Control ) buttons.GetValue( level );
							if ( button == null || !button.Enabled )
								continue;
							Click( button );
							var c = ( Array ) Get( choice , "c" );
							for ( int suit = 0 ; suit < 5 && !choice.IsDisposed ; suit++ )
								Click( ( Control ) c.GetValue( suit ) );
						}
						if ( !choice.IsDisposed && accept.Enabled )
							Click( accept );
						if ( !choice.IsDisposed && decline.Enabled )
							Click( decline );
					}
				}
				else
					table.Step();
			}
			else if ( state == F.Q.AwaitingPlayer )
			{
				int g = ( int ) Get( table , "g" );
				Line hand = Hands( table )[g];
				if ( hand.Count == 0 )
					ClickAt( table , new Point( 10 , 10 ) );
				else if ( hand.Count == 12 )
				{
					ClickCard( table , hand[random.Next( 6 )] );
					ClickCard( table , hand[6 + random.Next( 6 )] );
					Click( ( Control ) Get( table , "confirm" ) );
				}
				else
				{
					foreach ( ColorPalette card in new ArrayList( hand ) )
					{
						ClickCard( table , card );
						if ( !hand.Contains( card ) )
							break;
					}
				}
			}
			else if ( state == F.Q.Scoring )
				ClickAt( table , new Point( 10 , 10 ) );
			else
				table.Step();
		}
		var form = ( PuzzleForm ) table;
		Assert.True( State( table ) == F.Q.Closed , $"stuck at {State( table )} step {step} g {Get( table , "g" )} phase {form.State.Phase} hands {string.Join( "," , Array.ConvertAll( Hands( table ) , h => h.Count ) )} rounds {form.State.Rounds} seq {( form.State.Sequence == null ? "-" : form.State.Sequence.GetSlot( 0 ).ToString() )}" );
		window.Dispose();
	}

	[Fact]
	public void WholeGameThreeSeats() => PlayWholeGame( false , 1 );

	[Fact]
	public void WholeGameTwoSeats() => PlayWholeGame( true , 2 );
}
