using System.Linq;
using BMSLib;
using Musync.Player;
using UnityEngine;
using Xunit;

namespace Musync.Tests
{
    // The default chart of UIE (rpg, hard): notes at 1 s (left), 1.5 s (right), 2 s (left), 2.5 s (right), a long
    // note on track 2 from 3 s to 4 s whose first sub slides to track 3, notes at 5 s (right) and 5.5 s (left);
    // the chief's fire is off, on from 4 s (shown from the kitchen's next 8 s loop); 14 s long.
    public class UIETests : Play
    {
        UIE_SongPlayer player;

        UIE_LongNoteScript LongNote()
        {
            // Single throws unless exactly one script still holds a long note.
            return Object.FindObjectsOfType<UIE_LongNoteScript>().Single(s => s.longNote != null);
        }

        [Fact]
        public void ChartPlaysToTheEndWithTheTouchesCounted()
        {
            player = StartPlay<UIE_SongPlayer>("UIE_PlayingScene");
            TouchAt(player, Second + OnTime, 400);                      // EX
            TouchAt(player, Second * 3 / 2 + OnTime + 700000, 1500);    // Great (70 ms late)
            TouchAt(player, 2 * Second + OnTime + 1100000, 400);        // Right (110 ms late); the 2.5 s note passes: Miss
            TouchAt(player, 3 * Second + OnTime, 400, 1.2f, 700);       // long note held to its end, following its slide: EX
            var longNote = LongNote().longNote;
            Run("key Escape");                                                  // pause: the clock stands until jStart
            long paused = player.PlayTicks;
            Run("wait 1");
            Assert.Equal(paused, player.PlayTicks);
            Run("key jStart");
            TouchAt(player, 5 * Second + OnTime, 1500);                 // EX; the 5.5 s note passes: Miss
            RunUntilLoad("SettlementScene");
            Assert.Equal(new[] { 3, 0, 1, 1, 2 }, new[] { JudgeGrade.TotalEx, JudgeGrade.TotalExact, JudgeGrade.TotalGreat, JudgeGrade.TotalRight, JudgeGrade.TotalMiss });
            Assert.Equal(new[] { 1, 1 }, longNote.SubList.Select(s => s.KnockGrade));
        }

        [Fact]
        public void FingerThatDoesNotFollowTheSlideLosesTheNextSub()
        {
            player = StartPlay<UIE_SongPlayer>("UIE_PlayingScene");
            TouchAt(player, 3 * Second + OnTime, 400, 1.2f);            // held still while the first sub slides right
            var longNote = LongNote().longNote;
            // When the finger stays behind the slide, the head grades 0 and the subs 1 then 4.
            Assert.Equal(0, longNote.KnockGrade);
            Assert.Equal(new[] { 1, 4 }, longNote.SubList.Select(s => s.KnockGrade));
        }

        [Fact]
        public void ChartsChiefClimaxLightsTheFireAtTheKitchensNextLoop()
        {
            player = StartPlay<UIE_SongPlayer>("UIE_PlayingScene");
            var chefs = Object.FindObjectOfType<UIE_BackgroundPeopleScript>();
            while (player.PlayTicks < 79 * Second / 10) Engine.Frame();
            Assert.StartsWith("leftNorSprites", chefs.leftChefRenderer.sprite.name);
            Run("wait 0.2");
            Assert.StartsWith("leftMaxSprites", chefs.leftChefRenderer.sprite.name);
        }

        [Fact]
        public void SkinSettingsReplaceTheChartsCommands()
        {
            // ChooseSceneInt 5 picks this skin. Kitchen setting 0 keeps the fire out past 8 s, and
            // move setting 1 is checked through GetUIELookScale1(5000).
            AdvSettingScript.ChooseSceneInt = 5;
            try
            {
                PlayerPrefs.SetString("AdvSceneSettingString", "ChooseSceneSetting\t0\nUIE_kitchenSetting\t0\nUIE_moveSetting\t1\n");
                Start("UIE_PlayingScene");
            }
            finally { AdvSettingScript.ChooseSceneInt = 0; }
            player = Object.FindObjectOfType<UIE_SongPlayer>();
            var chefs = Object.FindObjectOfType<UIE_BackgroundPeopleScript>();
            while (player.PlayTicks < 82 * Second / 10) Engine.Frame();
            // 8.2 s is past the loop where the chart's fire would show, yet the chef stays normal.
            Assert.StartsWith("leftNorSprites", chefs.leftChefRenderer.sprite.name);
            Assert.Equal(200, player.GetUIELookScale1(5000));
        }
    }
}
