/*
 * Produces a sepia-toned copy of a bitmap. Each packed ARGB pixel is split into red, green and
 * blue, remixed with fixed weights and clamped to 255. The result is written as a fully opaque
 * pixel into a new bitmap of the same size, and the input is left untouched.
 */
using System.Windows.Media.Imaging;

namespace FunShot.Effects
{
    public class EffectSepia : EffectBase
    {
        public override WriteableBitmap Process(WriteableBitmap wb)
        {
            WriteableBitmap FilteredBitmap = new WriteableBitmap(wb.PixelWidth, wb.PixelHeight);

            int[] imgPixels = wb.Pixels;
            int[] filteredImgPltPixels = FilteredBitmap.Pixels;
            int snapshotWidth = wb.PixelWidth;
            int snapshotHeight = wb.PixelHeight;
            
            int rr = 0;
            int gg = 0;
            int bb = 0;
            int R = 0;
            int G = 0;
            int B = 0;

            for (int i = 0; i < snapshotHeight; i++)
            {
                for (int j = 0; j < snapshotWidth; j++)
                {
                    R = (imgPixels[i * snapshotWidth + j] & 0x00ff0000) >> 16;
                    G = (imgPixels[i * snapshotWidth + j] & 0x0000ff00) >> 8;
                    B = imgPixels[i * snapshotWidth + j] & 0x000000ff;

                    // Each output channel is a weighted sum of all three inputs; white
                    // (255,255,255) gives 344, 306 and 238, so red and green are clipped below.
                    rr = (int)( R * 0.393 + G * 0.769 + B * 0.189);
                    gg = (int)(R * 0.349 + G * 0.686 + B * 0.168);
                    bb = (int)(R * 0.272 + G * 0.534 + B * 0.131);

                    rr = (rr > 255) ? 255 : rr;
                    gg = (gg > 255) ? 255 : gg;
                    bb = (bb > 255) ? 255 : bb;

                    // The source alpha is dropped, and unchecked lets the 0xff000000 constant fit
                    // in an int.
                    filteredImgPltPixels[i * snapshotWidth + j] = unchecked((int)0xff000000) | (byte)rr << 16 | (byte)gg << 8 | (byte)bb;
                }
            }
            
            return FilteredBitmap;
        }
    }
}
