/*
 * Base of TileRenderer: the card sheet and the tiles cut from it. Q sets the tile size from the
 * size choice e, U looks for the sheet's image resource and P is the fallback when it is absent.
 * The sheet is a hidden resource the program does not hold and never decodes, so U always throws
 * and P draws a blank sheet: 25 columns by 2 rows of tiles, faces (columns 0 to 19) plain white
 * with a grey border, backs (columns 20 to 24, GetAlternateTile) flat steel blue with a border.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace E
{
	public abstract class ImageSourceBase
	{
		/// <summary>
		/// The size choice; Q makes tiles of 21 * e by 29 * e.
		/// </summary>
		protected int e;
		/// <summary>
		/// Tile width and height.
		/// </summary>
		protected int E;
		protected int F;
		/// <summary>
		/// The sheet, the loaded overlay (U's second bitmap) and the overlay the composites use.
		/// </summary>
		protected Bitmap h;
		protected Bitmap g;
		protected Bitmap l;
		/// <summary>
		/// One tile's destination rectangle, at 0, 0.
		/// </summary>
		protected Rectangle n;
		protected ImageAttributes i = new ImageAttributes();
		/// <summary>
		/// Tiles already cut by R.
		/// </summary>
		protected Hashtable s = new Hashtable();

		protected void Q( int size )
		{
			E = 21 * size;
			F = 29 * size;
			n = new Rectangle( 0 , 0 , E , F );
		}

		/// <summary>
		/// Returns the stream of the assembly's image resource whose name has resource as one of
		/// its dot-separated parts, undecoded. There is none, so it throws.
		/// </summary>
		protected Stream U( int resource , int columns , int rows , ref Bitmap sheet , ref Bitmap overlay )
		{
			string id = resource.ToString();
			foreach ( string name in GetType().Assembly.GetManifestResourceNames() )
			{
				if ( Array.IndexOf( name.Split( '.' ) , id ) >= 0 )
					return GetType().Assembly.GetManifestResourceStream( name );
			}
			throw new FileNotFoundException( "No image resource " + id );
		}

		/// <summary>
		/// The blank sheet and a transparent overlay of one tile.
		/// </summary>
		protected void P()
		{
			h = new Bitmap( E * 25 , F * 2 );
			using ( Graphics graphics = Graphics.FromImage( h ) )
			{
				for ( int column = 0 ; column < 25 ; column++ )
				{
					for ( int row = 0 ; row < 2 ; row++ )
					{
						Rectangle tile = new Rectangle( E * column , F * row , E , F );
						if ( column < 20 )
							ImageLoader.Frame( graphics , tile , Color.White , Color.Gray );
						else
							ImageLoader.Frame( graphics , tile , Color.SteelBlue , Color.AliceBlue );
					}
				}
			}
			l = new Bitmap( E , F );
		}

		/// <summary>
		/// The E by F tile at ( E * column , y ) of the sheet, cut once and then kept in cache.
		/// </summary>
		protected Bitmap R( int column , int y , ref Hashtable cache )
		{
			long key = ( ( long ) y << 32 ) | ( uint ) column;
			Bitmap tile = ( Bitmap ) cache[key];
			if ( tile == null )
			{
				tile = new Bitmap( E , F );
				using ( Graphics graphics = Graphics.FromImage( tile ) )
					graphics.DrawImage( h , n , new Rectangle( E * column , y , E , F ) , GraphicsUnit.Pixel );
				cache[key] = tile;
			}
			return tile;
		}

		public abstract Bitmap ComposeTile( int type , int index );

		protected abstract Bitmap GetAlternateTile( int variant );

		/// <summary>
		/// A card's back, variant 0 being the table's.
		/// </summary>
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
