/*
 * Where a click fell on a Line, handed to the Line's H.R handler with the card it hit.
 */
namespace D
{
	public struct P
	{
		public int X;
		public int Y;

		public P( int x , int y )
		{
			X = x;
			Y = y;
		}
	}
}
