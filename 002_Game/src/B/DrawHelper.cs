using System;
using System.Drawing;

namespace B
{
	public class DrawHelper : IDisposable
	{
		public void F( Rectangle bounds , IntPtr handle )
		{
		}

		public static void X( Rectangle box , Point to , Graphics graphics , Brush brush )
		{
		}

		public static void Y( Rectangle box , Point to , Graphics graphics , Brush brush )
		{
		}

		public void Dispose()
		{
		}
	}
}
