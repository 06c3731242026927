using System.Linq;
using BMSLib;
using Musync.Player;
using UnityEngine;
using Xunit;

namespace Musync.Tests
{
    // The default chart of UIA (blitzKreig, hard): notes at 1 s (left), 1.5 s (right), 2 s (left), 2.5 s (right), a
    // long note on track 2 from 3 s to 4 s whose second sub moves to track 4, notes at 5 s (right) and 5.5 s (left);
    // tunnel commands: on from the start, thickness 800 at 1-2 s, rotation 30 from 2 s, spiral 1 at 5 s, off at 8 s;
    // the glow's colour goes to 0.5 at 4.5-5 s.
    public class UIATests : Play
    {
        UIA_SongPlayer player;

        /// <summary>
        /// Stops one frame short of ticks, so the next frame reaches them.
        /// </summary>
        void WaitFor(long ticks)
        {
            while (player.PlayTicks + Frame < ticks) Engine.Frame();
        }

        /// <summary>Starts with the skin's own settings, as the theme chooser leaves them (ChooseSceneInt 1 = UIA).</summary>
        void StartWithSceneSetting(string setting)
        {
            // ChooseSceneInt is static, so each test that sets it puts back 0 in a finally; later
            // tests then play the chart's own commands.
            AdvSettingScript.ChooseSceneInt = 1;
            // Each setting is a key, a tab and a value on a line of its own.
            PlayerPrefs.SetString("AdvSceneSettingString", "ChooseSceneSetting\t1\n" + setting + "\n");
            Start("UIA_PlayingScene");
            player = Object.FindObjectOfType<UIA_SongPlayer>();
        }

        [Fact]
        public void ChartPlaysToTheEndWithTheTouchesCounted()
        {
            player = StartPlay<UIA_SongPlayer>("UIA_PlayingScene");
            TouchAt(player, Second + OnTime, 400);                      // EX
            TouchAt(player, Second * 3 / 2 + OnTime + 700000, 1500);    // Great (70 ms late)
            TouchAt(player, 2 * Second + OnTime + 1100000, 400);        // Right (110 ms late); the 2.5 s note passes: Miss
            TouchAt(player, 3 * Second + OnTime, 400, 1.2f);            // long note held to its end: EX
            TouchAt(player, 5 * Second + OnTime, 1500);                 // EX; the 5.5 s note passes: Miss
            RunUntilLoad("SettlementScene");
            Assert.Equal(new[] { 3, 0, 1, 1, 2 }, new[] { JudgeGrade.TotalEx, JudgeGrade.TotalExact, JudgeGrade.TotalGreat, JudgeGrade.TotalRight, JudgeGrade.TotalMiss });
        }

        [Fact]
        public void FactoryKeysPauseResumeRetryAndQuit()
        {
            player = StartPlay<UIA_SongPlayer>("UIA_PlayingScene");
            // At 6.2 s the pause button is on; Home pauses, and the clock must stand through 3 s.
            Run("wait 6.2", "key Home");
            long paused = player.PlayTicks;
            Run("wait 3");
            Assert.Equal(paused, player.PlayTicks);
            // jStart resumes, and at least half of the next second must be counted.
            Run("key jStart", "wait 1");
            Assert.True(player.PlayTicks > paused + Second / 2);
            // Escape pauses again and jb3 retries, so the scene loads a second time.
            Run("wait 2.5", "key Escape", "key jb3", "wait 5");
            Assert.Equal(2, Engine.LoadedScenes.Count(s => s == "UIA_PlayingScene"));
            Run("wait 6.2", "key Escape", "key jb2");
            RunUntilLoad("SelectSongScene", 600);
        }

        // The held long note's moving sub moves the camera along; the camera setting 1 keeps it standing.
        [Theory]
        [InlineData("UIA_cameraSetting\t0", true)]
        [InlineData("UIA_cameraSetting\t1", false)]
        public void CameraFollowsAHeldLongNoteUnlessSetToStand(string setting, bool follows)
        {
            try
            {
                StartWithSceneSetting(setting);
                WaitFor(3 * Second + OnTime);
                // The first frame begins the touch at x 400, and the rest hold it still up to 3.9
                // s, short of the long note's 4 s end.
                for (var phase = TouchPhase.Began; player.PlayTicks < 3 * Second + Second * 9 / 10; phase = TouchPhase.Stationary)
                {
                    UnityEngine.Input.SetTouch(new Touch { position = new Vector2(400, 500), phase = phase });
                    Engine.Frame();
                }
                // Following the moved sub takes the camera's x below -30; standing must not.
                Assert.Equal(follows, Camera.main.transform.position.x < -30f);
            }
            finally { AdvSettingScript.ChooseSceneInt = 0; }
        }

        // The chart's tunnel and colour commands run unless a scene is chosen: then the skin's tunnel setting alone
        // turns the tunnel on or off, and the colours stay.
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ChartSceneCommandsRunUnlessASceneIsChosen(bool useSetting)
        {
            try
            {
                if (useSetting) StartWithSceneSetting("UIA_tunnelSetting\t0");
                else player = StartPlay<UIA_SongPlayer>("UIA_PlayingScene");
                // Waits past the tunnel-off command at 8 s, the last of the chart's commands.
                WaitFor(9 * Second);
                var tunnel = player.tunnelController;
                // With the setting: tunnel on at thickness 500, no rotation, spiral 0, glow not
                // dimmed. The chart leaves it off at 800, rotated 30, spiral 1, glow under 0.75.
                Assert.Equal(useSetting ? new object[] { true, 500f, 0f, 0, false } : new object[] { false, 800f, 30f, 1, true },
                    new object[] { tunnel.tunnelOn, tunnel.thickness, tunnel.rotateY, tunnel.spiralNo, player.glowEffect.glowTint.r < 0.75f });
            }
            finally { AdvSettingScript.ChooseSceneInt = 0; }
        }
    }
}
