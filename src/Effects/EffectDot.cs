/*
 * Turns a bitmap into a grid of flat-coloured square cells, each with a black square in its
 * top-left corner. The loops visit only the top-left pixel of each cell. GetCellBox aligns that
 * pixel to the grid, ComputeCellColor averages the cell's four corner pixels, and the whole cell
 * is filled before the counters jump to the next cell.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;

namespace FunShot.Effects
{
    public class EffectDot : EffectBase
    {
        public override WriteableBitmap Process(WriteableBitmap wb)
        {
            WriteableBitmap wbTmp = new WriteableBitmap(wb.PixelWidth, wb.PixelHeight);

            int[] p = wb.Pixels;
            int[] mp = wbTmp.Pixels;

            int width = wb.PixelWidth;
            int height = wb.PixelHeight;

            // Width 480 gives cellSize 24 and dotSize 8. Widths below 20 make cellSize 0, and the
            // modulo in GetCellBox then throws DivideByZeroException.
            int cellSize = width / 20;
            int dotSize = cellSize / 3;

            for (int y = 0; y < height; y++)
            {
                int adj = y + 1;
                for (int x = 0; x < width; x++)
                {
                    // compute cell color
                    Rect box = GetCellBox(x, y, cellSize);
                    int color = ComputeCellColor(x, y, p, width, height, cellSize);

                    // loop over area of the cell and set pixels
                    int xAdj = (int)Math.Min(width, box.Right);
                    // Clamping to the image means the last cells in a row or column are filled
                    // only up to the edge.
                    adj = (int)Math.Min(height, box.Bottom);

                    for (int tmpj = y; tmpj < adj; tmpj++)
                    {
                        for (int tmpi = x; tmpi < xAdj; tmpi++)
                        {
                            // The black square covers the first dotSize columns and rows measured
                            // from the cell's top-left pixel.
                            if (tmpi < x + dotSize && tmpj < y + dotSize)
                            {
                                mp[tmpj * width + tmpi] = -16777216;
                            }
                            else
                            {
                                mp[tmpj * width + tmpi] = color;
                            }
                        }
                    }

                    // After the loop increments x, it lands on the first column of the next cell.
                    // y is advanced the same way below, using the bottom edge of the row's last
                    // cell, which every cell in that row shares.
                    x = xAdj - 1;
                }
                y = adj - 1;
            }

            return wbTmp;
        }


        /// <summary>
        /// Subtracting each coordinate's remainder snaps it to its cell's origin. For example, x =
        /// 50 with cellSize 24 gives a left edge of 48.
        /// </summary>
        private Rect GetCellBox(int x, int y, int cellSize)
        {
            int row = x % cellSize;
            int col = y % cellSize;
            Point point = new Point(x - row, y - col);

            return new Rect(point, new Size(cellSize, cellSize));
        }
        private int ComputeCellColor(int x, int y, int[] src, int width, int height, int cellSize)
        {
            Rect box = GetCellBox(x, y, cellSize);
            int left = (int)box.Left;
            int right = (int)box.Right - 1;
            int bottom = (int)box.Bottom - 1;
            int top = (int)box.Top;

            // Only partial cells at the right or bottom edge are clipped, so their corners stay
            // inside the pixel array.
            if (right >= width)
            {
                right = width - 1;
            }
            if (bottom >= height)
            {
                bottom = height - 1;
            }

            int c1, c2, c3, c4;

            c1 = src[top * width + left];
            c2 = src[top * width + right];
            c3 = src[bottom * width + left];
            c4 = src[bottom * width + right];

            // Each channel is the integer mean of the four corners. The source alpha is dropped,
            // and the result is made opaque.
            var r = (byte)((((c1 & 0x00FF0000) >> 16) + ((c2 & 0x00FF0000) >> 16) + ((c3 & 0x00FF0000) >> 16) + ((c4 & 0x00FF0000) >> 16)) / 4);
            var g = (byte)((((c1 & 0x0000FF00) >> 8) + ((c2 & 0x0000FF00) >> 8) + ((c3 & 0x0000FF00) >> 8) + ((c4 & 0x0000FF00) >> 8)) / 4);
            var b = (byte)((((c1 & 0x000000FF)) + ((c2 & 0x000000FF)) + ((c3 & 0x000000FF)) + ((c4 & 0x000000FF))) / 4);

            return (-16777216 | (r << 16) | (g << 8) | b);
        }
    }
}
