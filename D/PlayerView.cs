/*
 * One seat at the table: its name (E), the short name on its badge (D) and, for a computer seat,
 * its temperament in percent: A how often it trusts its analysis and bids boldly, B how readily it
 * whists, C how readily it passes or leads from a plan.
 */
namespace D
{
	public class PlayerView
	{
		public string E;
		public string D;
		public int A;
		public int B;
		public int C;

		public PlayerView( string name , string shortName , int bold , int whist , int cautious )
		{
			E = name;
			D = shortName;
			A = bold;
			B = whist;
			C = cautious;
		}
	}
}
