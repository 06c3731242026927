using BMSLib;
using Musync.Player;
using UnityEngine;
using Xunit;

namespace Musync.Tests
{
    // UIB's default chart (theFourSeasons, hard) has UIH's notes: 1 s (left), 1.5 s (right), 2 s (left), 2.5 s
    // (right), a long note on track 2 from 3 s to 4 s with two subs, 5 s (right), 5.5 s (left). It opens at dawn and
    // turns to night from 7 s to 9 s; 14 s long. A touch 42 ms after a note's time lands on it.
    public class UIBTests : Play
    {
        UIB_SongPlayer player;

        [Fact]
        public void ChartPlaysToTheEndWithTheTouchesCounted()
        {
            player = StartPlay<UIB_SongPlayer>("UIB_PlayingScene");
            TouchAt(player, Second + OnTime + 400000, 400);             // Exact (40 ms late)
            TouchAt(player, Second * 3 / 2 + OnTime, 1500);             // EX
            TouchAt(player, 2 * Second + OnTime - 800000, 400);         // Great (80 ms early); 2.5 s passes: Miss
            TouchAt(player, 3 * Second + OnTime, 400, 1.2f);            // long note held to its end: EX
            TouchAt(player, 5 * Second + OnTime + 1200000, 1500);       // Right (120 ms late); 5.5 s passes: Miss
            RunUntilLoad("SettlementScene");
            Assert.Equal(new[] { 2, 1, 1, 1, 2 }, new[] { JudgeGrade.TotalEx, JudgeGrade.TotalExact, JudgeGrade.TotalGreat, JudgeGrade.TotalRight, JudgeGrade.TotalMiss });
        }

        [Fact]
        public void ChartWeatherTurnsTheSeason()
        {
            player = StartPlay<UIB_SongPlayer>("UIB_PlayingScene");
            var weather = player.weatherController;
            Assert.Equal(weather.bgStore[1], weather.bgSpriteRenderer.sprite);    // DefaultWeatherUIB dawn
            RunTo(player, 6 * Second + Second / 2);
            Assert.Equal(weather.bgStore[4], weather.bgSpriteRenderer.sprite);    // WeatherBg at 5-6 s
            // 9.5 s is past the 7-9 s turn to night, so the season index, the background and the
            // touch area all read 2.
            RunTo(player, 9 * Second + Second / 2);
            Assert.Equal(2, weather.currentSeasonIndex);
            Assert.Equal(weather.bgStore[2], weather.bgSpriteRenderer.sprite);
            Assert.Equal(weather.touchAreaSpriteStore[2], weather.touchAreaSpriteRenderer.sprite);
        }

        [Fact]
        public void SceneSettingsReplaceTheChartWeatherAndHideTheClouds()
        {
            // ChooseSceneInt 2 picks this skin, so its settings replace the chart's weather even
            // though the string's ChooseSceneSetting is 0.
            AdvSettingScript.ChooseSceneInt = 2;
            try
            {
                PlayerPrefs.SetString("AdvSceneSettingString", "ChooseSceneSetting\t0\nUIB_weatherSetting\t3\nUIB_cloudSetting\t1\n");
                Start("UIB_PlayingScene");
                player = Object.FindObjectOfType<UIB_SongPlayer>();
                var weather = player.weatherController;
                // Runs to 9.5 s, where the chart's night would show if its weather ran.
                RunTo(player, 9 * Second + Second / 2);
                Assert.Equal(3, weather.currentSeasonIndex);                          // star, and no night at 7 s
                Assert.Equal(weather.bgStore[3], weather.bgSpriteRenderer.sprite);
                Assert.DoesNotContain("cloudPrefabs", Commands.Screen());
            }
            finally { AdvSettingScript.ChooseSceneInt = 0; }
        }

        [Fact]
        public void PauseKeyShowsThePausePanelAndEscapeGoesOn()
        {
            player = StartPlay<UIB_SongPlayer>("UIB_PlayingScene");
            // The Pause key at 6.2 s must bring up the panel within two seconds.
            Run("wait 6.2", "key Pause", "wait 2");
            long paused = player.PlayTicks;
            Assert.Contains("pauseBgImage", Commands.Screen());
            Run("key Escape", "wait 1");
            Assert.DoesNotContain("pauseBgImage", Commands.Screen());
            // Escape resumes at once: one second of frames moves the clock 0.9 to 1.1 s.
            Assert.InRange(player.PlayTicks - paused, Second * 9 / 10, Second * 11 / 10);
        }
    }
}
