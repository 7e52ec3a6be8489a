using System.Drawing;
using System.Drawing.Imaging;
using E;

namespace App.Tiling
{
    public class TileRenderer : ImageSourceBase
    {
        public TileRenderer()
        {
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
                e = 2;
                Q(e);
                if (loadSheet)
                {
                    U(18, e, e, ref h, ref g).Close();
                }
            }
            catch
            {
                P();
            }
        }

        public override Bitmap ComposeTile(int type, int index)
        {
            int offsetY = 0;
            int column = index;
            // Type 5 keeps index as the column at offsetY 1; every other type starts at column 5 *
            // (type - 1).
            if (type == 5)
            {
                offsetY = 1;
            }
            else
            {
                column = 5 * (type - 1);
                if (index > 1)
                {
                    // Index 11 and up extends the type's block, so type 3, index 12 gives column
                    // 10 + 2 = 12. Index 0 and 1 both give the block's first column.
                    if (index >= 11)
                    {
                        column += index - 10;
                    }
                    else
                    {
                        // Index 2 to 10 builds a composite. Types above 2 read at offset F, and
                        // even types shift by 9, so type 4, index 5 gives column 12.
                        if (type > 2)
                        {
                            offsetY = F;
                        }
                        column = index - 2;
                        if (type % 2 == 0)
                        {
                            column += 9;
                        }
                        Bitmap tile = new Bitmap(E, F);
                        using (Graphics graphics = Graphics.FromImage(tile))
                        {
                            graphics.DrawImage(h, n, new Rectangle(E * column, offsetY, E, F), GraphicsUnit.Pixel);
                            // The overlay must be drawn second so it lands on top of the base
                            // tile.
                            graphics.DrawImage(l, n, 0, 0, E, F, GraphicsUnit.Pixel, i);
                        }
                        return tile;
                    }
                }
            }
            return R(column, offsetY, ref s);
        }

        protected override Bitmap GetAlternateTile(int variant)
        {
            // Variants start at column 20, offset 0.
            return R(20 + variant, 0, ref s);
        }
    }
}
