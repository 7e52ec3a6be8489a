/*
 * The font of the seats' badges.
 */
using System.Drawing;

namespace H
{
	public class Fonts
	{
		public static Font Badge = new Font( FontFamily.GenericSansSerif , 9f , FontStyle.Bold );
	}
}
