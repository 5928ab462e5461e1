using System.Windows.Media.Imaging;

namespace FunShot.Effects
{
    public class EffectGray : EffectBase
    {
        public override WriteableBitmap Process(WriteableBitmap wb)
        {
            // create a new WriteableBitmap object and initialize with source image dimensions:            
            WriteableBitmap transformedBitmap = new WriteableBitmap(wb.PixelWidth, wb.PixelHeight);

            // create a copy of the original bitmap via Pixels array
            int[] inp = wb.Pixels;
            int[] otp = transformedBitmap.Pixels;
            int width = wb.PixelWidth;
            int height = wb.PixelHeight;

            int r = 0, g = 0, b = 0;
            byte m = 0;

            //Process all lines
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    // Pixels are packed ARGB ints; alpha is dropped and written back as fully
                    // opaque.
                    r = (inp[y * width + x] & 0xff0000) >> 16;
                    g = (inp[y * width + x] & 0xff00) >> 8;
                    b = inp[y * width + x] & 0xff;

                    // Plain average of the three channels, no weighting; the sum is at most 765,
                    // so the result fits in a byte.
                    m = (byte)((r + g + b) / 3);

                    // The same value in red, green and blue gives a gray with full alpha.
                    otp[y * width + x] = (0xff << 24) | (m << 16) | (m << 8) | m;
                }
            } //End y
            return transformedBitmap;
        }
    }
}
