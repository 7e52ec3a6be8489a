using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace E
{
	public abstract class ImageSourceBase
	{
		protected int e;
		protected int E;
		protected int F;
		protected Bitmap h;
		protected Bitmap g;
		protected Bitmap l;
		protected Rectangle n;
		protected ImageAttributes i = new ImageAttributes();
		protected Hashtable s = new Hashtable();

		protected void Q( int size )
		{
			E = 21 * size;
			F = 29 * size;
			n = new Rectangle( 0 , 0 , E , F );
		}

		protected Stream U( int resource , int columns , int rows , ref Bitmap sheet , ref Bitmap overlay )
		{
			throw new FileNotFoundException();
		}

		protected void P()
		{
			h = new Bitmap( E * 25 , F * 2 );
			l = new Bitmap( E , F );
		}

		protected Bitmap R( int column , int y , ref Hashtable cache )
		{
			return new Bitmap( E , F );
		}

		public abstract Bitmap ComposeTile( int type , int index );

		protected abstract Bitmap GetAlternateTile( int variant );

		public Bitmap AlternateTile( int variant )
		{
			return GetAlternateTile( variant );
		}

		public int Width
		{
			get
			{
				return E;
			}
		}

		public int Height
		{
			get
			{
				return F;
			}
		}
	}
}
