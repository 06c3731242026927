using System.Linq;
using BMSLib;
using Musync.Player;
using UnityEngine;
using Xunit;

namespace Musync.Tests
{
    // The default chart of UII (lalala, hard): notes at 1 s (left), 1.5 s (right), 2 s (left), 2.5 s (right), a long
    // note on track 2 from 3 s to 4 s whose first sub slants to track 3, notes at 5 s (right) and 5.5 s (left); 14 s long.
    public class UIITests : Play
    {
        UII_SongPlayer player;

        [Fact]
        public void ChartPlaysToTheEndWithTheTouchesCounted()
        {
            player = StartPlay<UII_SongPlayer>("UII_PlayingScene");
            TouchAt(player, Second + OnTime, 400);                      // EX
            TouchAt(player, Second * 3 / 2 + OnTime + 700000, 1500);    // Great (70 ms late)
            Assert.Equal(1f, player.ReverseMat.GetFloat("_RevValue")); // the chart's ReverseColor from 1 s to 1.5 s ran
            TouchAt(player, 2 * Second + OnTime + 1100000, 400);        // Right (110 ms late); the 2.5 s note passes: Miss
            // The fifth argument moves the finger along with the slant; without it, as in the next
            // test, the slanted sub is lost.
            TouchAt(player, 3 * Second + OnTime, 400, 1.2f, 700);       // long note held, following its slant: EX
            TouchAt(player, 5 * Second + OnTime, 1500);                 // EX; the 5.5 s note passes: Miss
            RunUntilLoad("SettlementScene");
            Assert.Equal(new[] { 3, 0, 1, 1, 2 }, new[] { JudgeGrade.TotalEx, JudgeGrade.TotalExact, JudgeGrade.TotalGreat, JudgeGrade.TotalRight, JudgeGrade.TotalMiss });
        }

        [Fact]
        public void SlantedSubIsLostWhenTheFingerDoesNotFollow()
        {
            player = StartPlay<UII_SongPlayer>("UII_PlayingScene");
            while (player.PlayTicks < 2 * Second) Engine.Frame();
            var longNote = Object.FindObjectsOfType<UII_LongNoteScript>().Select(s => s.longNote).Single(n => n != null);
            TouchAt(player, 3 * Second + OnTime, 400, 1.2f);            // held still while the first sub moves to track 3
            Assert.Equal(0, longNote.KnockGrade);
            // Sub grades follow SubList order: the slanted first sub, then the second.
            Assert.Equal(new[] { 1, 4 }, longNote.SubList.Select(s => s.KnockGrade));
        }

        [Fact]
        public void PauseStopsClockMovieAndGlowAndResumeGoesOn()
        {
            player = StartPlay<UII_SongPlayer>("UII_PlayingScene");
            var movie = Object.FindObjectOfType<CriManaMovieController>().player;
            var glow = Object.FindObjectOfType<GlowEffect>();
            while (!player.pauseButton.enabled) Engine.Frame();
            Run("key Escape");
            long paused = player.PlayTicks;
            Run("wait 3");
            Assert.Equal(paused, player.PlayTicks);
            // Pausing also stops the movie and turns the glow off, and resuming restores both.
            Assert.True(movie.paused);
            Assert.False(glow.enabled);
            Run("key Escape", "wait 1");
            Assert.True(player.PlayTicks > paused + Second / 2);
            Assert.False(movie.paused);
            Assert.True(glow.enabled);
            Run("wait 3", "key Escape", "key jb3", "wait 5");
            Assert.Equal(2, Engine.LoadedScenes.Count(s => s == "UII_PlayingScene"));
        }

        [Fact]
        public void QuitWhilePausedGoesToSongSelect()
        {
            player = StartPlay<UII_SongPlayer>("UII_PlayingScene");
            while (!player.pauseButton.enabled) Engine.Frame();
            Run("key jStart", "key jb2");
            RunUntilLoad("SelectSongScene", 600);
        }

        [Fact]
        public void FilterAndPvSettingsHoldOnlyWhenThisSkinIsChosen()
        {
            // Each line is a tab-separated key and value; ChooseSceneSetting 9 marks this skin as
            // chosen, and the UII_ keys hold its filter and PV values.
            PlayerPrefs.SetString("AdvSceneSettingString", "ChooseSceneSetting\t9\nUII_filterRbgSetting\t4\nUII_pvSetting\t1\n");
            // With 9 the two UII_ values apply; with 0 they are ignored and the defaults hold.
            foreach (var chosen in new[] { 9, 0 })
            {
                AdvSettingScript.ChooseSceneInt = chosen;
                // ChooseSceneInt is static, so it is reset even when Start throws, or it would
                // carry into later tests.
                try { Start("UII_PlayingScene"); }
                finally { AdvSettingScript.ChooseSceneInt = 0; }
                player = Object.FindObjectOfType<UII_SongPlayer>();
                while (player.PlayTicks < 0) Engine.Frame();    // the entry has started the glow
                // The saved filter turns the glow off, and the saved PV setting keeps the movie
                // paused.
                Assert.Equal(chosen == 0, Object.FindObjectOfType<GlowEffect>().enabled);
                Assert.Equal(chosen != 0, Object.FindObjectOfType<CriManaMovieController>().player.paused);
            }
        }

        [Fact]
        public void SongOfThisSkinOpensItOnlyWithJapan01()
        {
            // The third field names this skin's scene.
            var core = SongInfoCore.Create(new[] { "01_1", "lalala", "UII_PlayingScene", "lalala_hard", "14", "0", "1,5,10", "", "", "", "" }, false);
            // Without JAPAN01 among the purchases, the song falls back to UIA_PlayingScene.
            Assert.Equal("UIA_PlayingScene", AdvSettingScript.GetPlaySceneName(core));
            UserMemory.AddPurchaseId("JAPAN01");
            Assert.Equal("UII_PlayingScene", AdvSettingScript.GetPlaySceneName(core));
        }
    }
}
