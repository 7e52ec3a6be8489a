/*
 * The font of the table's messages and the seats' labels.
 */
using System.Drawing;

namespace D
{
	public class Fonts
	{
		public static Font Label = new Font( FontFamily.GenericSansSerif , 11f , FontStyle.Bold );
	}
}
