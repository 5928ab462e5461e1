/*
 * Keeps a disc around the image centre unchanged and fills everything outside it by repeating the
 * colours found on that disc's edge. The colour for each outer pixel is picked by its angle around
 * the centre, so colours stream outward like a tunnel. Results go to a new bitmap of the same
 * size.
 */
using System.Windows.Media.Imaging;

namespace FunShot.Effects
{
    public class EffectTunnel : EffectBase
    {
        public override WriteableBitmap Process(WriteableBitmap wb)
        {
            WriteableBitmap wbOut = new WriteableBitmap(wb.PixelWidth, wb.PixelHeight);
            int[] pin = wb.Pixels;
            int[] pout = wbOut.Pixels;
            int width = wb.PixelWidth, height = wb.PixelHeight;
            // The disc radius is 40% of the width, truncated, e.g. width 384 gives 153.
            int r = (int)(width * 0.4);
            const int DIS = 360;
            int[] circleArray = new int[DIS];
            // Samples 360 points on the circle of radius r, one per table entry; a coordinate that
            // lands exactly on width or height is pulled back one pixel to stay inside the array.
            for (int i = 0; i < DIS; i++)
            {
                int x = (int)(cos[i] * (r) + width / 2);
                int y = (int)(sin[i] * (r) + height / 2);
                if (x == width)
                    x--;
                if (y == height)
                    y--;
                circleArray[i] = pin[y * width + x];
            }
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    if (sqrt[(x - width / 2) * (x - width / 2) + (y - height / 2) * (y - height / 2)] < r)
                        pout[y * width + x] = pin[y * width + x];
                    else
                    {
                        // The offsets 192 and 320 are half of 384 and 640, so the pixel's offset
                        // from the centre is mapped into a table laid out 384 wide; this indexing
                        // fits images no larger than 384 by 640.
                        int index = (int)aTan[(y + 320 - height / 2) * 384 + (x + 192 - width / 2)];
                        // Negative table values are wrapped by 360 so they can index circleArray.
                        if (index < 0)
                            index += DIS;
                        
                        pout[y * width + x] = circleArray[index];
                        
                    }
                }
            }
            return wbOut;
            
        }
    }
}
