/*
 * Base of TileRenderer: the card sheet and the tiles cut from it. SetScale sets the tile size from
 * the size choice scale, OpenSheet looks for the sheet's image resource and DrawBlankSheet is the
 * fallback when it is absent. The sheet is a hidden resource the program does not hold and never
 * decodes, so OpenSheet always throws and DrawBlankSheet draws a blank sheet: 25 columns by 2 rows of tiles, faces (columns 0 to 19) plain white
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
		/// The size choice; SetScale makes tiles of 21 * scale by 29 * scale.
		/// </summary>
		protected int scale;
		/// <summary>
		/// Tile width and height.
		/// </summary>
		protected int tileWidth;
		protected int tileHeight;
		/// <summary>
		/// The sheet, the loaded overlay (OpenSheet's second bitmap) and the overlay the composites use.
		/// </summary>
		protected Bitmap sheet;
		protected Bitmap overlay;
		protected Bitmap tileOverlay;
		/// <summary>
		/// One tile's destination rectangle, at 0, 0.
		/// </summary>
		protected Rectangle tileBounds;
		protected ImageAttributes attributes = new ImageAttributes();
		/// <summary>
		/// Tiles already cut by Tile.
		/// </summary>
		protected Hashtable tiles = new Hashtable();

		protected void SetScale( int size )
		{
			tileWidth = 21 * size;
			tileHeight = 29 * size;
			tileBounds = new Rectangle( 0 , 0 , tileWidth , tileHeight );
		}

		/// <summary>
		/// Returns the stream of the assembly's image resource whose name has resource as one of
		/// its dot-separated parts, undecoded. There is none, so it throws.
		/// </summary>
		protected Stream OpenSheet( int resource , int columns , int rows , ref Bitmap sheet , ref Bitmap overlay )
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
		protected void DrawBlankSheet()
		{
			sheet = new Bitmap( tileWidth * 25 , tileHeight * 2 );
			using ( Graphics graphics = Graphics.FromImage( sheet ) )
			{
				for ( int column = 0 ; column < 25 ; column++ )
				{
					for ( int row = 0 ; row < 2 ; row++ )
					{
						Rectangle tile = new Rectangle( tileWidth * column , tileHeight * row , tileWidth , tileHeight );
						if ( column < 20 )
							ImageLoader.Frame( graphics , tile , Color.White , Color.Gray );
						else
							ImageLoader.Frame( graphics , tile , Color.SteelBlue , Color.AliceBlue );
					}
				}
			}
			tileOverlay = new Bitmap( tileWidth , tileHeight );
		}

		/// <summary>
		/// The tileWidth by tileHeight tile at ( tileWidth * column , y ) of the sheet, cut once and then kept in cache.
		/// </summary>
		protected Bitmap Tile( int column , int y , ref Hashtable cache )
		{
			long key = ( ( long ) y << 32 ) | ( uint ) column;
			Bitmap tile = ( Bitmap ) cache[key];
			if ( tile == null )
			{
				tile = new Bitmap( tileWidth , tileHeight );
				using ( Graphics graphics = Graphics.FromImage( tile ) )
					graphics.DrawImage( sheet , tileBounds , new Rectangle( tileWidth * column , y , tileWidth , tileHeight ) , GraphicsUnit.Pixel );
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
				return tileWidth;
			}
		}

		public int Height
		{
			get
			{
				return tileHeight;
			}
		}
	}
}
