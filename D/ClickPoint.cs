/*
 * Where a click fell on a Line, handed to the Line's H.CardClick handler with the card it hit.
 */
namespace D
{
	public struct ClickPoint
	{
		public int X;
		public int Y;

		public ClickPoint( int x , int y )
		{
			X = x;
			Y = y;
		}
	}
}
