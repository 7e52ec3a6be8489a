/*
 * Click handler of a Line's cards, set through Line.S and called by Line.J.
 */
namespace H
{
	public delegate void R( D.ColorPalette card , D.P position );
}
