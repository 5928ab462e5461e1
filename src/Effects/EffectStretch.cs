/*
 * Produces a same-size copy of a bitmap in which a cross through the middle is magnified twofold.
 * A margin of q pixels is dropped from every edge: q is 12 when the shorter side is at most 90,
 * else 24. The four corner regions shift outward by q. The vertical and horizontal middle bands,
 * 2q wide, are doubled in width or height, and the central 2q by 2q block is doubled both ways.
 * The six loop groups write separate parts of the output, so their order does not matter.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;

namespace FunShot.Effects
{
    public class EffectStretch : EffectBase
    {
        public override WriteableBitmap Process(WriteableBitmap wb)
        {
            WriteableBitmap OutBMP = new WriteableBitmap(wb.PixelWidth, wb.PixelHeight);
            // Pixels is a row-major int array, so pixel (x, y) sits at y * w + x in both arrays.
            int[] inpixels = wb.Pixels;
            int[] outpixels = OutBMP.Pixels;

            int w = wb.PixelWidth;
            int h = wb.PixelHeight;

            int offset = 0;

            // offset / 4 (q) is both the margin cut from each edge and half the width of the
            // middle bands, and offset / 2 (2q) is how far before the centre the magnified bands
            // start; offset 96 gives q = 24 and bands starting 48 pixels before w / 2.
            if (Math.Min(wb.PixelWidth, wb.PixelHeight) <= 90)
            {
                offset = 48;
            }
            else
            {
                offset = 96;
            }

            int a = 0;
            int b = 0;

            //L case and R case
            for (int i=offset/4; i < h-offset/4; i++)
            {
                b = 0;
                // b restarts at 0 for each row, so output column = j - q; with w = 400 and q = 24,
                // source columns 24..175 land on 0..151. Rows within h / 2 ± q are skipped here
                // and handled by the middle-band loops.
                for (int j = offset/4; j < w / 2 - offset / 4; j++)
                {
                    // Top rows move up by q and bottom rows move down by q, which opens a 4q-row
                    // gap around h / 2 for the doubled middle band.
                    if (i < h / 2 - offset / 4)
                    {
                        outpixels[(i - offset / 4) * w + (b)] = inpixels[i * w + j];
                    }
                    else if (i >= h / 2 + offset / 4)
                    {
                        outpixels[(i + offset / 4) * w + (b)] = inpixels[i * w + j];
                    }

                    b++;
                }
            }

            for (int i = offset / 4; i < h-offset / 4; i++)
            {
                b = 0;
                // The output column b + w / 2 + 2q works out to j + q, so with w = 400 source
                // columns 224..375 land on 248..399.
                for (int j = w / 2 + offset / 4; j < w-offset/4; j++)
                {
                    if (i < h / 2 - offset / 4)
                    {
                        outpixels[(i - offset / 4) * w + (b) + w / 2 + offset / 2] = inpixels[i * w + j];
                    }
                    else if (i >= h / 2 + offset / 4)
                    {
                        outpixels[(i + offset / 4) * w + (b) + w / 2 + offset / 2] = inpixels[i * w + j];
                    }
                    b++;
                }
            }

            //stretch e case
            for (int i = offset / 4; i < h / 2 - offset/4; i++)
            {
                b = 0;

                // The 2q columns around w / 2 are each written twice side by side, filling 4q
                // output columns from w / 2 - 2q; with q = 24, source 176..223 fills 152..247 and
                // meets the left and right parts exactly.
                for (int j = w / 2 - offset / 4; j < w / 2 + offset / 4; j++)
                {
                    outpixels[(i - offset / 4) * w + (w / 2 - offset / 2 + b*2)] = inpixels[i * w + j];
                    outpixels[(i - offset / 4) * w + (w / 2 - offset / 2 + b*2 + 1)] = inpixels[i * w + j];
                    b++;
                }
            }
            // Same horizontal doubling for the bottom rows, which sit q rows lower, as in the L
            // and R loops.
            for (int i = h / 2 + offset / 4; i < h-offset/4; i++)
            {
                b = 0;

                for (int j = w / 2 - offset / 4; j < w / 2 + offset / 4; j++)
                {
                    outpixels[(i + offset / 4) * w + (w / 2 - offset / 2 + b*2)] = inpixels[i * w + j];
                    outpixels[(i + offset / 4) * w + (w / 2 - offset / 2 + b*2 + 1)] = inpixels[i * w + j];
                    b++;
                }
            }
            //stretch d case
            a = 0;
            // a counts rows of the middle band, and each source row goes to output rows h / 2 - 2q
            // + 2a and the one after it, so 2q rows become 4q; left-side columns shift left by q
            // to line up with the L loop.
            for (int i = h / 2 - offset / 4; i < h / 2 + offset / 4; i++)
            {
                for (int j = offset / 4; j < w / 2 - offset / 4; j++)
                {
                    outpixels[(h / 2 - offset / 2 + a*2) * w + (j-offset/4)] = inpixels[i * w + j];
                    outpixels[(h / 2 - offset / 2 + a*2+1) * w + (j - offset / 4)] = inpixels[i * w + j];
                }
                a++;
            }

            a = 0;
            // Right side of the middle band; columns shift right by q to line up with the R loop.
            for (int i = h / 2 - offset / 4; i < h / 2 + offset / 4; i++)
            {
                for (int j = w / 2 + offset / 4; j < w-offset/4; j++)
                {
                    outpixels[(h / 2 - offset / 2 + a*2) * w + (j + offset/4)] = inpixels[i * w + j];
                    outpixels[(h / 2 - offset / 2 + a*2+1) * w + (j + offset/4)] = inpixels[i * w + j];
                }
                a++;
            }
            //stretch center case
            a = 0;
            // The centre 2q by 2q block is scaled by two in both directions, so each source pixel
            // fills a 2 by 2 output square.
            for (int i = h / 2 - offset / 4; i < h / 2 + offset / 4; i++)
            {
                int b2 = 0;
                for (int j = w / 2 - offset / 4; j < w / 2 + offset / 4; j++)
                {
                    outpixels[(h / 2 - offset / 2 + a*2) * w + (w / 2 - offset / 2 + b2*2)] = inpixels[i * w + j];
                    outpixels[(h / 2 - offset / 2 + a*2 + 1) * w + (w / 2 - offset / 2 + b2*2)] = inpixels[i * w + j];
                    outpixels[(h / 2 - offset / 2 + a*2) * w + (w / 2 - offset / 2 + b2*2 + 1)] = inpixels[i * w + j];
                    outpixels[(h / 2 - offset / 2 + a*2 + 1) * w + (w / 2 - offset / 2 + b2*2 + 1)] = inpixels[i * w + j];

                    b2++;
                }
                a++;
            }

            return OutBMP;
        }

    }
}
