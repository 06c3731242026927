using System.Linq;
using BMSLib;
using Musync.Player;
using UnityEngine;
using Xunit;

namespace Musync.Tests
{
    // The default chart of UIC (pinklemon, hard): notes at 1 s (left), 1.5 s (right), 2 s (left), 2.5 s (right), a
    // long note on track 2 from 3 s to 4 s whose first sub slants to track 3, notes at 5 s (right) and 5.5 s (left);
    // the noon curtain is down from the start, the night curtain falls at 6 s; 14 s long.
    public class UICTests : Play
    {
        UIC_SongPlayer player;

        LongNote HeldLongNote()
        {
            // Single throws unless exactly one long-note script still holds a note, so this is
            // called right after the hold.
            return Object.FindObjectsOfType<UIC_LongNoteScript>().Select(s => s.longNote).Single(n => n != null);
        }

        [Fact]
        public void ChartPlaysToTheEndWithTheTouchesCounted()
        {
            player = StartPlay<UIC_SongPlayer>("UIC_PlayingScene");
            TouchAt(player, Second + OnTime, 400);                      // EX
            TouchAt(player, Second * 3 / 2 + OnTime + 700000, 1500);    // Great (70 ms late)
            // Read after the 1.5 s touch, once the chart's 1 s to 1.5 s ReverseColor has finished.
            Assert.Equal(1f, player.ReverseMat.GetFloat("_RevValue")); // the chart's ReverseColor from 1 s to 1.5 s ran
            TouchAt(player, 2 * Second + OnTime + 1100000, 400);        // Right (110 ms late); the 2.5 s note passes: Miss
            TouchAt(player, 3 * Second + OnTime, 400, 1.2f, 700);       // long note held to its end, following its slant: EX
            var longNote = HeldLongNote();
            Run("key Escape");                                          // the factory's keys pause and resume
            long paused = player.PlayTicks;
            Run("wait 1");
            Assert.Equal(paused, player.PlayTicks);
            // Escape again resumes; the clock must not have moved while paused.
            Run("key Escape");
            TouchAt(player, 5 * Second + OnTime, 1500);                 // EX; the 5.5 s note passes: Miss
            RunUntilLoad("SettlementScene");
            Assert.Equal(new[] { 3, 0, 1, 1, 2 }, new[] { JudgeGrade.TotalEx, JudgeGrade.TotalExact, JudgeGrade.TotalGreat, JudgeGrade.TotalRight, JudgeGrade.TotalMiss });
            // Both subs are read from the note taken before the pause; following the slant gives
            // each grade 1.
            Assert.Equal(new[] { 1, 1 }, longNote.SubList.Select(s => s.KnockGrade));
        }

        [Fact]
        public void SlantedSubIsLostWhenTheFingerDoesNotFollow()
        {
            player = StartPlay<UIC_SongPlayer>("UIC_PlayingScene");
            TouchAt(player, 3 * Second + OnTime, 400, 1.2f);            // held still while the first sub moves to track 3
            var longNote = HeldLongNote();
            Assert.Equal(0, longNote.KnockGrade);
            // Not following, the head grades 0 and the subs 1 and 4, against 1 and 1 when the
            // finger follows.
            Assert.Equal(new[] { 1, 4 }, longNote.SubList.Select(s => s.KnockGrade));
        }

        [Fact]
        public void FactoryKeysRetryAndQuitWhilePaused()
        {
            player = StartPlay<UIC_SongPlayer>("UIC_PlayingScene");
            while (!player.pauseButton.enabled) Engine.Frame();
            // Home pauses and jb3 retries, so the scene loads twice.
            Run("key Home", "key jb3", "wait 5");
            Assert.Equal(2, Engine.LoadedScenes.Count(s => s == "UIC_PlayingScene"));
            // The retry makes a new player, so it is found again.
            player = Object.FindObjectOfType<UIC_SongPlayer>();
            while (!player.pauseButton.enabled) Engine.Frame();
            // This time jStart pauses and jb2 quits.
            Run("key jStart", "key jb2");
            RunUntilLoad("SelectSongScene", 600);
        }

        // The chart's curtains and the sea animals, unless UIC is the chosen scene (ChooseSceneInt 3): then its
        // settings put the night curtain down for the whole song and keep the animals away.
        [Theory]
        [InlineData(0)]
        [InlineData(3)]
        public void CurtainAndAnimalSettingsHoldOnlyWhenThisSkinIsChosen(int chosen)
        {
            // The string's ChooseSceneSetting is 0 in both cases; ChooseSceneInt alone decides
            // whether these settings hold.
            PlayerPrefs.SetString("AdvSceneSettingString", "ChooseSceneSetting\t0\nUIC_curtainSetting\t1\nUIC_animalSetting\t1\n");
            AdvSettingScript.ChooseSceneInt = chosen;
            // The skin reads ChooseSceneInt while starting, so resetting it right after Start
            // leaves this run as chosen.
            try { Start("UIC_PlayingScene"); }
            finally { AdvSettingScript.ChooseSceneInt = 0; }
            player = Object.FindObjectOfType<UIC_SongPlayer>();
            var curtains = player.curtainController.curtains;
            while (player.PlayTicks < 5 * Second) Engine.Frame();
            // At 5 s the chart has the noon curtain down; the settings show only the night
            // curtain.
            Assert.Equal(new[] { chosen == 0, chosen != 0 }, curtains.Select(c => c.gameObject.activeSelf));
            Assert.Equal(chosen == 0, Object.FindObjectsOfType<UIC_OceanWaveAnimalScript>().Any());
            while (player.PlayTicks < 12 * Second) Engine.Frame();
            // By 12 s both runs show the night curtain, but only the chart's fall at 6 s runs its
            // animator.
            Assert.Equal(new[] { false, true }, curtains.Select(c => c.gameObject.activeSelf));
            Assert.Equal(chosen == 0 ? "Playng State" : "", curtains[1].animator.state);
        }
    }
}
