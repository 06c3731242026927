using System.IO;
using System.Linq;
using BMSLib;
using Musync.Player;
using UnityEngine;
using Xunit;

namespace Musync.Tests
{
    // The default chart of ALVOVIO (doomsdayDisco, hard): bar lines at 0, 2, 4, 6 s, notes at 1 s (left), 1.5 s
    // (right), 2 s (left), 2.5 s (right), a long note on track 2 from 3 s to 4 s whose second sub moves to track 3,
    // notes at 5 s (right) and 5.5 s (left), the weather keys; 14 s long.
    public class ALVOVIOTests : Play
    {
        /// <summary>
        /// Set by each test through StartPlay; WaitFor reads its play clock.
        /// </summary>
        ALVOVIO_SongPlayer player;

        /// <summary>
        /// Runs whole frames, so the clock may pass ticks by up to one frame. Ticks are 100 ns:
        /// Second is 10,000,000.
        /// </summary>
        void WaitFor(long ticks)
        {
            while (player.PlayTicks < ticks) Engine.Frame();
        }

        [Fact]
        public void ChartPlaysToTheEndWithTheTouchesCounted()
        {
            player = StartPlay<ALVOVIO_SongPlayer>("ALVOVIO_PlayingScene");
            TouchAt(player, Second + OnTime, 400);                      // EX
            TouchAt(player, Second * 3 / 2 + OnTime + 700000, 1500);    // Great (70 ms late)
            TouchAt(player, 2 * Second + OnTime + 1100000, 400);        // Right (110 ms late); the 2.5 s note passes: Miss
            TouchAt(player, 3 * Second + OnTime, 400, 1.2f);            // long note held to its end: EX
            TouchAt(player, 5 * Second + OnTime, 1500);                 // EX; the 5.5 s note passes: Miss
            RunUntilLoad("SettlementScene");
            // Counts in grade order EX, Exact, Great, Right, Miss: the three EX are the 1 s, 3 s
            // and 5 s touches.
            Assert.Equal(new[] { 3, 0, 1, 1, 2 }, new[] { JudgeGrade.TotalEx, JudgeGrade.TotalExact, JudgeGrade.TotalGreat, JudgeGrade.TotalRight, JudgeGrade.TotalMiss });
            Assert.Equal(0.5f, player.glowEffect.glowTint.r, 2);       // the chart's ChangeColor weather ran
        }

        // Each bar line sends a toilet-roll line up through the bar before it, and changes the baby's face as it passes.
        [Fact]
        public void BarLinesRaiseTheToiletRollAndChangeTheBabysFace()
        {
            player = StartPlay<ALVOVIO_SongPlayer>("ALVOVIO_PlayingScene");
            var roll = player.toiletRollScript.toiletRollLineRenderer;
            // Single throws unless exactly one sprite sits under an object named beatBaby.
            var face = Object.FindObjectsOfType<SpriteRenderer>().Single(r => r.transform.parent && r.transform.parent.name == "beatBaby");
            Assert.Equal("faceSprites[0]", face.sprite.name);
            WaitFor(Second / 10);                                       // the 0 s bar line has passed; the 2 s one's roll waits
            Assert.NotEqual("faceSprites[0]", face.sprite.name);
            Assert.False(roll.enabled);
            // 1.3 s is the midpoint of the 0.8 s to 1.8 s rise, so the roll line is checked
            // halfway up at y near 0.
            WaitFor(Second * 13 / 10);                                  // rising from 0.8 s to 1.8 s
            Assert.True(roll.enabled);
            Assert.InRange(roll.transform.localPosition.y, -0.1f, 0.1f);
            // 1.9 s: the rise ended at 1.8 s and the next one starts at 2.8 s.
            WaitFor(Second * 19 / 10);
            Assert.False(roll.enabled);
            // 3.3 s falls inside the 4 s bar line's rise, 2.8 s to 3.8 s.
            WaitFor(Second * 33 / 10);                                  // the 4 s bar line's roll follows
            Assert.True(roll.enabled);
        }

        [Fact]
        public void FactoryKeysPauseResumeRetryAndQuit()
        {
            player = StartPlay<ALVOVIO_SongPlayer>("ALVOVIO_PlayingScene");
            // Escape at 5.5 s comes while the pause button is still fading in, so the game does
            // not pause and timeScale stays 1.
            Run("wait 5.5", "key Escape");                              // the pause button fades in from 5 s to 6 s
            Assert.Equal(1f, Time.timeScale);
            // Home at 6.2 s, after the fade-in, pauses.
            Run("wait 0.7", "key Home");
            long paused = player.PlayTicks;
            Run("wait 3");
            // Three paused seconds must not move the play clock.
            Assert.Equal(paused, player.PlayTicks);
            Assert.True(player.pauseBgImage.gameObject.activeSelf);
            // jStart resumes, so one second later more than half a second has played.
            Run("key jStart", "wait 1");
            Assert.True(player.PlayTicks > paused + Second / 2);
            // Escape then jb3 retries, so the playing scene loads a second time.
            Run("wait 2.5", "key Escape", "key jb3", "wait 5");
            Assert.Equal(2, Engine.LoadedScenes.Count(s => s == "ALVOVIO_PlayingScene"));
            // jb2 quits to song select; 600 frames allow for the fade-out.
            Run("wait 6.2", "key Escape", "key jb2");
            RunUntilLoad("SelectSongScene", 600);
        }

        // A downloaded song bundle is used and held in the manager's map one reference more than its load; the
        // finished song lets one go.
        [Fact]
        public void DownloadedSongBundleIsRetainedInTheMap()
        {
            const string path = "/Song/song_doomsdayDisco.assetbundle";
            Directory.CreateDirectory(data + "/Song");
            File.WriteAllText(data + path, "bundle");
            try
            {
                player = StartPlay<ALVOVIO_SongPlayer>("ALVOVIO_PlayingScene");
                // Two while playing: the load's reference and the map's extra one.
                Assert.Equal(2, AssetBundleManager.assetBundleMap[path].referenceCount);
                RunUntilLoad("SettlementScene");
                Assert.Equal(1, AssetBundleManager.assetBundleMap[path].referenceCount);
            }
            finally { AssetBundleManager.assetBundleMap.Remove(path); }
        }
    }
}
