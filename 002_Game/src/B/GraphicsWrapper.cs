using System;
using System.Drawing;

namespace B
{
	public class GraphicsWrapper : IDisposable
	{
		private Graphics graphics;

		public GraphicsWrapper( Graphics graphics )
		{
			this.graphics = graphics;
		}

		public void A( string text , Color color , Font font , Rectangle bounds )
		{
		}

		public void B( Rectangle bounds , Color border , Color fill , bool thick )
		{
		}

		public void Dispose()
		{
		}
	}
}
