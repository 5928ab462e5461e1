/*
 * Drives the started app through Phone to take single shots and collages, save them, step through
 * recent photos and use the settings page. The saved JPEG files are then decoded with SkiaSharp
 * and checked. The camera shows Phone.Quadrants unless a test passes its own colours, so the
 * colours at known spots show how a shot was turned and which effect ran. The last four classes
 * build Shot, CameraControl and MultiShot without the phone host. They read the shared
 * Settings.Instance and isolated storage, so they clear storage first, and CollageTests puts the
 * shot mode back when it finishes.
 */
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using FunShot.SCamera;
using SkiaSharp;
using Xunit;

namespace FunShot.Tests
{
    /// <summary>Taking, saving and viewing shots, and the settings page.</summary>
    public class ShotTests
    {
        /// <summary>
        /// This is the full 255 green of the camera's top-right quarter in Phone.Quadrants.
        /// </summary>
        private static readonly SKColor Green = new SKColor(0, 255, 0);

        /// <summary>
        /// Each channel may differ by up to 39 and alpha is not compared, so decoded JPEG colours
        /// pass when they are close to the expected colour.
        /// </summary>
        private static void Near(SKColor expected, SKColor actual)
        {
            Assert.True(System.Math.Abs(expected.Red - actual.Red) < 40 && System.Math.Abs(expected.Green - actual.Green) < 40 && System.Math.Abs(expected.Blue - actual.Blue) < 40,
                "expected " + expected + " but was " + actual);
        }

        /// <summary>
        /// Decodes a saved file from the phone's pictures folder by its name.
        /// </summary>
        private static SKBitmap Saved(Phone phone, string name) => SKBitmap.Decode(Path.Combine(phone.Pictures, name));

        [Fact]
        public void SingleShotSavesTheUprightPictureWithTheEffectAndOpensRecentPhotos()
        {
            using var phone = new Phone().Start();
            // The mirror effect is tile 6, on the second page; the timer is switched off first.
            phone.Do("tap btnHelp", "tap btnNextEffects", "tap 6", "tap btnTimer", "shutter", "wait 200");
            var shown = phone.Show();
            Assert.Contains(shown, l => l.StartsWith("Button btnSave"));
            Assert.Contains(shown, l => l.StartsWith("Button btnCancel"));

            // Saving opens recent photos with the printing image at 384x640. The counter shows
            // 1/1, and after another 400 ms the printing image is gone.
            phone.Do("tap btnSave", "wait 200");
            Assert.True(phone.Shows("page /RecentPhotosPage.xaml?ShowPrinting"));
            Assert.True(phone.Shows("Image imagePrinting \"bitmap 384x640\""));
            phone.WaitFor("TextBlock \"1/1\"");
            phone.Do("wait 400");
            Assert.False(phone.Shows("imagePrinting"));

            using SKBitmap shot = Saved(phone, "FS_00001.jpg");
            // A 640x480 landscape camera picture is saved as a 384x640 portrait.
            Assert.Equal((384, 640), (shot.Width, shot.Height));
            // Upright, the camera's bottom-left quarter (blue) is top left and its bottom right
            // (white) is bottom left; the mirror repeats the left half on the right.
            Near(SKColors.Blue, shot.GetPixel(20, 20));
            Near(SKColors.Blue, shot.GetPixel(363, 20));
            Near(SKColors.White, shot.GetPixel(20, 620));
            Near(SKColors.White, shot.GetPixel(363, 620));

            // After a saved shot, retake returns to the main page, where the recent photos button
            // is enabled.
            phone.Do("tap btnReTake", "wait 200");
            Assert.True(phone.Shows("appbar 1 \"FunShot Recent Photos\""));
            Assert.False(phone.Shows("appbar 1 \"FunShot Recent Photos\" (disabled)"));
        }

        [Fact]
        public void CancelDiscardsTheShotAndNumbersGoOnFromTheHighestSaved()
        {
            // Files numbered 7 and 3 exist before Start, so the next shot takes 8, one past the
            // highest number rather than the file count.
            using var phone = new Phone();
            Phone.WritePicture(Path.Combine(phone.Pictures, "FS_00007.jpg"), 384, 640, new[] { SKColors.Gray });
            Phone.WritePicture(Path.Combine(phone.Pictures, "FS_00003.jpg"), 384, 640, new[] { SKColors.Gray });
            phone.Start();
            // With the timer off, tapping gridCapture takes the shot at once, and Cancel throws it
            // away without writing a file.
            phone.Do("tap btnHelp", "tap 0", "tap btnTimer", "tap gridCapture", "wait 200", "tap btnCancel", "wait 200");
            var shown = phone.Show();
            Assert.DoesNotContain(shown, l => l.Contains("btnSave") || l.Contains("imgFull"));
            Assert.Equal(2, Directory.GetFiles(phone.Pictures).Length);

            phone.Do("tap 0", "shutter", "wait 200", "tap btnSave", "wait 200");
            Assert.True(File.Exists(Path.Combine(phone.Pictures, "FS_00008.jpg")));
        }

        [Fact]
        public void SelfTimerCountsThreeTwoOneThenCapturesAndASecondPressCancels()
        {
            using var phone = new Phone().Start();
            phone.Do("tap btnHelp", "tap 0");
            // The timer starts as ON. The first tap starts the countdown at 3, and it reaches 2
            // within a second.
            Assert.True(phone.Shows("TextBlock txbTimer \"ON\""));
            phone.Do("tap gridCapture");
            Assert.True(phone.Shows("TextBlock txtCapture \"3\""));
            phone.WaitFor("TextBlock txtCapture \"2\"", 1000);
            // A second tap during the countdown stops it. Even after 1.5 s the label is back to
            // Start and no shot is offered for saving.
            phone.Do("tap gridCapture", "wait 1500");
            var shown = phone.Show();
            Assert.Contains("TextBlock txtCapture \"Start\"", shown);
            Assert.DoesNotContain(shown, l => l.Contains("btnSave"));

            phone.Do("tap gridCapture");
            phone.WaitFor("Button btnSave", 3000);

            // Cancel drops the third tap's shot. Switching the timer off then shows OFF, and the
            // capture label becomes Shot.
            phone.Do("tap btnCancel", "tap 0", "tap btnTimer");
            shown = phone.Show();
            Assert.Contains("TextBlock txbTimer \"OFF\"", shown);
            Assert.Contains("TextBlock txtCapture \"Shot\"", shown);
        }

        [Fact]
        public void MultiShotFillsTheChosenFrameAndSavesOneCollage()
        {
            using var phone = new Phone().Start();
            // btnShotMode switches to multi shot. The default frame needs two shots, and the frame
            // can be changed from the app bar.
            phone.Do("tap btnHelp", "tap btnShotMode");
            var shown = phone.Show();
            Assert.Contains("appbar 0 \"Change frame\"", shown);
            Assert.Contains("TextBlock txtShotLeft \"2 shots remaining\"", shown);

            phone.Do("appbar 0", "wait 100");
            shown = phone.Show();
            Assert.Equal("page /SelectFramePage.xaml", shown[0]);
            // The frame page shows 12 thumbnails in two widths.
            Assert.Equal(12, shown.Count(l => l.Contains("bitmap 96x160") || l.Contains("bitmap 76x160")));
            // The element numbered 2 has an accent-coloured corner and the element numbered 4 a
            // white one, which tells the current frame's tile from another frame's tile.
            using (SKBitmap current = phone.Picture("#2"))
                Near(new SKColor(0x1B, 0xA1, 0xE2), current.GetPixel(0, 0));
            using (SKBitmap other = phone.Picture("#4"))
                Near(SKColors.White, other.GetPixel(0, 0));

            // Layout 1: two tall cells side by side.
            phone.Do("tap 1", "wait 100");
            Assert.True(phone.Shows("page /MainPage.xaml"));
            // Tile 10 is on the previous effects page. The frame indicator and the shade rectangle
            // show that a frame is in use.
            phone.Do("tap btnPrevEffects", "tap 10", "tap btnTimer", "wait 100");
            shown = phone.Show();
            Assert.Contains("Image imgFrameIndicator \"bitmap 24x40\"", shown);
            Assert.Contains(shown, l => l.StartsWith("Rectangle rtShade1"));

            // The first of the two shots only goes into the collage. No file is written, and the
            // label drops to one shot remaining.
            phone.Do("shutter", "wait 200", "tap btnSave", "wait 100");
            Assert.True(phone.Shows("TextBlock txtShotLeft \"shot remaining\""));
            Assert.Empty(Directory.GetFiles(phone.Pictures));

            // The second shot completes the collage and saves one 480x800 file.
            phone.Do("tap 10", "shutter", "wait 200", "tap btnSave", "wait 200");
            Assert.True(phone.Shows("page /RecentPhotosPage.xaml?ShowPrinting"));
            using SKBitmap collage = Saved(phone, "FS_00001.jpg");
            Assert.Equal((480, 800), (collage.Width, collage.Height));
            Near(SKColors.White, collage.GetPixel(5, 5));
            // (240, 400) lies in the white gap between the two cells, as (5, 5) lies in the
            // border.
            Near(SKColors.White, collage.GetPixel(240, 400));
            // Each cell (220x770 at x 15 and 245) is filled by the upright shot, cropped at its
            // sides: blue over white on the left of the cell, red over green on its right.
            foreach (int left in new[] { 15, 245 })
            {
                Near(SKColors.Blue, collage.GetPixel(left + 20, 100));
                Near(SKColors.Red, collage.GetPixel(left + 200, 100));
                Near(SKColors.White, collage.GetPixel(left + 20, 700));
                Near(Green, collage.GetPixel(left + 200, 700));
            }
        }

        [Fact]
        public void SwitchCameraShowsTheOtherDeviceAndBack()
        {
            // Two cameras, one all red and one all blue, are written as device0 and device1.
            using var phone = new Phone(true, new[] { SKColors.Red }, new[] { SKColors.Blue }).Start();
            phone.Do("tap btnHelp", "tap btnPrevEffects");
            foreach (SKColor device in new[] { SKColors.Red, SKColors.Blue, SKColors.Red })
            {
                // A full-view frame, 180x300, comes only from the camera that runs since the tap.
                phone.Do("tap 10");
                phone.WaitFor("Image imgFull \"bitmap 180x300\"");
                using (SKBitmap full = phone.Picture("imgFull")) Near(device, full.GetPixel(90, 150));
                // Tapping imgFull closes the full view, and appbar 0 then moves to the other
                // camera, giving red, then blue, then red again.
                phone.Do("tap imgFull", "wait 400", "appbar 0");
            }
        }

        [Fact]
        public void RecentPhotosStepsThroughTheShotsNewestFirstInARingOfThreeSlots()
        {
            using var phone = new Phone();
            SKColor[] colours = { SKColors.Red, Green, SKColors.Blue, SKColors.Yellow };
            for (int i = 0; i < colours.Length; i++)
            {
                string file = Path.Combine(phone.Pictures, "FS_0000" + (i + 1) + ".jpg");
                Phone.WritePicture(file, 384, 640, new[] { colours[i] });
                // The write times are one minute apart, so FS_00004 (yellow) is the newest.
                // other.jpg does not match the FS_ naming, and the counter still says /4.
                File.SetLastWriteTimeUtc(file, new System.DateTime(2020, 1, 1).AddMinutes(i));
            }
            Phone.WritePicture(Path.Combine(phone.Pictures, "other.jpg"), 384, 640, new[] { SKColors.Gray });
            phone.Start();
            phone.Do("tap btnHelp", "appbar 1", "wait 100");

            // Newest first: 1/4 is yellow, then blue, green, red, and round again.
            int[] expected = { 3, 2, 1, 0, 3, 2 };
            for (int step = 0; step < expected.Length; step++)
            {
                // The counter wraps at the total, step % 4 + 1: steps 4 and 5 show 1/4 and 2/4
                // again.
                Assert.True(phone.Shows("TextBlock \"" + (step % 4 + 1) + "/4\""), "step " + step);
                using SKBitmap shown = phone.Picture(phone.Do("show").Split('\n').First(l => l.Contains("bitmap 384x640")).Split(' ')[0]);
                Near(colours[expected[step]], shown.GetPixel(100, 100));
                phone.Do("tap btnNextImage");
            }
            // Six taps forward leave position 6, which is 3/4, and two taps back return to 1/4.
            phone.Do("tap btnPrevImage", "tap btnPrevImage");
            Assert.True(phone.Shows("TextBlock \"1/4\""));
        }

        [Fact]
        public void SettingsPageSetsHelpShowsTheVersionAndOpensItsLinks()
        {
            using var phone = new Phone().Start();
            // One shot is saved first, and the 1800 ms wait lets the printing view end before menu
            // 0 opens settings.
            phone.Do("tap btnHelp", "tap 0", "tap btnTimer", "shutter", "wait 200", "tap btnSave", "wait 1800");
            phone.Do("menu 0", "wait 100");
            var shown = phone.Show();
            Assert.Equal("page /SettingPage.xaml", shown[0]);
            Assert.Contains(shown, l => l.StartsWith("TextBlock tbxVersion") && l.EndsWith("1.0.0.0\""));
            Assert.Contains("CheckBox chbHelp \"[x] \"", shown);

            // The disclaimer link is the shown line ending in HyperlinkButton, and its first token
            // is its element number. Tapping it starts a WebBrowserTask.
            string disclaimer = phone.Do("show").Split('\n').First(l => l.EndsWith("HyperlinkButton")).Split(' ')[0];
            Assert.Contains("WebBrowserTask: http://www.vendor.example/support", phone.Do("tap " + disclaimer));

            phone.Do("tap HyperlinkBtnOSL", "wait 100");
            Assert.True(phone.Shows("WebBrowser OSLBrowser \"Open Source Announcement"));

            // Unchecking help and quitting keeps the setting in storage, so the restarted app
            // shows no help grid.
            phone.Do("back", "wait 100", "uncheck chbHelp", "quit");
            phone.Start();
            Assert.False(phone.Shows("gridHelpInfo"));
        }
    }

    /// <summary>The base shot's full view of a landscape and a portrait picture.</summary>
    public class ShotViewTests
    {
        /// <summary>
        /// Sets the inherited _wb and _effect directly, so GetEffectedWB can run without the
        /// camera.
        /// </summary>
        private class GrayShot : Shot
        {
            public GrayShot(WriteableBitmap wb) { _wb = wb; _effect = new FunShot.Effects.EffectGray(); }
        }

        [Fact]
        public void LandscapeTurnsAQuarterAndPortraitKeepsItsMiddleBand()
        {
            // Columns are grey by x, and the gray effect keeps grey values, so pixels compare
            // directly before and after.
            WriteableBitmap landscape = EffectTests.Make(640, 480, (x, y) => EffectTests.Argb(x % 256, x % 256, x % 256));
            WriteableBitmap turned = new GrayShot(landscape).GetEffectedWB();
            // Source row 48 becomes column 431 and row 431 column 48; source column x becomes row x.
            Assert.Equal(landscape.Pixels[48 * 640 + 200], turned.Pixels[200 * 480 + 431]);
            // Turned column = 479 - source row: 479 - 48 = 431 and 479 - 431 = 48. Turned row =
            // source column.
            Assert.Equal(landscape.Pixels[431 * 640 + 639], turned.Pixels[639 * 480 + 48]);

            WriteableBitmap portrait = EffectTests.Make(480, 640, (x, y) => EffectTests.Argb(y % 256, y % 256, y % 256));
            WriteableBitmap kept = new GrayShot(portrait).GetEffectedWB();
            // A 480x640 portrait keeps its pixel at the same index, here row 600, column 100.
            Assert.Equal(portrait.Pixels[600 * 480 + 100], kept.Pixels[600 * 480 + 100]);
        }
    }

    /// <summary>The camera control's runs of the capture source.</summary>
    public class CameraRunTests
    {
        [Fact]
        public void ASecondRunLetsTheEarlierSinkGo()
        {
            Phone.ClearStorage();
            var camera = new CameraControl();
            int started = 0;
            camera.CaptureStarted += (s, e) => started++;
            camera.Run(false);
            // CaptureStarted is counted across two runs of the same control, and Dispose follows
            // before the count is checked.
            camera.Run(false);
            camera.Dispose();
            // Each start reaches the control once, from the one sink on the source.
            Assert.Equal(2, started);
        }
    }

    /// <summary>The collage rules, on the camera control the app builds.</summary>
    public class CollageTests
    {
        [Fact]
        public void RemainingShotsAndCroppedCellFollowTheFrame()
        {
            Phone.ClearStorage();
            // The shot mode is shared through Settings.Instance, so it is set before the camera
            // control and the MultiShot are built.
            Settings.Instance.ShotMode = SHOTMODE.MULTISHOT;
            var camera = new CameraControl();
            camera.SetFrame(0);
            var shot = new MultiShot();
            Assert.Equal(2, shot.GetLastCount());
            // 90x76 is wider than the 384x640 shape: full 360 wide, 360*76/90 = 304 high.
            Assert.Equal(new Rect(3, 3, 360, 304), shot.GetCroppedRectangle());
            // Save returns false while the frame still needs shots.
            Assert.False(shot.Save());

            camera.SetFrame(1);
            shot = new MultiShot();
            // 44x154 is taller: 600 high, 600*44/154 wide.
            Assert.Equal(600 * 44 / 154.0, shot.GetCroppedRectangle().Width, 6);
            // One added shot lowers the count from 2 to 1, and the collage still cannot be saved.
            shot.Add(new SingleShot());
            Assert.Equal(1, shot.GetLastCount());
            Assert.False(shot.Save());

            camera.SetFrame(11);
            Assert.Equal(9, new MultiShot().GetLastCount());
            // Puts the shared shot mode back for the tests that run after this one.
            Settings.Instance.ShotMode = SHOTMODE.SINGLESHOT;
        }
    }
}
