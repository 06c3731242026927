using System.Linq;
using BMSLib;
using Musync.Player;
using UnityEngine;
using Xunit;

namespace Musync.Tests
{
    // The default chart of UIG (keepYourPassion, hard): notes at 1 s (left), 1.5 s (right), 2 s (left), 2.5 s (right),
    // a long note on track 3 from 3 s to 4 s with two subs, notes at 5 s (right) and 5.5 s (left), the weather keys;
    // 14 s long.
    public class UIGTests : Play
    {
        /// <summary>
        /// The five touches cover every grade from Ex to Miss, and the untouched 2.5 s and 5.5 s
        /// notes add the Misses.
        /// </summary>
        [Fact]
        public void ChartPlaysToTheEndWithTheTouchesCounted()
        {
            var player = StartPlay<UIG_SongPlayer>("UIG_PlayingScene");
            TouchAt(player, Second + OnTime, 400);                       // EX
            TouchAt(player, Second * 3 / 2 + OnTime + 450000, 1500);     // Exact (45 ms late)
            TouchAt(player, 2 * Second + OnTime - 1200000, 400);         // Right (120 ms early); the 2.5 s note passes: Miss
            TouchAt(player, 3 * Second + OnTime, 400, 1.2f);             // long note held to its end: EX
            TouchAt(player, 5 * Second + OnTime + 800000, 1500);         // Great (80 ms late); the 5.5 s note passes: Miss
            RunUntilLoad("SettlementScene");
            // Order is Ex, Exact, Great, Right, Miss: Ex from 1 s and 3 s, Exact from 1.5 s, Great
            // from 5 s, Right from 2 s, and Miss from the untouched 2.5 s and 5.5 s notes.
            Assert.Equal(new[] { 2, 1, 1, 1, 2 }, new[] { JudgeGrade.TotalEx, JudgeGrade.TotalExact, JudgeGrade.TotalGreat, JudgeGrade.TotalRight, JudgeGrade.TotalMiss });
            Assert.Equal(0.5f, player.glowEffect.glowTint.r, 2);       // the chart's ChangeColor weather ran
        }

        [Fact]
        public void FactoryKeysPauseResumeAndRetry()
        {
            var player = StartPlay<UIG_SongPlayer>("UIG_PlayingScene");
            // Escape halfway through the fade is not taken, so time still runs at full scale.
            Run("wait 5.5", "key Escape");                                // the pause button fades in from 5 s to 6 s
            Assert.Equal(1f, Time.timeScale);
            // At 6.2 s the button has fully faded in, so this Escape pauses.
            Run("wait 0.7", "key Escape");
            long paused = player.PlayTicks;
            Run("wait 3");
            Assert.Equal(paused, player.PlayTicks);
            // jStart resumes a paused game here, as Escape would.
            Run("key jStart", "wait 1");
            // After one second of running, the clock must have moved on by more than half a
            // second.
            Assert.True(player.PlayTicks > paused + Second / 2);
            // Escape pauses again and jb3 restarts, so the scene counts as loaded twice.
            Run("wait 2.5", "key Escape", "key jb3", "wait 5");
            Assert.Equal(2, Engine.LoadedScenes.Count(s => s == "UIG_PlayingScene"));
        }
    }
}
