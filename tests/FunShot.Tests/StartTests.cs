/*
 * Tests for the start page that drive a Phone object through text commands and then check the list
 * of text lines that Show returns, or single lines via Shows. Each test calls Start before its
 * first Do and disposes the phone at the end through using. Calling Do("quit") and then Start
 * again on the same object restarts the app, so the restart tests can check which settings
 * survive. Preview pixels come from Picture, using a name taken from the raw output of the "show"
 * command.
 */
using System.IO.IsolatedStorage;
using System.Linq;
using SkiaSharp;
using Xunit;

namespace FunShot.Tests
{
    /// <summary>The start page: help overlay, live previews, full view, and settings kept.</summary>
    public class StartTests
    {
        [Fact]
        public void LaunchCoversTheFirstStartWithHelpUntilItIsDismissed()
        {
            using var phone = new Phone().Start();
            var shown = phone.Show();
            // The first line of the listing names the current page, and the lines after it
            // describe the elements shown.
            Assert.Equal("page /MainPage.xaml", shown[0]);
            Assert.Contains(shown, l => l.Contains("btnHelp"));
            // While the help overlay covers the page, no app bar entries are listed at all.
            Assert.DoesNotContain(shown, l => l.StartsWith("appbar"));

            phone.Do("tap btnHelp");
            shown = phone.Show();
            Assert.DoesNotContain(shown, l => l.Contains("gridHelpInfo"));
            Assert.Contains("appbar 0 \"Switch camera\" (disabled)", shown);
            Assert.Contains("appbar 1 \"FunShot Recent Photos\" (disabled)", shown);
        }

        [Fact]
        public void HelpComesBackAfterHelpButNotAfterDontShowAgain()
        {
            using var phone = new Phone().Start();
            // Closing help with btnHelp alone is not remembered, so the next Start shows help
            // again.
            phone.Do("tap btnHelp", "quit");
            phone.Start();
            Assert.True(phone.Shows("btnHelp"));

            // Checking the box closes the overlay at once, and the choice still holds after quit
            // and Start.
            phone.Do("check chbDontShow");
            Assert.False(phone.Shows("gridHelpInfo"));
            Assert.True(phone.Shows("appbar 0"));
            phone.Do("quit");
            phone.Start();
            Assert.False(phone.Shows("gridHelpInfo"));
            Assert.True(phone.Shows("appbar 0"));
        }

        [Fact]
        public void LivePreviewsShowFourEffectTilesAPageAndTurnPages()
        {
            using var phone = new Phone().Start();
            phone.Do("tap btnHelp");
            // WaitFor returns once the first tile bitmap appears, and the extra wait lets the
            // remaining tiles render before they are counted.
            phone.WaitFor("bitmap 90x150");
            phone.Do("wait 300");
            var shown = phone.Show();
            Assert.Equal(4, shown.Count(l => l.Contains("bitmap 90x150")));
            Assert.Contains("TextBlock \"Effect Bulge\"", shown);
            // Indicator returns the fill of the three page dots in listing order. The white dot
            // marks the current page, here the first.
            Assert.Equal(new[] { "FFFFFFFF", "FF4D4D4D", "FF4D4D4D" }, Indicator(shown));

            phone.Do("tap btnNextEffects");
            shown = phone.Show();
            Assert.Contains("Pivot pivotViewer \"item 1 of 3\"", shown);
            Assert.Contains("TextBlock \"Effect Squeeze\"", shown);
            Assert.Equal(new[] { "FF4D4D4D", "FFFFFFFF", "FF4D4D4D" }, Indicator(shown));
            phone.WaitFor("bitmap 90x150");

            // Two backward taps from item 1 go to item 0 and then wrap around to item 2, the last
            // of the three.
            phone.Do("tap btnPrevEffects", "tap btnPrevEffects");
            shown = phone.Show();
            Assert.Contains("Pivot pivotViewer \"item 2 of 3\"", shown);
            Assert.Contains("TextBlock \"Effect Thermal Camera\"", shown);
            Assert.Equal(new[] { "FF4D4D4D", "FF4D4D4D", "FFFFFFFF" }, Indicator(shown));
        }

        /// <summary>
        /// "Ellipse \"fill " is 14 characters long, so Substring(14, 8) takes the eight hex digits
        /// of the ARGB fill. Only the first three ellipses in the listing are read.
        /// </summary>
        private static string[] Indicator(System.Collections.Generic.List<string> shown)
            => shown.Where(l => l.StartsWith("Ellipse \"fill")).Take(3).Select(l => l.Substring(14, 8)).ToArray();

        /// <summary>The spotlight tile (10) leaves the picture as it is: what it shows is the camera
        /// frame turned upright and cropped. The front camera's is flipped top to bottom.</summary>
        [Fact]
        public void PreviewTurnsTheFrameUprightAndTheFrontCameraFlipsIt()
        {
            using var phone = new Phone(true, Phone.Quadrants, Phone.Quadrants).Start();
            // A backward tap from the first page wraps to the last page, where the third tile is
            // read.
            phone.Do("tap btnHelp", "tap btnPrevEffects");
            phone.WaitFor("bitmap 90x150");
            AssertCorners(Tile(phone, 2), SKColors.Blue, SKColors.Red, SKColors.White, new SKColor(0, 255, 0));

            // After appbar 0, which is "Switch camera", the expected top and bottom corner colours
            // trade places, matching the flip described in the summary above.
            phone.Do("appbar 0", "wait 500");
            AssertCorners(Tile(phone, 2), SKColors.White, new SKColor(0, 255, 0), SKColors.Blue, SKColors.Red);

            // Tile 10 opens in full view at 180x300 and keeps the same flipped corners as the
            // small tile.
            phone.Do("tap 10");
            phone.WaitFor("Image imgFull \"bitmap 180x300\"");
            using SKBitmap full = phone.Picture("imgFull");
            Assert.Equal((180, 300), (full.Width, full.Height));
            AssertCorners(full, SKColors.White, new SKColor(0, 255, 0), SKColors.Blue, SKColors.Red);
        }

        private static SKBitmap Tile(Phone phone, int n)
        {
            // Lines are taken from the raw "show" output. The first space-separated word of the
            // nth bitmap line is the name passed to Picture.
            var numbered = phone.Do("show").Split('\n').Where(l => l.Contains("bitmap 90x150")).ToList();
            return phone.Picture(numbered[n].Split(' ')[0]);
        }

        private static void AssertCorners(SKBitmap bmp, SKColor topLeft, SKColor topRight, SKColor bottomLeft, SKColor bottomRight)
        {
            // A point two pixels inside each corner is checked, not the edge pixel itself.
            Assert.Equal(topLeft, bmp.GetPixel(2, 2));
            Assert.Equal(topRight, bmp.GetPixel(bmp.Width - 3, 2));
            Assert.Equal(bottomLeft, bmp.GetPixel(2, bmp.Height - 3));
            Assert.Equal(bottomRight, bmp.GetPixel(bmp.Width - 3, bmp.Height - 3));
        }

        [Fact]
        public void FullViewShowsTheTappedEffectLargeUntilItIsTapped()
        {
            using var phone = new Phone().Start();
            phone.Do("tap btnHelp", "tap 1");
            phone.WaitFor("Image imgFull \"bitmap 180x300\"");
            var shown = phone.Show();
            Assert.Contains("TextBlock txtEffect \"Effect Pinch\"", shown);
            Assert.Contains(shown, l => l.StartsWith("Grid gridCapture"));
            Assert.Contains("TextBlock txbTimer \"ON\"", shown);
            Assert.Contains("TextBlock txtCapture \"Start\"", shown);
            Assert.DoesNotContain(shown, l => l.StartsWith("appbar"));

            phone.Do("tap imgFull", "wait 500");
            shown = phone.Show();
            Assert.DoesNotContain(shown, l => l.Contains("imgFull") || l.Contains("gridCapture"));
            Assert.Contains(shown, l => l.StartsWith("appbar 0"));
        }

        [Fact]
        public void ModeTimerAndHelpSettingsSurviveBackgroundAndANewStart()
        {
            using var phone = new Phone().Start();
            // These steps close help, switch the shot mode, open tile 0, turn the timer off, and
            // close the full view again.
            phone.Do("check chbDontShow", "tap btnShotMode", "tap 0", "tap btnTimer", "tap imgFull", "wait 500");
            // Going to the background and back must keep the changed app bar label and the shot
            // counter.
            phone.Do("deactivate", "activate");
            Assert.True(phone.Shows("appbar 0 \"Change frame\""));
            Assert.True(phone.Shows("TextBlock txtShotLeft \"2 shots remaining\""));

            phone.Do("quit");
            // After quit, the settings file must exist in the application's isolated storage.
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                Assert.True(store.FileExists("SiteData.dat"));
            phone.Start();
            var shown = phone.Show();
            Assert.DoesNotContain(shown, l => l.Contains("gridHelpInfo"));
            Assert.Contains("appbar 0 \"Change frame\"", shown);
            Assert.Contains(shown, l => l.StartsWith("TextBlock txtMultiShotMode"));
            // Reopening tile 0 shows the timer OFF, as it was set before the quit.
            phone.Do("tap 0");
            Assert.True(phone.Shows("TextBlock txbTimer \"OFF\""));
        }
    }
}
