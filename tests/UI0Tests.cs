using System.Linq;
using BMSLib;
using Musync.Player;
using UnityEngine;
using Xunit;

namespace Musync.Tests
{
    // The default chart of UI0 (ql, hard; six buttons, tracks 2-7, button jb(t-1) for track t): notes at 1 s (track 2,
    // left), 1.5 s (6, right), 2 s (3, left), 2.5 s (7, right), a long note on track 4 from 3 s to 4 s (no subs in
    // this skin), notes at 5 s (5, right) and 5.5 s (3, left); 14 s long.
    public class UI0Tests : Play
    {
        UI0_SongPlayer player;

        /// <summary>
        /// Steps frames until one more frame would reach ticks, then presses. Ticks are 100 ns, so
        /// 700000 is 70 ms.
        /// </summary>
        void PressAt(long ticks, string button)
        {
            while (player.PlayTicks + Frame < ticks) Engine.Frame();
            Run("key " + button);
        }

        [Fact]
        public void ChartPlaysToTheEndWithTheTouchesAndButtonsCounted()
        {
            player = StartPlay<UI0_SongPlayer>("UI0_PlayingScene");
            TouchAt(player, Second + OnTime, 400);                      // EX
            PressAt(Second * 3 / 2 + OnTime + 700000, "jb5");           // Great (70 ms late)
            TouchAt(player, 2 * Second + OnTime + 1100000, 400);        // Right (110 ms late); the 2.5 s note passes: Miss
            TouchAt(player, 3 * Second + OnTime, 400, 1.2f);            // long note held to its end: EX
            PressAt(5 * Second + OnTime, "jb4");                        // EX; the 5.5 s note passes: Miss
            RunUntilLoad("SettlementScene");
            Assert.Equal(new[] { 3, 0, 1, 1, 2 }, new[] { JudgeGrade.TotalEx, JudgeGrade.TotalExact, JudgeGrade.TotalGreat, JudgeGrade.TotalRight, JudgeGrade.TotalMiss });
            // After a miss this skin counts a combo from the fifth hit on: the long note's head, 7 hold ticks (a
            // quarter beat each) and tail, then the 5 s note make 10.
            Assert.Equal(10, player.comboScript.GetMaxCombo());
        }

        [Fact]
        public void FourButtonLayoutMovesTheRightTracksInward()
        {
            // ButtonNumber is a static user setting; the finally puts back six so later tests get
            // the six-button layout.
            UserMemory.ButtonNumber = 4;
            try
            {
                player = StartPlay<UI0_SongPlayer>("UI0_PlayingScene");
                PressAt(Second * 5 / 2 + OnTime, "jb6");                // track 7 holds no note now
                Assert.Equal(0, JudgeGrade.TotalEx);
                // Pressed right after, still within the 2.5 s note's window, so it counts as EX.
                Run("key jb5");                                         // the 2.5 s note, moved to track 6
                Assert.Equal(1, JudgeGrade.TotalEx);
                // InsertTime after 2 s leaves out the 1.5 s note already on track 6; Single fails
                // if any other note matches.
                var note = Object.FindObjectsOfType<UI0_NoteScript>().Single(n => n.note != null && n.note.Track == 6 && n.note.InsertTime > Second * 2);
                Assert.Equal(new[] { "note4T", "noteSprites[7]" }, new[] { note.name, note.noteRenderer.sprite.name });
            }
            finally
            {
                UserMemory.ButtonNumber = 6;
            }
        }

        // jb2 is track 3's button in play and the quit key while paused: paused as the 5.5 s note on track 3 comes
        // within reach, it quits and judges nothing.
        [Fact]
        public void PausedTrackButtonQuitsWithoutJudging()
        {
            player = StartPlay<UI0_SongPlayer>("UI0_PlayingScene");
            Run("wait 7.45", "key jStart");
            // Pausing must freeze PlayTicks through a whole second of frames.
            long paused = player.PlayTicks;
            Run("wait 1", "key jb2");
            Assert.Equal(paused, player.PlayTicks);
            RunUntilLoad("SelectSongScene", 600);
            // Misses may still be counted; only the hit grades must stay at zero.
            Assert.Equal(0, JudgeGrade.TotalEx + JudgeGrade.TotalExact + JudgeGrade.TotalGreat + JudgeGrade.TotalRight);
        }
    }
}
