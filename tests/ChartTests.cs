/*
 * Runs every play scene's default chart under a German culture and checks that its tempo and speed
 * changes take effect at their times. The culture uses a decimal comma, so culture-bound number
 * reading would misplace them.
 */
using System.Globalization;
using System.Linq;
using BMSLib;
using UnityEngine;
using Xunit;

namespace Musync.Tests
{
    // Every default chart (hard) changes the speed to 1.5 at 4.5 s and the tempo from 120 to 150 BPM at 5 s.
    public class ChartTests : Play
    {
        [Theory]
        [InlineData("UIA_PlayingScene")]
        [InlineData("UIB_PlayingScene")]
        [InlineData("UIC_PlayingScene")]
        [InlineData("UID_PlayingScene")]
        [InlineData("UIE_PlayingScene")]
        [InlineData("UIG_PlayingScene")]
        [InlineData("UIH_PlayingScene")]
        [InlineData("UII_PlayingScene")]
        [InlineData("UIJ_PlayingScene")]
        [InlineData("ALVOVIO_PlayingScene")]
        [InlineData("UI0_PlayingScene")]
        public void TempoAndSpeedChangesApplyFromTheirTimesOnADecimalCommaDevice(string scene)
        {
            var culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                StartPlay<MonoBehaviour>(scene);
                var player = Object.FindObjectsOfType<MonoBehaviour>().OfType<IBMSPlayer>().First();
                // Beat time in 100 ns ticks. At 120 BPM it is 60/120 = 0.5 s = 5000000, and after
                // the 5 s change 150 BPM gives 0.4 s = 4000000.
                Assert.Equal(5000000L, player.GetBeatTimeL(3 * Second));
                Assert.Equal(4000000L, player.GetBeatTimeL(6 * Second));
                float speed = player.SpeedL;
                RunTo(player, 46 * Second / 10);
                // Compared as a ratio to the speed before the 4.5 s change, so the starting speed
                // itself does not matter.
                Assert.Equal(1.5f, player.SpeedL / speed, 3);
            }
            finally
            {
                // Restored in finally so that a failed assert does not leave later tests on the
                // German culture.
                CultureInfo.CurrentCulture = culture;
            }
        }
    }
}
