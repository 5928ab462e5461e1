/*
 * Pinches a bitmap around its centre, inside a circle whose radius is half the width. Inside that
 * circle, each output pixel samples the source at its offset scaled by 1 - amount * fac²; outside
 * it, the source pixel is copied. GetBilinearSampleWrapped does the sampling: it wraps coordinates
 * around the image edges and averages four neighbouring pixels.
 */
using System.Windows.Media.Imaging;

namespace FunShot.Effects
{
    public class EffectPinch : EffectBase
    {
        public override WriteableBitmap Process(WriteableBitmap wb)
        {
            WriteableBitmap wbTmp = new WriteableBitmap(wb.PixelWidth, wb.PixelHeight);

            int[] p = wb.Pixels;
            int[] mp = wbTmp.Pixels;

            int w = wb.PixelWidth;

            int xMid = wb.PixelWidth / 2;
            int yMid = wb.PixelHeight / 2;
            var hRadiusS = xMid;

            int amount = -2;

            for (int y = 0; y < wb.PixelHeight; ++y)
            {
                int dy = y - yMid;

                for (int x = 0; x < w; ++x)
                {
                    int dx = x - xMid;
                    var dist = EffectBase.sqrt[dx * dx + dy * dy];

                    float fac = 1.0f - dist / hRadiusS;

                    // fac is positive only when dist is below half the width. Pixels at or beyond
                    // that distance are copied unchanged.
                    if (fac > 0)
                    {
                        // Since amount is -2, this becomes 1 + 2·fac². Example for width 480
                        // (radius 240) at distance 120: fac is 0.5 and then 1.5, so the pixel is
                        // drawn from 180 out. Inner pixels take content from farther out, which
                        // shrinks the middle.
                        fac = 1.0f - amount * fac * fac;

                        var tdx = dx * fac;
                        var tdy = dy * fac;

                        mp[y * w + x] = GetBilinearSampleWrapped(tdx + xMid, tdy + yMid, wb);
                    }
                    else
                    {
                        mp[y * w + x] = p[y * w + x];
                    }
                }
            }

            return wbTmp;
        }


        public int GetBilinearSampleWrapped(float x, float y, WriteableBitmap wb)
        {
            float sampX = x;
            float sampY = y;
            int width = wb.PixelWidth;
            int height = wb.PixelHeight;

            // The cast truncates toward zero, so -0.5 becomes 0, not -1.
            int sampX0 = (int)sampX;
            int sampY0 = (int)sampY;

            // wrap
            int sampX1= sampX0;
            // Wraps any negative index. For width 480: -1 maps to 479 + 0 = 479, and -480 maps to
            // 479 + (-479) = 0.
            if (sampX1 < 0) { sampX1 = width - 1 + (sampX1 + 1) % width; }
            else if (sampX1 > width - 1) { sampX1 %= width; }

            int sampY1 = sampY0;
            if (sampY1 < 0) { sampY1 = height - 1 + (sampY1 + 1) % height; }
            else if (sampY1 > height - 1) { sampY1 %= height; }

            // The right and lower neighbours wrap from the last column or row back to 0.
            int sampX0A = sampX1;
            int sampX1A;
            if (sampX0A == width - 1) { sampX1A = 0; }
            else { sampX1A = sampX0A + 1; }

            int sampY0A = sampY1;
            int sampY1A;
            if (sampY0A == height - 1) { sampY1A = 0; }
            else { sampY1A = sampY0A + 1; }

            int[] p = wb.Pixels;
            int ul = p[sampY0A * width + sampX0A];
            int ur = p[sampY0A * width + sampX1A];
            int ll = p[sampY1A * width + sampX0A];
            int lr = p[sampY1A * width + sampX1A];


            // The four neighbours get equal weight. The fractional part of x and y does not affect
            // the result.
            byte r = (byte)((((ul & 0x00FF0000) >> 16) + ((ur & 0x00FF0000) >> 16) + ((ll & 0x00FF0000) >>16) + ((lr & 0x00FF0000) >> 16)) / 4);
            byte g = (byte)((((ul & 0x0000FF00) >> 8) + ((ur & 0x0000FF00) >> 8) + ((ll & 0x0000FF00) >> 8) + ((lr & 0x0000FF00) >> 8)) / 4);
            byte b = (byte)((((ul & 0x000000FF)) + ((ur & 0x000000FF)) + ((ll & 0x000000FF)) + ((lr & 0x000000FF))) / 4);

            return (-16777216 | (r << 16) | (g << 8) | b);
        }
    }
}
