using System.Drawing;
using System.Windows.Forms;

namespace B
{
	public class ButtonBase : Control
	{
		public Image A;
		public bool E;
	}
}
