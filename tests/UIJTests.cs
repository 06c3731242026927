using System.Linq;
using BMSLib;
using Musync.Player;
using UnityEngine;
using Xunit;

namespace Musync.Tests
{
    // The default chart of UIJ (colorfuldays, hard): notes at 1 s (left), 1.5 s (right), 2 s (left), 2.5 s (right), a long
    // note on track 2 from 3 s to 4 s whose second sub slants to track 3, notes at 5 s (right) and 5.5 s (left); 14 s long.
    // Its stage commands: call lights on, switched off from 3 s to 4 s; call bangs smooth, strong from 2 s to 3 s on.
    public class UIJTests : Play
    {
        UIJ_SongPlayer player;

        // The listeners of an earlier test's scene, which left without the player's clean-up.
        public UIJTests() { PlaySceneEvent.ClearAllEvent(); }

        [Fact]
        public void ChartPlaysToTheEndWithTheTouchesCounted()
        {
            player = StartPlay<UIJ_SongPlayer>("UIJ_PlayingScene");
            TouchAt(player, Second + OnTime, 400);                      // EX
            Assert.False(Object.FindObjectOfType<UIJ_EnterScript>().blackScreen.enabled);  // the entry's movie has ended
            TouchAt(player, Second * 3 / 2 + OnTime + 700000, 1500);    // Great (70 ms late)
            TouchAt(player, 2 * Second + OnTime + 1100000, 400);        // Right (110 ms late); the 2.5 s note passes: Miss
            TouchAt(player, 3 * Second + OnTime, 400, 1.2f);            // long note held to its end: EX
            TouchAt(player, 5 * Second + OnTime, 1500);                 // EX; the 5.5 s note passes: Miss
            RunUntilLoad("SettlementScene");
            Assert.Equal(new[] { 3, 0, 1, 1, 2 }, new[] { JudgeGrade.TotalEx, JudgeGrade.TotalExact, JudgeGrade.TotalGreat, JudgeGrade.TotalRight, JudgeGrade.TotalMiss });
        }

        [Fact]
        public void StageFollowsTheChartCommands()
        {
            player = StartPlay<UIJ_SongPlayer>("UIJ_PlayingScene");
            var light = Object.FindObjectsOfType<SpriteRenderer>().First(r => r.name == "_CallBangSpriteRenders[0]");
            var shoulder = Object.FindObjectOfType<UIJ_CallBang>().Shoulder;
            // Returns the largest shoulder tilt, in degrees either way, seen after from and before
            // to.
            float Swing(long from, long to)
            {
                float most = 0;
                for (; player.PlayTicks < to; Engine.Frame())
                    if (player.PlayTicks > from) most = Mathf.Max(most, Mathf.Min(shoulder.localEulerAngles.z, 360 - shoulder.localEulerAngles.z));
                return most;
            }
            // Before 2 s the call bangs sway smoothly, with a small but nonzero tilt.
            Assert.InRange(Swing(0, 2 * Second), 1, 20);                // smooth
            // At 2 s the call light is still on.
            Assert.Equal(1, light.color.a);
            // Measuring from 3 s leaves the switch to strong, which starts at 2 s, behind.
            Assert.InRange(Swing(3 * Second, 5 * Second), 40, 80);      // strong
            while (player.PlayTicks < 5 * Second + Frame) Engine.Frame();
            Assert.Equal(0, light.color.a);                             // faded out within 2 s of 3 s
        }

        [Fact]
        public void PauseHasNoResumeKeyAndItsButtonsResumeAndRetry()
        {
            player = StartPlay<UIJ_SongPlayer>("UIJ_PlayingScene");
            while (!player.pauseButton.enabled) Engine.Frame();
            Run("key Escape");
            long paused = player.PlayTicks;
            // A second Escape does not resume: the clock stays put and the pause screen stays up.
            Run("wait 1", "key Escape", "wait 1");
            Assert.Equal(paused, player.PlayTicks);
            Assert.True(player.pauseBgImage.gameObject.activeSelf);
            // Only the on-screen buttons leave the pause.
            Run("click UIJ_SongPlayer.PlayResume", "wait 1");
            Assert.True(player.PlayTicks > paused + Second / 2);
            Assert.False(player.pauseBgImage.gameObject.activeSelf);
            Run("click UIJ_SongPlayer.Restart", "wait 5");
            Assert.Equal(2, Engine.LoadedScenes.Count(s => s == "UIJ_PlayingScene"));
        }

        [Fact]
        public void QuitWhilePausedGoesToSongSelect()
        {
            player = StartPlay<UIJ_SongPlayer>("UIJ_PlayingScene");
            while (!player.pauseButton.enabled) Engine.Frame();
            // Escape pauses, and the back button on the pause screen quits to song select.
            Run("key Escape", "click UIJ_SongPlayer.BackToSelectScene");
            RunUntilLoad("SelectSongScene", 600);
        }

        [Fact]
        public void CallBangAndColorSettingsHoldOnlyWhenThisSkinIsChosen()
        {
            // ChooseSceneSetting 10 marks this skin as chosen, and the UIJ_ keys hold its call
            // bang and colour values.
            PlayerPrefs.SetString("AdvSceneSettingString", "ChooseSceneSetting\t10\nUIJ_CallBangState\t6\nUIJ_ColorSetting\t2\n");
            foreach (var chosen in new[] { 10, 0 })
            {
                AdvSettingScript.ChooseSceneInt = chosen;
                try { Start("UIJ_PlayingScene"); }
                finally { AdvSettingScript.ChooseSceneInt = 0; }
                player = Object.FindObjectOfType<UIJ_SongPlayer>();
                // These are collected before the wait below because FindObjectsOfType returns only
                // active objects; a call bang already switched off would be left out, and All
                // would pass on the rest.
                var callBangs = Object.FindObjectsOfType<UIJ_CallBang>();
                var bg = Object.FindObjectOfType<UIJ_AnimatorColorManager>().BG;
                while (player.PlayTicks < 0) Engine.Frame();
                Assert.Equal(chosen == 0, callBangs.All(c => c.gameObject.activeSelf));        // 关: off
                Assert.Equal(chosen == 0 ? 1 : 0.5f, bg.color.g);                              // 红: red, else the colour cycle
                // The loop starts the scene twice without the player's clean-up, so the first
                // run's listeners are dropped before the second.
                PlaySceneEvent.ClearAllEvent();
            }
        }

        [Fact]
        public void SongOfThisSkinOpensItOnlyWithStage01()
        {
            // This is the same song row as for UII, with this skin's scene in the third field.
            var core = SongInfoCore.Create(new[] { "01_1", "colorfuldays", "UIJ_PlayingScene", "colorfuldays_hard", "14", "0", "1,5,10", "", "", "", "" }, false);
            // Without STAGE01 among the purchases, the song falls back to UIC_PlayingScene.
            Assert.Equal("UIC_PlayingScene", AdvSettingScript.GetPlaySceneName(core));
            UserMemory.AddPurchaseId("STAGE01");
            Assert.Equal("UIJ_PlayingScene", AdvSettingScript.GetPlaySceneName(core));
        }
    }
}
