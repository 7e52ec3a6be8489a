/*
 * One seat at the table: its Name, the ShortName on its badge and, for a computer seat, its
 * temperament in percent: Boldness, how often it trusts its analysis and bids boldly; Whist, how
 * readily it whists; Caution, how readily it passes or leads from a plan.
 */
namespace D
{
	public class PlayerView
	{
		public string Name;
		public string ShortName;
		public int Boldness;
		public int Whist;
		public int Caution;

		public PlayerView( string name , string shortName , int bold , int whist , int cautious )
		{
			Name = name;
			ShortName = shortName;
			Boldness = bold;
			Whist = whist;
			Caution = cautious;
		}
	}
}
