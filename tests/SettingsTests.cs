using System;
using System.IO;
using System.Linq;
using BMSLib;
using Musync.Player;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Musync.Tests
{
    // The settings before a play, as a player sets them: the speed panel on a song of the list (2: cmb, a UIH song
    // whose easy chart has notes at 1 s (left), 2 s (right), a long note from 3 s to 4 s and 5 s (right); 3: blitzKreig,
    // UIA, the same notes), its advanced settings and the theme panel's little settings; then that song's play.
    public class SettingsTests : Play
    {
        SelectSongController select;

        /// <summary>
        /// The song index is written before the scene starts, so that the list opens centred on it.
        /// </summary>
        void OpenPanel(int songIndex)
        {
            PlayerPrefs.SetInt("SongIndex", songIndex);
            Start("SelectSongScene");
            OpenPanel();
        }

        void OpenPanel()
        {
            // A tap on the centre opens the speed panel for that song.
            Run("wait 1", "touch 960 540", "wait 1");
            select = Object.FindObjectOfType<SelectSongController>();
        }

        static void Load(string scene, string command)
        {
            // Cleared so that a scene loaded earlier in the test does not end the wait at once.
            Engine.LoadedScenes.Clear();
            Run(command);
            RunUntilLoad(scene, 600);
        }

        static T StartSong<T>(string scene) where T : Object
        {
            Load(scene, "click SelectSongController.StartSong");
            return Object.FindObjectOfType<T>();
        }

        // One press on a little setting's arrow: the button sets the step on its setting, then hands it over.
        static void Press(string setting, int step)
        {
            // The order matters. The arrow's step is set on the setting first, and only then is
            // the setting handed to SceneLittleSetting.
            Run("click " + setting + ".ChangeInt " + step, "click AdvSettingScript.SceneLittleSetting " + setting);
        }

        // The speed's two digits as the panel shows them.
        static string Speed(int units, int tenths) { return "images[6]: numberSprites[" + units + "]\n  images[7]: numberSprites[" + tenths + "]"; }

        // The first note's height over the judge line for each tick before its time, half a second before it.
        static float Rise(UIH_SongPlayer player)
        {
            // The first note is at 1 s, so at 0.5 s it is still rising. The slope is in world
            // units per tick, and only ratios of it are compared.
            RunTo(player, Second / 2);
            var note = Object.FindObjectsOfType<UIH_NoteScript>().Where(n => n.note != null).OrderBy(n => n.note.InsertTime).First();
            return (note.transform.position.y - player.DeadLine) / (note.note.InsertTime - player.PlayTicks);
        }

        [Fact]
        public void SpeedSetOnThePanelIsSavedAndMovesTheNextPlaysNotesFaster()
        {
            UserMemory.AddPurchaseId("UNIVERSE01");
            UserMemory.AddPurchaseId("0010");
            OpenPanel(2);
            Assert.Contains(Speed(5, 0), Commands.Screen());
            float slow = Rise(StartSong<UIH_SongPlayer>("UIH_PlayingScene"));
            Load("SelectSongScene", "click UIH_SongPlayer.BackToSelectScene");
            Run("wait 2");
            OpenPanel();
            // Nine steps of 0.5 from 5.0 give 9.5.
            for (int i = 0; i < 9; i++) Run("click SelectSpeedScript.ChangeSpeed 0.5");
            Assert.Contains(Speed(9, 5), Commands.Screen());
            float fast = Rise(StartSong<UIH_SongPlayer>("UIH_PlayingScene"));
            // 9.5 / 5.0 = 1.9, so the notes' speed scales with the panel's value.
            Assert.Equal(1.9f, fast / slow, 2);
            UserMemory.SwitchUserMemory();
            // The saved value is twice the shown speed: 9.5 is stored as 19.
            Assert.Equal(19, UserMemory.GetSpeedStall(100101));
        }

        [Fact]
        public void SpeedStaysWithinTheSongsLimits()
        {
            OpenPanel(2);
            // Nine steps down from 5.0 would give 0.5, but the panel stops at 1.0 and disables the
            // down button.
            for (int i = 0; i < 9; i++) Run("click SelectSpeedScript.ChangeSpeed -0.5");
            Assert.Contains(Speed(1, 0), Commands.Screen());
            Assert.False(select.selectSpeedScript.buttons[2].enabled);
            // A single +10 step is clamped to the 9.5 maximum. The up button turns off and the
            // down button turns back on.
            Run("click SelectSpeedScript.ChangeSpeed 10");
            Assert.Contains(Speed(9, 5), Commands.Screen());
            Assert.Equal(new[] { true, false }, new[] { select.selectSpeedScript.buttons[2].enabled, select.selectSpeedScript.buttons[3].enabled });
        }

        [Fact]
        public void AdvancedSettingsAreSavedAndThePlayHearsJudgesAndVibratesByThem()
        {
            UserMemory.AddPurchaseId("UNIVERSE01");
            UserMemory.AddPurchaseId("0010");
            OpenPanel(2);
            Run("click SelectSpeedScript.ChangeSoundHelper 1",          // off
                "click AdvSettingScript.EnterAdvSetting 1", "wait 1",
                "click AdvSettingScript.ChangeDisplayAdjustment 500",   // notes 50 ms later
                "click AdvSettingScript.ChangeJudgeCompensate 100",     // touches count 100 ms earlier
                "click AdvSettingScript.ChangeMissVibrationMode 1");
            var player = StartSong<UIH_SongPlayer>("UIH_PlayingScene");
            // Values are saved as written, e.g. 500 for the 50 ms display shift.
            Assert.Equal(new[] { 3, 500, 100, 1 }, new[] { "SoundHelper", "DisplayAdjustment", "JudgeCompensate", "MissVibrate" }.Select(k => PlayerPrefs.GetInt(k)));
            var log = new StringWriter();
            var stdout = Console.Out;
            Console.SetOut(log);
            try
            {
                TouchAt(player, Second + OnTime + 1500000, 400);        // 150 ms late: EX
                RunTo(player, 3 * Second);                               // the 2 s note passes
            }
            finally { Console.SetOut(stdout); }
            // The touched note scores EX, and the 2 s note, never touched, is the one Miss.
            Assert.Equal(new[] { 1, 1 }, new[] { JudgeGrade.TotalEx, JudgeGrade.TotalMiss });
            Assert.Contains("[Handheld] Vibrate", log.ToString());
            Assert.NotEqual("common_note", GameObject.Find("hitEffectAudioSourceCri").GetComponent<CriAtomSource>().cueName);  // no hit sound
        }

        [Fact]
        public void ChosenThemeWithItsOptionPlaysThatScene()
        {
            // Scene events are static. They are cleared on both sides so that other tests are not
            // affected.
            PlaySceneEvent.ClearAllEvent();
            UserMemory.AddPurchaseId("STAGE01");
            UserMemory.AddPurchaseId("0011");
            OpenPanel(3);
            Run("click AdvSettingScript.EnterAdvSetting 2", "wait 1", "click AdvSettingScript.EnterSceneSetting", "wait 1");
            Assert.Contains("texts[0]: \"Song default\"", Commands.Screen());
            for (int i = 0; i < 7; i++) Press("ChooseSceneSetting", 1);    // past House, Universe and Japan, not owned
            Press("UIJ_ColorSetting", 1);
            Press("UIJ_ColorSetting", 1);
            Assert.Contains("texts[0]: \"Stage\"", Commands.Screen());
            Assert.Contains("texts[0]: \"Red\"", Commands.Screen());
            Run("click AdvSettingScript.BackToAdv", "wait 1");
            var player = StartSong<UIJ_SongPlayer>("UIJ_PlayingScene");
            Assert.Contains("ChooseSceneSetting\t10\n", PlayerPrefs.GetString("AdvSceneSettingString"));
            var bg = Object.FindObjectOfType<UIJ_AnimatorColorManager>().BG;
            RunTo(player, 0);
            // Two presses on the colour setting give Red, which shows as (1, 0.5, 0.5) on the
            // background once the clock reaches 0.
            Assert.Equal(new[] { 1, 0.5f, 0.5f }, new[] { bg.color.r, bg.color.g, bg.color.b });
            PlaySceneEvent.ClearAllEvent();
        }

        [Fact]
        public void WithoutAThemeTheSceneChoiceIsLocked()
        {
            UserMemory.AddPurchaseId("0011");
            // This choice was saved while a theme was owned. Now none is, so the panel shows a
            // lock.
            PlayerPrefs.SetString("AdvSceneSettingString", "ChooseSceneSetting\t2\n");   // chosen while a theme was owned
            OpenPanel(3);
            Run("click AdvSettingScript.EnterAdvSetting 2", "wait 1", "click AdvSettingScript.EnterSceneSetting", "wait 1");
            Assert.Contains("panels[1]: sceneSettingLock", Commands.Screen());
            Assert.DoesNotContain("texts[1]: \"Theme\"", Commands.Screen());
            Press("ChooseSceneSetting", 1);
            StartSong<UIA_SongPlayer>("UIA_PlayingScene");
            // The press on a locked panel changes nothing. The saved choice stays 2, and the
            // song's own UIA scene plays.
            Assert.Contains("ChooseSceneSetting\t2\n", PlayerPrefs.GetString("AdvSceneSettingString"));
        }
    }
}
