/*
 * Drives the program's own table as a person would: steps the flow the window's timer would step,
 * clicks cards, panel buttons and the score sheet. Used by the game tests.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using D;
using Game;

static class TableDriver
{
	const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.FlattenHierarchy;

	public static object Get( object target , string name )
	{
		for ( Type type = target.GetType() ; type != null ; type = type.BaseType )
		{
			FieldInfo field = type.GetField( name , Any | BindingFlags.DeclaredOnly );
			if ( field != null )
				return field.GetValue( target );
			PropertyInfo property = type.GetProperty( name , Any | BindingFlags.DeclaredOnly );
			if ( property != null )
				return property.GetValue( target );
		}
		throw new MissingMemberException( name );
	}

	public static void Set( object target , string name , object value )
	{
		for ( Type type = target.GetType() ; type != null ; type = type.BaseType )
		{
			FieldInfo field = type.GetField( name , Any | BindingFlags.DeclaredOnly );
			if ( field != null )
			{
				field.SetValue( target , value );
				return;
			}
		}
		throw new MissingMemberException( name );
	}

	public static MainForm.FlowState State( CardTable table ) => ( MainForm.FlowState ) Get( table , "t" );

	public static Line[] Hands( CardTable table ) => ( Line[] ) Get( table , "i" );

	/// <summary>
	/// Raises Click on a control the way a mouse click would.
	/// </summary>
	public static void Click( Control control )
	{
		typeof( Control ).GetMethod( "OnClick" , Any ).Invoke( control , new object[] { EventArgs.Empty } );
	}

	public static void ClickAt( CardTable table , Point point )
	{
		typeof( Control ).GetMethod( "OnMouseDown" , Any ).Invoke( table , new object[] { new MouseEventArgs( MouseButtons.Left , 1 , point.X , point.Y , 0 ) } );
	}

	public static void ClickCard( CardTable table , ColorPalette card )
	{
		Rectangle area = card.Bounds;
		ClickAt( table , new Point( area.Right - 3 , area.Top + 3 ) );
	}

	public static T Panel<T>( CardTable table ) where T : Control => table.Controls.OfType<T>().FirstOrDefault( c => !c.IsDisposed );

	public static Control Button( Control panel , string name ) => ( Control ) Get( panel , name );

	public static object Invoke( object target , string name , params object[] arguments )
	{
		for ( Type type = target.GetType() ; type != null ; type = type.BaseType )
		{
			foreach ( MethodInfo method in type.GetMethods( Any | BindingFlags.DeclaredOnly ) )
			{
				if ( method.Name == name && method.GetParameters().Length == arguments.Length )
					return method.Invoke( target , arguments );
			}
		}
		throw new MissingMethodException( name );
	}

	/// <summary>
	/// Opens the program's window and steps its table through a deal from seed, seat 0 first,
	/// up to the setup panel. The window's timer is set never to elapse, so that no event pumped
	/// by a click (ChoiceButton runs DoEvents) steps the table behind the driver.
	/// </summary>
	public static PuzzleForm Dealt( bool twoSeats = false , int seed = 1 )
	{
		var window = new MainForm( twoSeats );
		( ( Timer ) Get( window , "timer" ) ).Interval = int.MaxValue;
		CardTable table = window.Table;
		typeof( CardTable ).GetField( "random" , BindingFlags.NonPublic | BindingFlags.Static ).SetValue( null , new Random( seed ) );
		typeof( Line ).GetField( "random" , BindingFlags.NonPublic | BindingFlags.Static ).SetValue( null , new Random( seed ) );
		Set( table , "g" , 0 );
		Set( table , "h" , 0 );
		while ( State( table ) == MainForm.FlowState.Started )
			table.Step();
		return ( PuzzleForm ) table;
	}

	/// <summary>
	/// Plays as the person until done: the setup panel takes target 10, answer handles the
	/// choice panels, the person discards its first two cards and plays its first card that the
	/// table takes, and a click goes on after each score sheet.
	/// </summary>
	public static void Run( CardTable table , Func<bool> done , Action<ChoicePanel> answer , int steps = 20000 )
	{
		while ( !done() && State( table ) != MainForm.FlowState.Closed && steps-- > 0 )
		{
			switch ( Panel<ChoicePanel>( table ) != null || Panel<ScorePanel>( table ) != null ? MainForm.FlowState.AwaitingDialog : State( table ) )
			{
				case MainForm.FlowState.AwaitingDialog:
					var score = Panel<ScorePanel>( table );
					var choice = Panel<ChoicePanel>( table );
					if ( score != null )
					{
						Click( ( Control ) ( ( Array ) Get( score , "suitButtons" ) ).GetValue( 0 ) );
						Click( Button( score , "confirmButton" ) );
					}
					else if ( choice != null )
						answer( choice );
					else
						table.Step();
					break;
				case MainForm.FlowState.AwaitingPlayer:
					Line hand = Hands( table )[( int ) Get( table , "g" )];
					if ( hand.Count == 0 )
						ClickAt( table , new Point( 10 , 10 ) );
					else if ( hand.Count == 12 )
					{
						ClickCard( table , hand[0] );
						ClickCard( table , hand[1] );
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
					break;
				case MainForm.FlowState.Scoring:
					ClickAt( table , new Point( 10 , 10 ) );
					break;
				default:
					table.Step();
					break;
			}
		}
	}

	/// <summary>
	/// Button index of a choice panel: 0 to 4 the levels 6 to 10, 5 accept, 6 decline.
	/// </summary>
	public static Control Choice( ChoicePanel panel , int index ) => ( Control ) ( ( Array ) Get( panel , "buttons" ) ).GetValue( index );

	public static void Pass( ChoicePanel panel ) => Click( Choice( panel , 5 ) );

	/// <summary>
	/// Passes where the panel lets it, else names the lowest contract it offers.
	/// </summary>
	public static void Answer( ChoicePanel panel )
	{
		if ( Choice( panel , 5 ).Enabled )
		{
			Pass( panel );
			return;
		}
		for ( int level = 0 ; level < 5 && !panel.IsDisposed ; level++ )
		{
			if ( Choice( panel , level ) == null || !Choice( panel , level ).Enabled )
				continue;
			Click( Choice( panel , level ) );
			var denominations = ( Array ) Get( panel , "suitButtons" );
			for ( int suit = 0 ; suit < 5 && !panel.IsDisposed ; suit++ )
				Click( ( Control ) denominations.GetValue( suit ) );
		}
		if ( !panel.IsDisposed )
			Click( Choice( panel , 6 ) );
	}
}
