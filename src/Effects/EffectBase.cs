/*
 * Applies image effects to WriteableBitmap pixel arrays and holds shared lookup tables for square
 * roots, angles and trigonometry. EffectBase builds the tables once in its static constructor, and
 * its Process returns the input unchanged. EffectFrameType loads a frame picture for each
 * supported size in its constructor and overrides Process to alpha-blend that frame over a photo
 * pixel by pixel.
 */
namespace FunShot.Effects
{
    using System;
    using System.Windows;
    using System.Windows.Media.Imaging;
    using System.IO;
    using FunShot.Resources;

    public class EffectBase
    {
        public string EffectName { get; set; }
        
        /// <summary>
        /// The index is a squared integer distance up to 320*320+192*192 = 139264, the squared
        /// distance from the center of a 640 by 384 grid to its corner; e.g. sqrt[25] holds 5.
        /// </summary>
        public static float[] sqrt;
        /// <summary>
        /// Indexed i*384+j with i in 0..639 and j in 0..383, holding Atan2(i-320, j-192) in degrees
        /// from -180 to 180; e.g. i=321, j=192 gives Atan2(1,0) = 90.
        /// </summary>
        public static float[] aTan;
        /// <summary>
        /// cos and sin take whole degrees 0 to 360 with both ends included, so index 360 matches
        /// index 0 up to float rounding.
        /// </summary>
        public static float[] cos;
        public static float[] sin;

        static EffectBase()
        {
            sqrt = new float[320 * 320 + 192 * 192 + 1];
            aTan = new float[640 * 384];
            cos = new float[360 + 1];
            sin = new float[360 + 1];

            for (int i = 0; i <= 320 * 320 + 192 * 192; i++)
            {
                sqrt[i] = (float)Math.Sqrt(i);
            }

            for (int i = 0; i < 640; i++)
            {
                for (int j = 0; j < 384; j++)
                {
                    aTan[i * 384 + j] = (float)(Math.Atan2(i - 320, j - 192) * 360 / (2 * Math.PI));
                }
            }

            for (int i = 0; i <= 360; i++)
            {
                cos[i] = (float)Math.Cos(i * 2 * Math.PI / 360);
            }

            for (int i = 0; i <= 360; i++)
            {
                sin[i] = (float)Math.Sin(i * 2 * Math.PI / 360);
            }
        }

        public virtual WriteableBitmap Process(WriteableBitmap wb)
        {
            return wb;
        }
    }

    public class EffectFrameType : EffectBase
    {
        //이펙트 사이즈 : Large (384*640)
        private WriteableBitmap wbBg_L;

        //이펙트 사이즈 : Medium (180*300)
        private WriteableBitmap wbBg_M;

        //이펙트 사이즈 : Small (90*150)
        private WriteableBitmap wbBg_S;

        /// <summary>
        /// Only SPOTLIGHT loads frame bitmaps; for any other type they stay null, and Process throws on
        /// a null wbBg when given one of the three known sizes.
        /// </summary>
        public EffectFrameType(FRAMETYPE frameType)
        {
            switch (frameType)
            {
                case FRAMETYPE.SPOTLIGHT:
                    wbBg_L = new WriteableBitmap(384, 640);
                    wbBg_L.SetSource(Application.GetResourceStream(new Uri(
                        "Images/Frame/spotlight_384_640.png", UriKind.Relative)).Stream);
                    wbBg_M = new WriteableBitmap(180, 300);
                    wbBg_M.SetSource(Application.GetResourceStream(new Uri(
                        "Images/Frame/spotlight_180_300.png", UriKind.Relative)).Stream);
                    wbBg_S = new WriteableBitmap(90, 150);
                    wbBg_S.SetSource(Application.GetResourceStream(new Uri(
                        "Images/Frame/spotlight_90_150.png", UriKind.Relative)).Stream);

                    break;
                default:
                    break;
            }
        }

        public override WriteableBitmap Process(WriteableBitmap wb)
        {
            WriteableBitmap resultImg = new WriteableBitmap(wb.PixelWidth, wb.PixelHeight);
            int[] pix = wb.Pixels;
            int[] resPix = resultImg.Pixels;
            int width = wb.PixelWidth;
            int height = wb.PixelHeight;

            // The overlay is chosen by exact pixel size, so the overlay and source always share
            // one width and the same index addresses both arrays.
            WriteableBitmap wbBg;
            if (wb.PixelWidth == 384 && wb.PixelHeight == 640)
            {
                wbBg = wbBg_L;
            }
            else if (wb.PixelWidth == 180 && wb.PixelHeight == 300)
            {
                wbBg = wbBg_M;
            }
            else if (wb.PixelWidth == 90 && wb.PixelHeight == 150)
            {
                wbBg = wbBg_S;
            }
            else
            {
                // Any other size returns the new bitmap without copying any source pixel into it.
                return resultImg;
            }

            int[] bgPix = wbBg.Pixels;
            byte R, G, B;
            byte A1, R1, G1, B1;

            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    R = (byte)(((pix[y * width + x]) & 0xff0000) >> 16);
                    G = (byte)(((pix[y * width + x]) & 0xff00) >> 8);
                    B = (byte)((pix[y * width + x]) & 0xff);

                    A1 = (byte)(((bgPix[y * width + x]) & 0xff000000) >> 24);
                    R1 = (byte)(((bgPix[y * width + x]) & 0xff0000) >> 16);
                    G1 = (byte)(((bgPix[y * width + x]) & 0xff00) >> 8);
                    B1 = (byte)((bgPix[y * width + x]) & 0xff);

                    // Over-blend by the frame's alpha: A1=255 gives the frame color, A1=0 keeps
                    // the photo, and A1=128 with R1=255 over R=0 gives 128*255/255 = 128.
                    R = (byte)((A1 * R1 + (255 - A1) * R) / 255);
                    G = (byte)((A1 * G1 + (255 - A1) * G) / 255);
                    B = (byte)((A1 * B1 + (255 - A1) * B) / 255);

                    // Output alpha is always 0xff; the source pixel's alpha is never read.
                    resPix[y * width + x] = (int)(0xff000000 | ((uint)R << 16) | ((uint)G << 8) | ((uint)B));
                }
            }

            return resultImg;
        }
    }
}
