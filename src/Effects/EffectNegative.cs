/*
 * Builds a new opaque greyscale negative of the source bitmap of the same size, leaving the source
 * untouched.
 */
using System.Windows.Media.Imaging;

namespace FunShot.Effects
{
    public class EffectNegative : EffectBase
    {
        public override WriteableBitmap Process(WriteableBitmap wbSource)
        {
            WriteableBitmap wbOut = new WriteableBitmap(wbSource.PixelWidth, wbSource.PixelHeight);
            int oWidth = wbSource.PixelWidth;
            int oHeight = wbSource.PixelHeight;
            int[] inArray = wbSource.Pixels;
            int[] outArray = wbOut.Pixels;
            int R, G, B;
            int r = 0;
            for (int y = 0; y < oHeight; y++)
            {
                for (int x = 0; x < oWidth; x++)
                {
                    // Channels are read as ARGB from each int; the source alpha is ignored and the
                    // output alpha is forced to 0xff.
                    R = (inArray[y * oWidth + x] & 0x00ff0000) >> 16;
                    G = (inArray[y * oWidth + x] & 0x0000ff00) >> 8;
                    B = (inArray[y * oWidth + x] & 0x000000ff);

                    // Averages the three channels with integer division and inverts the result,
                    // e.g. R=200, G=100, B=30 gives 330/3=110, then 255-110=145, written as
                    // 0xFF919191.
                    r = R + G + B;
                    r /= 3;
                    r = 255 - r;

                    outArray[y * oWidth + x] = unchecked((int)(0xff000000) | (r << 16) | (r << 8) | r);
                }
            }
            return wbOut;
        }

    }
}
