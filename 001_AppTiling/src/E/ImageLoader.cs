using System;
using System.Drawing;

namespace E
{
	public class ImageLoader : IDisposable
	{
		public Bitmap G( int index )
		{
			return new Bitmap( 32 , 32 );
		}

		public void Dispose()
		{
		}
	}
}
