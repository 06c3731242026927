using System;
using System.IO;
using Musync.Player;
using UnityEngine;
using Xunit;

namespace Musync.Tests
{
    // The start: build index 0 with the game server's stand-in, the version checks, and the iOS boot scene.
    public class LoginTests : Play
    {
        static string Answer(string file) { return Path.Combine(AppContext.BaseDirectory, "answers", file); }

        /// <summary>
        /// Console output is restored in finally, so a failing action does not swallow later
        /// output.
        /// </summary>
        static string Log(Action action)
        {
            var log = new StringWriter();
            var stdout = Console.Out;
            Console.SetOut(log);
            try { action(); }
            finally { Console.SetOut(stdout); }
            return log.ToString();
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void StartSwitchesTheSaveInAndGoesOnToSongSelect(bool serverUp)
        {
            Serve();
            // With the server gone, each request fails with Connection refused.
            if (!serverUp) server.Dispose();
            // Saves purchase 001 and then empties memory alone, so the start has to read the
            // purchase back from the save.
            UserMemory.AddPurchaseId("001");
            string save = PlayerPrefs.GetString("saveContent");
            UserMemory.RemoveAllPurchaseId();
            PlayerPrefs.SetString("saveContent", save);
            // Cleared so the assert shows whether this start fetched the price.
            IAPScript._productPriceText = null;

            string log = Log(() => { Start(null); RunUntilLoad("SelectSongScene"); });
            Assert.Equal(new[] { "LoginScene", "SplashScene", "SelectSongScene" }, Engine.LoadedScenes);
            Assert.True(UserMemory.HasPurchaseId("001"));
            Assert.False(SelectSongController.isGuest);
            Assert.NotNull(GameObject.Find("callBackObject"));
            Assert.Equal(serverUp ? File.ReadAllText(Answer("getProductPrice.txt")) : null, IAPScript._productPriceText);
            Assert.Contains("[WWW] http://game-server.example:6669/musyncGrails/userProduct/getAndroidVersion2: "
                + (serverUp ? new FileInfo(Answer("getAndroidVersion2.txt")).Length + " bytes" : "Connection refused"), log);
        }

        // Only a newer version on the server gives the update button its address.
        [Theory]
        [InlineData("197\nhttp://updates.example/197\n", "http://updates.example/197")]
        [InlineData("196\nhttp://updates.example/196\n", "http://updates.example/app")]
        [InlineData("197", "http://updates.example/app")]
        public void UpdateNowOpensTheNewerVersionsAddress(string answer, string opened)
        {
            string answers = Path.Combine(data, "answers");
            Directory.CreateDirectory(answers);
            // This answer replaces the served version file.
            File.WriteAllText(Path.Combine(answers, "getAndroidVersion2.txt"), answer);
            Serve(answers);
            Start(null);
            RunUntilLoad("SelectSongScene");
            Assert.Contains("[Application] OpenURL " + opened + "\n", Log(() => Run("click MsdkObjectScript.DialogCallBack updateNow")));
        }

        // An intact save shows no announcement: the boot scene looks the version up and goes on after 3 s, or at once
        // when the update window asked not to check this time.
        [Theory]
        [InlineData(1, 181, true)]
        [InlineData(0, 1, false)]
        public void CheckUpdateLooksTheVersionUpUnlessToldNot(int willCheck, int frames, bool lookedUp)
        {
            Serve();
            UserMemory.AddPurchaseId("001");
            PlayerPrefs.SetInt("WillCheckAppVersion", willCheck);
            string log = Log(() => { Start("CheckUpdateScene"); RunUntilLoad("SplashScene", 200); });
            Assert.InRange(Engine.FrameCount, frames - 1, frames);
            Assert.Equal(lookedUp, log.Contains(File.ReadAllText(Answer("lookup.json"))));
            // Whichever way it started, the flag ends at 1.
            Assert.Equal(1, PlayerPrefs.GetInt("WillCheckAppVersion"));
        }

        // A changed save is damaged: the announcement stays until skipped, the first time after a 15 s countdown.
        [Fact]
        public void ADamagedSaveShowsTheAnnouncement()
        {
            Serve();
            UserMemory.AddPurchaseId("001");
            // Changing the purchase id inside the save damages it.
            PlayerPrefs.SetString("saveContent", PlayerPrefs.GetString("saveContent").Replace("001", "003"));
            Start("CheckUpdateScene");
            var check = UnityEngine.Object.FindObjectOfType<CheckUpdateScript>();
            var skipLabel = check.texts[1];
            Run("wait 5");
            Assert.True(check.memoryDamageAnnouncementObjects[0].announcementText.gameObject.activeInHierarchy);
            // The 15 s countdown is still running at 5 s, so the skip button stays off.
            Assert.Equal("11", skipLabel.text);
            Assert.False(check.buttons[0].enabled);
            Run("wait 12");
            Assert.Equal("OK", skipLabel.text);
            Assert.True(check.buttons[0].enabled);
            // Nothing loads while the announcement waits.
            Assert.Equal(new[] { "CheckUpdateScene" }, Engine.LoadedScenes);
            Run("click CheckUpdateScript.Skip");
            RunUntilLoad("SplashScene", 2);
            Assert.False(check.canvasObject.activeSelf);

            // shown again at the next start, to be skipped at once
            Engine.Reset();
            Start("CheckUpdateScene");
            check = UnityEngine.Object.FindObjectOfType<CheckUpdateScript>();
            Run("wait 1.1");
            Assert.True(check.canvasObject.activeSelf);
            Assert.Equal("OK", check.texts[1].text);
            Assert.Equal(2, PlayerPrefs.GetInt("ShowAnnouncement"));
        }

        // The exit dialog's answer ends the game: OnApplicationQuit once, and no frame runs after it.
        [Fact]
        public void ExitGameAnswerQuits()
        {
            Start(null);
            // The wait after the answer must run no frame, since quitting was already asked for.
            string log = Log(() => { Run("click MsdkObjectScript.DialogCallBack exitGame", "wait 1"); Engine.Quit(); });
            Assert.Single(log.Split('\n'), l => l == "OnApplicationQuit");
            Assert.Equal(0, Engine.FrameCount);
            Assert.Equal(new[] { "LoginScene" }, Engine.LoadedScenes);
        }
    }
}
