/*
 * The font of the seats' badges.
 */
using System.Drawing;

namespace H
{
	public class P
	{
		public static Font g = new Font( FontFamily.GenericSansSerif , 9f , FontStyle.Bold );
	}
}
