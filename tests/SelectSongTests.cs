/*
 * Drives the song-select scene through the test host's Start, Run and RunUntilLoad commands, then
 * checks the controller's centred song, its index and the screen dump after each input. Each test
 * sets PlayerPrefs and purchase records first, because StartAt writes SongIndex and IsHard before
 * it loads the scene and only then finds the controller. Songs walks the circular list by index
 * until it wraps to the first entry, so tests can look songs up by chart name rather than by fixed
 * position. The last tests check purchase matching, save tampering and the song list's integrity
 * checks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BMSLib;
using Musync.Player;
using UnityEngine;
using Xunit;

namespace Musync.Tests
{
    // The song list (src/Assets/Resources/Text, plain in /work/charts/songList.txt): 0 shop, 1 news, 2 cmb (UIH, with
    // an IN variant), then the other skins' songs, the forever-friend song sunnyDay ("00") and starRiver, whose chart
    // comes only by download. Songs whose chart this build lacks are moved to the end, in both lists.
    public class SelectSongTests : Play
    {
        /// <summary>
        /// Reassigned by StartAt and after any scene reload, since each load brings a new
        /// controller.
        /// </summary>
        SelectSongController select;
        /// <summary>
        /// Re-read on every access, so it follows the index as inputs move the list.
        /// </summary>
        SongInfoCore Centre { get { return select.GetSongInfoCoreByIndex(select.songIndex); } }

        /// <summary>
        /// isHard as the tests use it: 0 easy, 1 hard, 2 the IN variant.
        /// </summary>
        void StartAt(int songIndex, int isHard = 0)
        {
            PlayerPrefs.SetInt("SongIndex", songIndex);
            PlayerPrefs.SetInt("IsHard", isHard);
            Start("SelectSongScene");
            // One second lets the scene build its list before the controller is looked up and
            // read.
            Run("wait 1");
            select = UnityEngine.Object.FindObjectOfType<SelectSongController>();
        }

        List<SongInfoCore> Songs()
        {
            // Stops at the first index that returns the very object at index 0, so it relies on
            // lookups wrapping modulo the list length; for n songs this makes n + 1 lookups.
            var songs = new List<SongInfoCore> { select.GetSongInfoCoreByIndex(0) };
            while (select.GetSongInfoCoreByIndex(songs.Count) != songs[0]) songs.Add(select.GetSongInfoCoreByIndex(songs.Count));
            return songs;
        }

        /// <summary>
        /// FindIndex gives -1 when no song has that chart name.
        /// </summary>
        int IndexOf(string bms) { return Songs().FindIndex(s => s.bmsCoreName == bms); }

        [Fact]
        public void KeysAndSideTapsMoveOneSong()
        {
            StartAt(2);
            Assert.Equal("cmb", Centre.bmsCoreName);
            Assert.Contains("composersInfoTexts[2]: \"CMB\"", Commands.Screen());
            Run("key RightArrow", "wait 1");
            Assert.Equal(3, select.songIndex);
            Assert.Contains("composersInfoTexts[2]: \"" + Centre.songComposersInfo.songNameInfo + "\"", Commands.Screen());
            // A touch at x = 100 is left of the centre tap point (960) and steps one song left
            // each time: 3 → 2 → 1.
            Run("touch 100 540", "wait 1", "touch 100 540", "wait 1");
            Assert.Equal(1, select.songIndex);
            // With False this button moves the other way, taking the index from 1 back to 2.
            Run("click MoveSongScript.ClickToMoveOneLeft False", "wait 1");
            Assert.Equal(2, select.songIndex);
        }

        [Fact]
        public void SwipeAndDragMoveOn()
        {
            StartAt(2);
            // A fast 1000-pixel swipe in 0.2 s carries the list past more than one song; the test
            // only requires it to pass index 3.
            Run("touch 1500 540 0.2 500 540", "wait 3");
            Assert.True(select.songIndex > 3);
            Assert.Contains("background: " + Centre.LoadSongBg().name, Commands.Screen());
            int index = select.songIndex;
            // A slower 300-pixel drag over a full second still moves forward from wherever the
            // swipe stopped.
            Run("touch 1200 540 1 900 540", "wait 2");
            Assert.True(select.songIndex > index);
        }

        [Fact]
        public void DifficultySwitchesTheListsAndHardGoesOnToIn()
        {
            StartAt(2);
            // The switch is animated, hence the 1.5 s wait before isHard and the centred chart are
            // read.
            select.ChangeDifficultly();
            Run("wait 1.5");
            Assert.True(select.isHard);
            Assert.Equal("cmb_hard", Centre.bmsCoreName + "_" + Centre.hardMode);
            // Pressed again while on hard, the button takes cmb to its IN chart and stores IsHard
            // as 2.
            Run("click SelectSongController.ChangeDifficultlyByButton True", "wait 1");
            Assert.Equal("in", select.GetSongInfoPackageByIndex(2).songInfoCore.hardMode);
            Assert.Equal(2, PlayerPrefs.GetInt("IsHard"));
            // Moving off the song drops IsHard back to 1, and cmb's package returns to its hard
            // chart.
            Run("key RightArrow", "wait 1");
            Assert.Equal(1, PlayerPrefs.GetInt("IsHard"));
            Assert.Equal("hard", select.GetSongInfoPackageByIndex(2).songInfoCore.hardMode);
            // False leaves hard altogether and goes back to the easy list.
            Run("click SelectSongController.ChangeDifficultlyByButton False", "wait 1.5");
            Assert.False(select.isHard);
            Assert.Equal("easy", Centre.hardMode);
        }

        [Fact]
        public void JumpGoesToTheNextThemeBlock()
        {
            StartAt(2);
            // true jumps forward one theme block; each jump waits 2 s for the scroll before Centre
            // is read.
            select.Input_JumpToNextStyle(true);
            Run("wait 2");
            Assert.Equal("news", Centre.bmsCoreName);
            select.Input_JumpToNextStyle(true);     // the shop and the "00" songs are one block
            Run("wait 2");
            Assert.Equal("starRiver", Centre.bmsCoreName);
            // Jumping backward from starRiver lands on shop, the start of the block it shares with
            // the "00" songs.
            select.Input_JumpToNextStyle(false);
            Run("wait 2");
            Assert.Equal("shop", Centre.bmsCoreName);
        }

        [Fact]
        public void TapOnTheCentreOpensTheSpeedPanel()
        {
            StartAt(2);
            // Before the tap the speed panel's digit image is absent from the screen dump.
            Assert.DoesNotContain("images[6]:", Commands.Screen());
            Run("touch 960 540", "wait 1");
            Assert.True(select.selectSpeedScript.selectSpeedCanvas.enabled);
            Assert.Contains("images[6]: numberSprites[5]", Commands.Screen());
            // Opening the panel stores the centred index, so a later scene can come back to it.
            Assert.Equal(2, PlayerPrefs.GetInt("SongIndex"));
            Run("key Escape", "wait 1.5");
            Assert.False(select.selectSpeedScript.selectSpeedCanvas.enabled);
        }

        [Fact]
        public void StartSongPlaysTheCarriedChartWhenBought()
        {
            // Both the theme and the song's own record are needed for the play to start.
            UserMemory.AddPurchaseId("UNIVERSE01");
            UserMemory.AddPurchaseId("0010");
            StartAt(2);
            Run("touch 960 540", "wait 1", "click SelectSongController.StartSong");
            RunUntilLoad("UIH_PlayingScene", 600);
            var player = UnityEngine.Object.FindObjectOfType<UIH_SongPlayer>();
            // The play scene receives cmb's song core as song select carried it.
            Assert.Equal(100101, player.songInfoCore.SongId);
            Assert.Equal(14, JudgeGrade.TotalCombo);  // cmb_easy: 3 notes, a long note (9) and its 2 subs; hard has 20
            RunUntilLoad("SettlementScene");
        }

        [Fact]
        public void UnboughtSongIsSentBackToTheSameSong()
        {
            UserMemory.AddPurchaseId("UNIVERSE01");
            // Starts on hard at index 4; the two left moves come back to cmb, and the button moves
            // it on to IN before the start.
            StartAt(4, 1);
            Run("key LeftArrow", "wait 1", "key LeftArrow", "wait 1", "click SelectSongController.ChangeDifficultlyByButton True",
                "touch 960 540", "wait 1", "click SelectSongController.StartSong");
            RunUntilLoad("UIH_PlayingScene", 600);
            // Cleared so RunUntilLoad waits for a fresh load of song select instead of matching
            // the earlier one.
            Engine.LoadedScenes.Clear();
            RunUntilLoad("SelectSongScene", 600);
            Run("wait 1");
            // The reload made a new controller, so the old reference can't be used.
            select = UnityEngine.Object.FindObjectOfType<SelectSongController>();
            // Without the 0010 record the play sends the player back, centred on the same song and
            // its IN chart.
            Assert.Equal("cmb_in", Centre.bmsCoreName + "_" + select.GetSongInfoPackageByIndex(select.songIndex).songInfoCore.hardMode);
            // That marker is only set when returning from settlement, so it must be absent here.
            Assert.Null(GameObject.Find("BackFromSettlement"));
        }

        [Fact]
        public void ForeverFriendSongNeedsTheExactRecord()
        {
            // Loaded at 0 only to list the songs and find sunnyDay's index.
            StartAt(0);
            int friend = IndexOf("sunnyDay");
            // With "00" as a limit-try id, tapping sunnyDay without a record for it sends the
            // player to the shop.
            SongInfoCore.limitTryProductIds = new[] { "00" };
            try
            {
                StartAt(friend);
                Run("touch 960 540");
                RunUntilLoad("ShopScene", 300);
            }
            finally { SongInfoCore.limitTryProductIds = null; }
            // With the exact "00" record the same tap opens the speed panel.
            UserMemory.AddPurchaseId("00");
            StartAt(friend);
            Run("touch 960 540", "wait 1");
            Assert.True(select.selectSpeedScript.selectSpeedCanvas.enabled);
        }

        [Fact]
        public void AlteredSongListGoesBackToTheFirstScene()
        {
            // The copy of the resource beside the test binaries, which the scene reads.
            var file = Path.Combine(AppContext.BaseDirectory, "Assets", "Resources", "Text", "songList_encrypt.txt");
            var list = File.ReadAllText(file);
            try
            {
                // Swaps character 10 between A and B, so the file keeps its length but no longer
                // matches; the scene must leave for the login scene.
                File.WriteAllText(file, list.Substring(0, 10) + (list[10] == 'A' ? 'B' : 'A') + list.Substring(11));
                Start("SelectSongScene");
                RunUntilLoad("LoginScene", 1);
            }
            finally { File.WriteAllText(file, list); }
        }

        [Fact]
        public void TamperedDownloadedListIsDeleted()
        {
            // A downloaded list under the data folder, which the scene prefers to the built-in one
            // when it is valid.
            var file = Path.Combine(data, "Text", "songList_encrypt.assetbundle");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            var lines = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Assets", "Resources", "Text", "songList_encrypt.txt")).Split('\n');
            // Keeps the first line and changes the first character of the second line.
            File.WriteAllText(file, lines[0] + "\n" + (lines[1][0] == 'A' ? "B" : "A") + lines[1].Substring(1));
            StartAt(2);
            // The bad download is deleted and the built-in list is used instead, with cmb at 2 and
            // no trip to login.
            Assert.False(File.Exists(file));
            Assert.Equal("cmb", Centre.bmsCoreName);
            Assert.DoesNotContain("LoginScene", Engine.LoadedScenes);
        }

        [Fact]
        public void SongsToDownloadGoLastInBothListsAndOpenTheDownloadScene()
        {
            // An index of -1 centres the last song, starRiver.
            StartAt(-1);
            var easy = Songs();
            select.ChangeDifficultly();
            Run("wait 1.5");
            var hard = Songs();
            // Both lists hold the same charts in the same order, with the same download flags.
            Assert.Equal(easy.Select(s => s.bmsCoreName + s.NeedDownloadAssetBundle), hard.Select(s => s.bmsCoreName + s.NeedDownloadAssetBundle));
            // OrderBy is stable and false sorts before true, so the list equals its sorted copy
            // only if every song needing a download already comes last.
            Assert.Equal(easy.OrderBy(s => s.NeedDownloadAssetBundle), easy);
            Assert.Equal("starRiver", Centre.bmsCoreName);
            Assert.True(Centre.NeedDownloadAssetBundle);
            Assert.Contains("bgFrameRenderers[3]: needDownload", Commands.Screen());
            Run("touch 960 540");
            RunUntilLoad("DownloadAssetBundleScene", 300);
            // Leaving for the download scene stores index 0.
            Assert.Equal(0, PlayerPrefs.GetInt("SongIndex"));
        }

        [Fact]
        public void DownloadedSongNeedsNoDownload()
        {
            // Both files must exist with a hash registered for the song to count as downloaded.
            foreach (var path in new[] { "/Song/song_starRiver.assetbundle", "/SongAcb/song_starRiver.acb" })
            {
                Directory.CreateDirectory(Path.GetDirectoryName(data + path));
                File.WriteAllText(data + path, "x");
                AssetBundleManager.AddFileMD5(path, "9DD4E461268C8034F5C8564E155C67A6");
            }
            StartAt(-1);
            Assert.False(Songs().Single(s => s.bmsCoreName == "starRiver").NeedDownloadAssetBundle);
            // Removing either file makes the song need downloading again.
            File.Delete(data + "/SongAcb/song_starRiver.acb");
            StartAt(-1);
            Assert.True(Songs().Single(s => s.bmsCoreName == "starRiver").NeedDownloadAssetBundle);
        }

        [Fact]
        public void PurchasesCountByExactRecordOrFamily()
        {
            UserMemory.AddPurchaseId("001");
            UserMemory.AddPurchaseId("HOUSE0");
            UserMemory.AddPurchaseId("");
            // A record counts for any id it begins: "001" covers "0010", but not when an exact
            // match is asked for.
            Assert.True(UserMemory.HasPurchaseId("0010"));
            Assert.False(UserMemory.HasPurchaseId("0010", true));
            Assert.True(UserMemory.HasPurchaseId("001", true));
            Assert.False(UserMemory.HasPurchaseId("0020"));
            // The empty record makes neither "0020" nor "00" count as owned.
            Assert.False(UserMemory.HasPurchaseId("00"));
            Assert.True(UserMemory.HasPurchaseId("HOUSE01"));
            Assert.True(UserMemory.HasPurchaseTheme());
            // The split gives "0020" and an empty entry; "0020" then counts as owned in the loose
            // check only, and neither the empty string nor null does.
            SongInfoCore.limitTryProductIds = "0020\t".Split('\t');
            try
            {
                Assert.True(UserMemory.HasPurchaseId("0020"));
                Assert.False(UserMemory.HasPurchaseId("0020", true));
                Assert.False(UserMemory.HasPurchaseId(""));
                Assert.False(UserMemory.HasPurchaseId(null));
            }
            finally { SongInfoCore.limitTryProductIds = null; }
        }

        [Fact]
        public void SaveKeepsPurchasesAndRefusesAChangedOne()
        {
            UserMemory.AddPurchaseId("0010");
            UserMemory.SaveSyncNumber(100101, 9600);
            UserMemory.SwitchUserMemory();
            Assert.True(UserMemory.HasPurchaseId("0010"));
            Assert.Equal(9600, UserMemory.GetSyncNumber(100101));
            // Editing the saved text changes the 0010 record into 00; CheckDamage spots the
            // change, and the reloaded save then holds neither record.
            PlayerPrefs.SetString("saveContent", PlayerPrefs.GetString("saveContent").Replace("\n0010", "\n00"));
            Assert.True(UserMemory.CheckDamage());
            UserMemory.SwitchUserMemory();
            Assert.False(UserMemory.HasPurchaseId("0010"));
            Assert.False(UserMemory.HasPurchaseId("00"));
        }
    }
}
