using System.Linq;
using BMSLib;
using Musync.Player;
using UnityEngine;
using Xunit;

namespace Musync.Tests
{
    // The default chart of UIH (cmb, hard): notes at 1 s (left), 1.5 s (right), 2 s (left), 2.5 s (right), a long
    // note on track 2 from 3 s to 4 s with two subs, notes at 5 s (right) and 5.5 s (left); 14 s long.
    public class UIHTests : Play
    {
        UIH_SongPlayer player;


        [Fact]
        public void ChartPlaysToTheEndWithTheTouchesCounted()
        {
            player = StartPlay<UIH_SongPlayer>("UIH_PlayingScene");
            TouchAt(player, Second + OnTime, 400);                      // EX
            TouchAt(player, Second * 3 / 2 + OnTime + 700000, 1500);    // Great (70 ms late)
            TouchAt(player, 2 * Second + OnTime + 1100000, 400);        // Right (110 ms late); the 2.5 s note passes: Miss
            TouchAt(player, 3 * Second + OnTime, 400, 1.2f);            // long note held to its end: EX
            TouchAt(player, 5 * Second + OnTime, 1500);                 // EX; the 5.5 s note passes: Miss
            RunUntilLoad("SettlementScene");
            // Order is Ex, Exact, Great, Right, Miss: Ex from 1 s, 3 s and 5 s, and Miss from the
            // untouched 2.5 s and 5.5 s notes.
            Assert.Equal(new[] { 3, 0, 1, 1, 2 }, new[] { JudgeGrade.TotalEx, JudgeGrade.TotalExact, JudgeGrade.TotalGreat, JudgeGrade.TotalRight, JudgeGrade.TotalMiss });
        }

        [Fact]
        public void TouchJudgesOnlyItsHalfOfTheScreen()
        {
            player = StartPlay<UIH_SongPlayer>("UIH_PlayingScene");
            TouchAt(player, Second + OnTime, 1500);                     // the right half's next note is 0.5 s away: ignored
            // Neither the ignored right touch nor the waiting left note has been judged yet.
            Assert.Equal(0, JudgeGrade.TotalEx + JudgeGrade.TotalMiss);
            Commands.Touch(400, 500, 1, 400, 500);              // the left half's note at 1 s, two frames late
            Assert.Equal(1, JudgeGrade.TotalExact);
        }

        [Fact]
        public void LongNoteLiftedEarlyMissesItsLaterSub()
        {
            player = StartPlay<UIH_SongPlayer>("UIH_PlayingScene");
            TouchAt(player, 3 * Second + OnTime, 400, 0.3f);            // lifted before the second sub at 3.5 s
            // Single requires that exactly one long note script holds a note at this point.
            var longNote = UnityEngine.Object.FindObjectsOfType<UIH_LongNoteScript>().Select(s => s.longNote).Single(n => n != null);
            while (player.PlayTicks < 5 * Second) Engine.Frame();
            Assert.Equal(0, longNote.KnockGrade);
            Assert.False(longNote.Knocking);
            // Only the first sub, reached while the finger was still down, counts as knocked.
            Assert.Equal(new[] { true, false }, longNote.SubList.Select(s => s.Knocked));
        }

        [Fact]
        public void PauseStopsTheClockAndResumeGoesOn()
        {
            player = StartPlay<UIH_SongPlayer>("UIH_PlayingScene");
            // Here Escape at 5.2 s is taken, and the clock stops.
            Run("wait 5.2", "key Escape");
            long paused = player.PlayTicks;
            Run("wait 3");
            Assert.Equal(paused, player.PlayTicks);
            // While the clock stands, no note can run out of its window as a Miss.
            Assert.Equal(0, JudgeGrade.TotalMiss);
            // Escape also resumes.
            Run("key Escape", "wait 1");
            Assert.True(player.PlayTicks > paused + Second / 2);
            Run("wait 2.5", "key Escape", "key jb3", "wait 5");
            Assert.Equal(2, Engine.LoadedScenes.Count(s => s == "UIH_PlayingScene"));
        }

        [Fact]
        public void QuitWhilePausedGoesToSongSelect()
        {
            player = StartPlay<UIH_SongPlayer>("UIH_PlayingScene");
            // jStart pauses as Escape does, and jb2 then quits from the pause.
            Run("wait 5.2", "key jStart", "key jb2");
            RunUntilLoad("SelectSongScene", 600);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void MetronomeFigureShowsOnlyWhenOwned(bool owned)
        {
            // Choosing the metronome is not enough: the figure shows only if JPQ01 is also among
            // the purchases.
            PlayerPrefs.SetString("MetronomeSquipment", "JPQ01");
            if (owned) UserMemory.AddPurchaseId("JPQ01");
            player = StartPlay<UIH_SongPlayer>("UIH_PlayingScene");
            // By tick 0 the figure has been set up or left out.
            RunTo(player, 0);
            var figure = GameObject.Find("metronomePeople");
            Assert.Equal(owned, figure != null && figure.GetComponent<MetronomePeopleScript>().metronomeImage.sprite != null);
        }
    }
}
