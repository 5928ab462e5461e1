using System.Windows.Media.Imaging;

namespace FunShot.Effects
{
    /// <summary>
    /// Thermal camera: each pixel's brightness is mapped to a false-colour scale from cold (dark
    /// blue) through green and yellow to hot (red).
    /// </summary>
    public class EffectThermal : EffectBase
    {
        public override WriteableBitmap Process(WriteableBitmap wb)
        {
            WriteableBitmap wbOut = new WriteableBitmap(wb.PixelWidth, wb.PixelHeight);
            int[] inp = wb.Pixels;
            int[] otp = wbOut.Pixels;
            int w = wb.PixelWidth;
            int h = wb.PixelHeight;

            int r, g, b, m;

            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    r = (inp[y * w + x] & 0xff0000) >> 16;
                    g = (inp[y * w + x] & 0xff00) >> 8;
                    b = inp[y * w + x] & 0xff;

                    // Brightness as the plain average, as EffectGray uses.
                    m = (r + g + b) / 3;

                    // Four equal bands: dark blue (0,0,128) to green (0,255,0), green to yellow
                    // (255,255,0), yellow to orange (255,128,0), orange to red (255,0,0).
                    if (m < 64)
                    {
                        r = 0;
                        g = m * 255 / 63;
                        b = 128 - m * 128 / 63;
                    }
                    else if (m < 128)
                    {
                        r = (m - 64) * 255 / 63;
                        g = 255;
                        b = 0;
                    }
                    else if (m < 192)
                    {
                        r = 255;
                        g = 255 - (m - 128) * 127 / 63;
                        b = 0;
                    }
                    else
                    {
                        r = 255;
                        g = 128 - (m - 192) * 128 / 63;
                        b = 0;
                    }

                    // Fully opaque whatever the source alpha was.
                    otp[y * w + x] = unchecked((int)0xff000000) | (r << 16) | (g << 8) | b;
                }
            }
            return wbOut;
        }
    }
}
