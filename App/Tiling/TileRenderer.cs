/*
 * Maps a tile type and index to a cell of a sprite sheet, returning either the inherited Tile
 * result or a new bitmap with the overlay drawn over the cell; the constructors set scale 2 first.
 */
using System.Drawing;
using System.Drawing.Imaging;
using E;

namespace App.Tiling
{
    public class TileRenderer : ImageSourceBase
    {
        public TileRenderer()
        {
            // Only this constructor loads the sheet; passing false skips setup entirely.
            Initialize(true);
        }

        public TileRenderer(bool initialize)
        {
            if (initialize)
            {
                Initialize(false);
            }
        }

        void Initialize(bool loadSheet)
        {
            try
            {
                scale = 2;
                SetScale(scale);
                if (loadSheet)
                {
                    OpenSheet(18, scale, scale, ref sheet, ref overlay).Close();
                }
            }
            catch
            {
                // Any failure in scaling or loading falls back to a blank sheet instead of
                // throwing.
                DrawBlankSheet();
            }
        }

        public override Bitmap ComposeTile(int type, int index)
        {
            int offsetY = 0;
            int column = index;
            // Other types start at column 5*(type-1), so indices 0 and 1 of type 3 use column 10.
            if (type == 5)
            {
                offsetY = 1;
            }
            else
            {
                column = 5 * (type - 1);
                if (index > 1)
                {
                    if (index >= 11)
                    {
                        column += index - 10;
                    }
                    else
                    {
                        // Indices 2 to 10 map to columns 0 to 8, plus 9 for even types, read at y
                        // tileHeight when type exceeds 2: type 4, index 3 gives column 10.
                        if (type > 2)
                        {
                            offsetY = tileHeight;
                        }
                        column = index - 2;
                        if (type % 2 == 0)
                        {
                            column += 9;
                        }
                        Bitmap tile = new Bitmap(tileWidth, tileHeight);
                        using (Graphics graphics = Graphics.FromImage(tile))
                        {
                            graphics.DrawImage(sheet, tileBounds, new Rectangle(tileWidth * column, offsetY, tileWidth, tileHeight), GraphicsUnit.Pixel);
                            // Drawn second so the overlay lands on top of the sheet cell.
                            graphics.DrawImage(tileOverlay, tileBounds, 0, 0, tileWidth, tileHeight, GraphicsUnit.Pixel, attributes);
                        }
                        return tile;
                    }
                }
            }
            return Tile(column, offsetY, ref tiles);
        }

        protected override Bitmap GetAlternateTile(int variant)
        {
            // Variants start at column 20.
            return Tile(20 + variant, 0, ref tiles);
        }
    }
}
