/*
 * Checks that Settings.Instance keeps the shot mode, frame type, shot count and help and timer
 * flags through Save and Load. It also checks the reported version.
 */
using Xunit;

namespace FunShot.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void ModeFrameAndFlagsReadBackAfterASaveAndLoad()
        {
            // With storage emptied first, Load can only read what this Save wrote.
            Phone.ClearStorage();
            Settings s = Settings.Instance;
            s.ShotMode = SHOTMODE.MULTISHOT;
            s.FrameType = 7;
            s.ShotCount = 3;
            s.ShowHelpInfo = false;
            s.UseTimer = false;
            s.Save();

            s.ShotMode = SHOTMODE.SINGLESHOT;
            s.FrameType = 0;
            s.ShowHelpInfo = true;
            s.UseTimer = true;
            s.Load();
            Assert.Equal((SHOTMODE.MULTISHOT, 7, 3, false, false), (s.ShotMode, s.FrameType, s.ShotCount, s.ShowHelpInfo, s.UseTimer));
            Assert.Equal("1.0.0.0", Settings.Version);
        }
    }
}
