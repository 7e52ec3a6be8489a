/*
 * Click handler of a Line's cards, set through Line.SetHandler and called by Line.Click.
 */
namespace H
{
	public delegate void CardClick( D.ColorPalette card , D.ClickPoint position );
}
