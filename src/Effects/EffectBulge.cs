/*
 * Produces a bulged copy of a bitmap. For each output pixel it takes the offset from the image
 * centre and scales it by a factor that depends on distance. It then samples the source at the
 * scaled point, blending four neighbours bilinearly. The distance comes from the base class sqrt
 * table indexed by the squared offset, and the result is written as an opaque pixel into a new
 * bitmap of the same size.
 */
using System.Windows.Media.Imaging;

namespace FunShot.Effects
{
    public class EffectBulge : EffectBase
    {
        public override WriteableBitmap Process(WriteableBitmap wb)
        {
            WriteableBitmap wbTmp = new WriteableBitmap(wb.PixelWidth, wb.PixelHeight);

            int[] p = wb.Pixels;
            int[] mp = wbTmp.Pixels;


            int w = wb.PixelWidth;
            int h = wb.PixelHeight;



            int AA = 2;

            int xMid = wb.PixelWidth / 2;
            int yMid = wb.PixelHeight / 2;

            // Twice the width; width 480 gives 960.
            int radius = wb.PixelWidth * AA;



            int yy = 0;
            int y=0;
            int xx = 0;
            int x=0;
            int xIndex=0;
            int xSource;
            float distance, factor;
            float x0, y0;
            int A, B, C, D;

            // factor range == 0 - 1
            // 1 is strongest point of the bulge
            // 0 is the least strong point of the bulge
            const int bulgefactor = 1; // 0 - 1

            for (y = 0; y < h; ++y)
            {
                yy = y - yMid;

                for (x = 0; x < w; ++x)
                {
                    xx = x - xMid;

                    distance = sqrt[xx * xx + yy * yy];
                    // Example for width 480, so radius 960: at distance 0, factor becomes 1 and
                    // then 1 - 1 = 0, so the centre samples itself. At distance 480, factor is 0.5
                    // and then 0.75, so the sample lies three quarters of the way out. Reading
                    // from nearer the centre enlarges the middle.
                    factor = 1 - distance / radius;

                    factor = 1 - bulgefactor * factor * factor;
                    x0 = xx * factor + xMid;
                    y0 = yy * factor + yMid;

                    //	BilinearInterpolation

                    xSource = (int)x0;
                    float dx = x0 - xSource;
                    // When the sample point lands exactly on a pixel column (dx is 0), the second
                    // column is the same pixel, so no column to its right is read.
                    int xSource1 = (dx > 0) ? xSource + 1 : xSource;
                    int ySource = (int)y0;
                    float dy = y0 - ySource;
                    int ySource1 = (dy > 0) ? ySource + 1 : ySource;

                    // The four neighbours are (xSource, ySource), the one to its right (suffix 1),
                    // the lower right (suffix 2) and the one below (suffix 3). Each is split into
                    // red, green and blue by masks; alpha is ignored.
                    xIndex = ySource * w + xSource;
                    A = (p[xIndex] & 0x00FF0000) >> 16;
                    B = (p[xIndex] & 0x0000FF00) >> 8;
                    C = p[xIndex] & 0x000000FF;

                    xIndex = ySource * w + xSource1;
                    int A1 = (p[xIndex] & 0x00FF0000) >> 16;
                    int B1 = (p[xIndex] & 0x0000FF00) >> 8;
                    int C1 = p[xIndex] & 0x000000FF;

                    xIndex = ySource1 * w + xSource1;
                    int A2 = (p[xIndex] & 0x00FF0000) >> 16;
                    int B2 = (p[xIndex] & 0x0000FF00) >> 8;
                    int C2 = p[xIndex] & 0x000000FF;

                    xIndex = ySource1 * w + xSource;
                    int A3 = (p[xIndex] & 0x00FF0000) >> 16;
                    int B3 = (p[xIndex] & 0x0000FF00) >> 8;
                    int C3 = p[xIndex] & 0x000000FF;

                    float dxOpposite = 1 - dx;
                    float dyOpposite = 1 - dy;
                    // Weights each corner by the opposite fractional distances. The sum is cast to
                    // byte before being packed.
                    D = (byte)((A * dyOpposite + A3 * dy) * dxOpposite + (A1 * dyOpposite + A2 * dy) * dx);
                    int E = (byte)((B * dyOpposite + B3 * dy) * dxOpposite + (B1 * dyOpposite + B2 * dy) * dx);
                    int F = (byte)((C * dyOpposite + C3 * dy) * dxOpposite + (C1 * dyOpposite + C2 * dy) * dx);


                    // -16777216 is 0xFF000000, so every output pixel is fully opaque.
                    mp[y * w + x] = -16777216 | (D << 16) | (E << 8) | F;
                }
            }



            return wbTmp;
        }
    }
}
