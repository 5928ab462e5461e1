/*
 * Tests the image effects directly on WriteableBitmaps. Make builds a bitmap from a colour
 * callback in row-major order, Argb packs the expected colours, and Pixel reads a pixel back by
 * the same index. The first test runs every effect from TileEffects at the three sizes the app
 * uses. It checks that each effect returns a new bitmap of the same size and leaves its input
 * unchanged. The other tests trace single effects pixel by pixel, with worked numbers. The
 * assembly attribute makes every test in the assembly run one at a time, because several classes
 * share Settings.Instance and isolated storage.
 */
using System;
using System.Reflection;
using System.Windows.Media.Imaging;
using FunShot;
using FunShot.Effects;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FunShot.Tests
{
    public class EffectTests
    {
        /// <summary>
        /// Alpha goes in the top byte, then red, green and blue. With alpha 255 the result is a
        /// negative int, like the bitmap's signed int pixels, so it compares directly with Pixels
        /// entries.
        /// </summary>
        internal static int Argb(int r, int g, int b, int a = 255) => (a << 24) | (r << 16) | (g << 8) | b;

        /// <summary>
        /// Pixel (x, y) is stored at index y * w + x, and its colour comes from the callback. Pixel
        /// below reads with the same layout, using PixelWidth as the row length.
        /// </summary>
        internal static WriteableBitmap Make(int w, int h, Func<int, int, int> colour)
        {
            var wb = new WriteableBitmap(w, h);
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                    wb.Pixels[y * w + x] = colour(x, y);
            return wb;
        }

        private static int Pixel(WriteableBitmap wb, int x, int y) => wb.Pixels[y * wb.PixelWidth + x];

        /// <summary>
        /// The twirl appears twice, once with its default and once built with -10. The spotlight
        /// frame and the thermal effect are also tested on their own further down.
        /// </summary>
        public static EffectBase[] TileEffects() => new EffectBase[]
        {
            new EffectBulge(), new EffectPinch(), new EffectTwirl(), new EffectTwirl(-10), new EffectSqueeze(), new EffectStretch(),
            new EffectMirror(), new EffectKaleidoscope(), new EffectTunnel(), new EffectThermal(), new EffectFrameType(FRAMETYPE.SPOTLIGHT), new EffectDot(),
        };

        [Fact]
        public void EveryTileEffectKeepsTheSizesTheAppUsesAndLeavesItsInputAlone()
        {
            foreach (EffectBase effect in TileEffects())
            {
                // Each size keeps the 0.6 width-to-height ratio of 384x640, at a quarter, at half
                // and at full size.
                foreach ((int w, int h) in new[] { (90, 150), (180, 300), (384, 640) })
                {
                    WriteableBitmap input = Make(w, h, (x, y) => Argb(x % 256, y % 256, (x + y) % 256));
                    // The copy is taken before Process so that the last assertion can tell whether
                    // the effect wrote into its input.
                    int[] before = (int[])input.Pixels.Clone();
                    WriteableBitmap output = effect.Process(input);
                    Assert.NotSame(input, output);
                    Assert.Equal((w, h), (output.PixelWidth, output.PixelHeight));
                    Assert.Equal(before, input.Pixels);
                }
            }
        }

        [Fact]
        public void GrayNegativeAndSepiaWorkOnTheChannelAverageAndClamp()
        {
            // Pixel 0 has alpha 0 and averages (200 + 100 + 0) / 3 = 100, and pixel 1 is opaque
            // white. Every expected result is opaque, so these effects give alpha 255 even for a
            // transparent input.
            WriteableBitmap input = Make(2, 1, (x, y) => x == 0 ? Argb(200, 100, 0, 0) : Argb(255, 255, 255));
            WriteableBitmap gray = new EffectGray().Process(input);
            Assert.Equal(Argb(100, 100, 100), Pixel(gray, 0, 0));
            Assert.Equal(Argb(255, 255, 255), Pixel(gray, 1, 0));

            WriteableBitmap negative = new EffectNegative().Process(input);
            // The negative of the average is 255 - 100 = 155 in each channel, which is 0x9B, with
            // alpha 0xFF. White turns into opaque black.
            Assert.Equal(unchecked((int)0xFF9B9B9B), Pixel(negative, 0, 0));
            Assert.Equal(Argb(0, 0, 0), Pixel(negative, 1, 0));

            WriteableBitmap sepia = new EffectSepia().Process(input);
            // 200*.393+100*.769 = 155, 200*.349+100*.686 = 138, 200*.272+100*.534 = 107; white
            // clamps red and green, and blue truncates 238.9.
            Assert.Equal(Argb(155, 138, 107), Pixel(sepia, 0, 0));
            Assert.Equal(Argb(255, 255, 238), Pixel(sepia, 1, 0));
        }

        [Fact]
        public void ThermalMapsColdToDarkBlueAndHotToRedThroughGreenAndYellow()
        {
            // Greys at 0, 63, 127 and 255, the first fully transparent, test the two ends of the
            // thermal scale and two steps between them.
            WriteableBitmap input = Make(4, 1, (x, y) => new[] { Argb(0, 0, 0, 0), Argb(63, 63, 63), Argb(127, 127, 127), Argb(255, 255, 255) }[x]);
            WriteableBitmap thermal = new EffectThermal().Process(input);
            Assert.Equal(Argb(0, 0, 128), Pixel(thermal, 0, 0));
            Assert.Equal(Argb(0, 255, 0), Pixel(thermal, 1, 0));
            Assert.Equal(Argb(255, 255, 0), Pixel(thermal, 2, 0));
            Assert.Equal(Argb(255, 0, 0), Pixel(thermal, 3, 0));
        }

        [Fact]
        public void MirrorCopiesTheLeftHalfOntoTheRight()
        {
            // Red holds the column and green the row, so each pixel names its own place. Both
            // values fit in a byte because the bitmap is only 90x150.
            WriteableBitmap input = Make(90, 150, (x, y) => Argb(x, y, 7));
            WriteableBitmap mirror = new EffectMirror().Process(input);
            for (int y = 0; y < 150; y++)
                for (int x = 0; x < 45; x++)
                {
                    Assert.Equal(Pixel(input, x, y), Pixel(mirror, x, y));
                    // In a 90-wide bitmap, column 89 - x mirrors column x. So x = 0 lands on 89
                    // and x = 44 on 45, and the two checks together cover every output column.
                    Assert.Equal(Pixel(input, x, y), Pixel(mirror, 89 - x, y));
                }
        }

        [Fact]
        public void KaleidoscopeMirrorsTheCentralSquareAndFillsEveryPixel()
        {
            WriteableBitmap input = Make(180, 300, (x, y) => Argb(x, y % 256, 9));
            WriteableBitmap k = new EffectKaleidoscope().Process(input);
            // In portrait the square band between rows 60 and 239 is symmetric top to bottom.
            for (int y = 60; y < 240; y++)
                for (int x = 0; x < 180; x++)
                    Assert.Equal(Pixel(k, x, y), Pixel(k, x, 299 - y));
            // Every input pixel is opaque and so non-zero, which lets a 0 in the output be read as
            // a pixel the effect left unfilled.
            Assert.DoesNotContain(0, k.Pixels);
        }

        [Fact]
        public void SpotlightBlendsTheFrameByItsAlpha()
        {
            var spotlight = new EffectFrameType(FRAMETYPE.SPOTLIGHT);
            WriteableBitmap photo = Make(90, 150, (x, y) => Argb(0, 200, 40, 10));

            // The shipped frames are transparent, so the photo shows through, made opaque.
            Assert.All(spotlight.Process(photo).Pixels, p => Assert.Equal(Argb(0, 200, 40), p));
            // Sizes without a frame give a blank bitmap.
            Assert.All(spotlight.Process(Make(10, 10, (x, y) => Argb(1, 2, 3))).Pixels, p => Assert.Equal(0, p));

            // Reflection replaces the private frame field wbBg_S with a 90x150 red frame. Column 0
            // is opaque and every other column has alpha 128. This only works while the field
            // keeps that name.
            typeof(EffectFrameType).GetField("wbBg_S", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(spotlight, Make(90, 150, (x, y) => x == 0 ? Argb(255, 0, 0, 255) : Argb(255, 0, 0, 128)));
            WriteableBitmap framed = spotlight.Process(photo);
            Assert.Equal(Argb(255, 0, 0), Pixel(framed, 0, 0));
            // At alpha 128, red is 255 * 128 / 255 = 128, green is 200 * 127 / 255 = 99.6 and blue
            // is 40 * 127 / 255 = 19.9. Green and blue are truncated. In column 0 the full alpha
            // gives plain red.
            Assert.Equal(Argb(128, 99, 19), Pixel(framed, 1, 0));
        }

        [Fact]
        public void DotFillsEachCellWithItsCornerAverageAndABlackDot()
        {
            // Width 90 gives cells of 4 pixels and dots of 1 pixel.
            WriteableBitmap input = Make(90, 150, (x, y) => Argb(x % 4 == 0 ? 0 : 200, y % 4 == 3 ? 100 : 0, 40));
            WriteableBitmap dots = new EffectDot().Process(input);
            // 4 and 8 are multiples of the cell size, so (4, 8) begins a cell and holds its black
            // dot. The rest of that cell takes the corner average.
            Assert.Equal(Argb(0, 0, 0), Pixel(dots, 4, 8));
            // Corners (4,8), (7,8), (4,11), (7,11): red 0,200,0,200 and green 0,0,100,100.
            Assert.Equal(Argb(100, 50, 40), Pixel(dots, 5, 9));
            Assert.Equal(Argb(100, 50, 40), Pixel(dots, 7, 11));
        }

        [Fact]
        public void DistortionsKeepTheCentreAndCopyWhatLiesOutsideTheirRadius()
        {
            // A picture whose middle is one colour keeps it there; what lies outside the radius is copied.
            WriteableBitmap input = Make(180, 300, (x, y) => Math.Abs(x - 90) < 20 && Math.Abs(y - 150) < 20 ? Argb(10, 20, 30) : Argb(x, y % 256, (x * y) % 256));
            foreach (EffectBase effect in new EffectBase[] { new EffectBulge(), new EffectPinch(), new EffectTwirl(), new EffectTwirl(-10), new EffectTunnel() })
            {
                WriteableBitmap output = effect.Process(input);
                Assert.Equal(Argb(10, 20, 30), Pixel(output, 90, 150));
                // (5, 5) lies outside the radius of the pinch and both twirls, so it must be
                // copied unchanged. Bulge and tunnel are checked only at the centre.
                if (effect is EffectPinch || effect is EffectTwirl) Assert.Equal(Pixel(input, 5, 5), Pixel(output, 5, 5));
            }

            // The tunnel stretches the circle's edge outward: a corner takes the edge colour at its angle.
            WriteableBitmap tunnel = new EffectTunnel().Process(input);
            // The radius is 40 % of the width: 180 * 0.4 = 72. So (179, 150), on the centre's row,
            // takes the input pixel at (90 + 72, 150) = (162, 150).
            int r = (int)(180 * 0.4);
            Assert.Equal(Pixel(input, 90 + r, 150), Pixel(tunnel, 179, 150));
        }

        [Fact]
        public void SqueezeAndStretchMoveRowsAndColumnsByTheirBands()
        {
            // Red is the column, green the row modulo 256 and blue the row divided by 256, so
            // every pixel of the 180x300 input names its row and column.
            WriteableBitmap input = Make(180, 300, (x, y) => Argb(x, y % 256, y / 256));
            WriteableBitmap squeeze = new EffectSqueeze().Process(input);
            // The top tenth is doubled: output rows 0 and 1 are input row 0; the left twelfth too.
            Assert.Equal(Pixel(input, 0, 0), Pixel(squeeze, 0, 0));
            Assert.Equal(Pixel(input, 0, 0), Pixel(squeeze, 1, 1));
            Assert.Equal(Pixel(input, 1, 1), Pixel(squeeze, 2, 2));
            // The middle is halved: every other row of input rows 90..209 lands from row 120; columns
            // 15..59 move right by 15.
            Assert.Equal(Pixel(input, 30, 92), Pixel(squeeze, 45, 121));
            // With 105 rows the bottom band is as high as the top one and its doubled rows end at
            // the last row.
            WriteableBitmap rows105 = Make(90, 105, (x, y) => Argb(x, y, 0));
            Assert.Equal(Pixel(rows105, 0, 104), Pixel(new EffectSqueeze().Process(rows105), 0, 104));

            WriteableBitmap stretch = new EffectStretch().Process(input);
            // Offset 96: the quadrants lose 24 pixels at the edges, and the 48 rows and columns
            // around the centre are doubled into 96.
            Assert.Equal(Pixel(input, 24, 24), Pixel(stretch, 0, 0));
            // Trace: output row 150 - 48 = 102 starts the doubled band and takes input row 150 -
            // 24 = 126, and so does row 103. Columns work the same way around 90, with outputs 42
            // and 43 both taking input column 66.
            Assert.Equal(Pixel(input, 24, 126), Pixel(stretch, 0, 102));
            Assert.Equal(Pixel(input, 24, 126), Pixel(stretch, 0, 103));
            Assert.Equal(Pixel(input, 66, 126), Pixel(stretch, 42, 103));
            Assert.Equal(Pixel(input, 66, 126), Pixel(stretch, 43, 102));
        }
    }
}
