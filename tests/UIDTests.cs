using System.Linq;
using BMSLib;
using Musync.Player;
using UnityEngine;
using Xunit;

namespace Musync.Tests
{
    // The default chart of UID (jq, hard): notes at 1 s (left), 1.5 s (right), 2 s (left), 2.5 s (right), a long
    // note on track 2 from 3 s to 4 s whose first sub slides to track 3, notes at 5 s (right) and 5.5 s (left);
    // the glow's colour goes to 0.5 at 4.5-5 s; BPM 120, 150 from 5 s; 14 s long.
    public class UIDTests : Play
    {
        UID_SongPlayer player;

        void WaitFor(long ticks)
        {
            while (player.PlayTicks + Frame < ticks) Engine.Frame();
        }

        [Fact]
        public void ChartPlaysToTheEndWithTheTouchesCounted()
        {
            player = StartPlay<UID_SongPlayer>("UID_PlayingScene");
            // Index 0 holds the lowest digit: a combo of 14 shows 4 there and 1 at index 1.
            var digits = player.comboScript.comboNumberRens;
            TouchAt(player, Second + OnTime, 400);                      // EX
            TouchAt(player, Second * 3 / 2 + OnTime + 700000, 1500);    // Great (70 ms late)
            TouchAt(player, 2 * Second + OnTime + 1100000, 400);        // Right (110 ms late); the 2.5 s note passes: Miss
            Assert.Null(digits[0].sprite);                              // three hits: a combo shows only from its sixth
            TouchAt(player, 3 * Second + OnTime, 400, 1.2f, 700);       // long note held to its end, following its slide: EX
            // after the miss, the long note's combo: head 1, sliding sub 4, sub 1, held 7, end 1 = 14
            Assert.Equal(new[] { "numberSprites[4]", "numberSprites[1]" }, digits.Take(2).Select(r => r.sprite.name));
            // Taken once the hold ends, while exactly one script still holds the long note.
            var longNote = Object.FindObjectsOfType<UID_LongNoteScript>().Single(s => s.longNote != null).longNote;
            TouchAt(player, 5 * Second + OnTime, 1500);                 // EX; the 5.5 s note passes: Miss
            RunUntilLoad("SettlementScene");
            Assert.Equal(new[] { 3, 0, 1, 1, 2 }, new[] { JudgeGrade.TotalEx, JudgeGrade.TotalExact, JudgeGrade.TotalGreat, JudgeGrade.TotalRight, JudgeGrade.TotalMiss });
            Assert.Equal(new[] { 1, 1 }, longNote.SubList.Select(s => s.KnockGrade));
            // Compared to two decimal places.
            Assert.Equal(0.5f, player.glowEffect.glowTint.r, 2);       // the chart's ChangeColor weather ran
        }

        // Escape, Home and jStart pause (once the pause button is on: 1 s into the song, 3 s after a resume);
        // while paused Escape and jStart resume, jb3 retries, jb2 quits.
        [Fact]
        public void FactoryKeysPauseResumeRetryAndQuit()
        {
            player = StartPlay<UID_SongPlayer>("UID_PlayingScene");
            // Each key pauses in turn. A jStart pause resumes with Escape and the others with
            // jStart, so every resume key is tried.
            foreach (var key in new[] { "Home", "jStart", "Escape" })
            {
                while (!player.pauseButton.enabled) Engine.Frame();
                Run("key " + key);
                long paused = player.PlayTicks;
                Run("wait 1");
                Assert.Equal(paused, player.PlayTicks);
                Run("key " + (key == "jStart" ? "Escape" : "jStart"), "wait 0.5");
                // Half a second after the resume, the clock must have moved on.
                Assert.True(player.PlayTicks > paused);
            }
            while (!player.pauseButton.enabled) Engine.Frame();
            // Escape pauses and jb3 retries, so the scene loads twice.
            Run("key Escape", "key jb3", "wait 5");
            Assert.Equal(2, Engine.LoadedScenes.Count(s => s == "UID_PlayingScene"));
            // The retried scene has a new player, which is found before waiting on its pause
            // button.
            player = Object.FindObjectOfType<UID_SongPlayer>();
            while (!player.pauseButton.enabled) Engine.Frame();
            Run("key Escape", "key jb2");
            RunUntilLoad("SelectSongScene", 600);
        }

        // The judge line glows full on each bar's first beat and fades out to the bar's middle.
        [Fact]
        public void JudgeLineLightPulsesWithTheBar()
        {
            player = StartPlay<UID_SongPlayer>("UID_PlayingScene");
            // Two seconds is a bar's first beat and three seconds its middle, so alpha is near 1
            // at the first and near 0 at the second.
            WaitFor(2 * Second);
            Assert.True(player.judgeLineLightRenderer.color.a > 0.95f);
            WaitFor(3 * Second);
            Assert.True(player.judgeLineLightRenderer.color.a < 0.05f);
        }

        // The mountains move down; the mountain setting 1 hides them, but only when this skin is chosen (4 = UID).
        [Theory]
        [InlineData(4, "1", false)]
        [InlineData(4, "0", true)]
        [InlineData(0, "1", true)]
        public void MountainSettingHidesTheMountainsWhenThisSkinIsChosen(int chosen, string setting, bool shown)
        {
            // As in UIC, ChooseSceneInt is read while the scene starts, so it is reset right after
            // Start.
            AdvSettingScript.ChooseSceneInt = chosen;
            try
            {
                // The third case shows that with ChooseSceneInt 0 the setting alone hides nothing.
                PlayerPrefs.SetString("AdvSceneSettingString", "ChooseSceneSetting\t" + chosen + "\nUID_mountainSetting\t" + setting + "\n");
                Start("UID_PlayingScene");
            }
            finally { AdvSettingScript.ChooseSceneInt = 0; }
            Run("wait 2");
            // Counts active mountain objects that have come below y 6000 within 2 s.
            Assert.Equal(shown, Engine.Objects.Any(o => o.activeInHierarchy && o.name.StartsWith("mountainPrefabs") && o.transform.position.y < 6000f));
        }
    }
}
