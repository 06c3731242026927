using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BMSLib;
using Musync.Player;
using UnityEngine;
using Xunit;

namespace Musync.Tests
{
    // Downloads from the stand-in asset server: starRiver (the last song of the list, ALVOVIO) has its charts and
    // cue sheet only there (stubs/Server/answers/assets/starRiver), with its background and info.
    public class DownloadTests : Play
    {
        /// <summary>
        /// Index 1, the cue sheet, is the file the alteration test breaks.
        /// </summary>
        static readonly string[] files = { "/Song/song_starRiver.assetbundle", "/SongAcb/song_starRiver.acb",
            "/SongBg/songBg_starRiver.assetbundle", "/SongInfo/songInfo_starRiver.assetbundle" };

        SelectSongController select;
        SongInfoCore StarRiver
        {
            // Only the first ten indexes are searched; First throws when starRiver is not among
            // them.
            get { return Enumerable.Range(0, 10).Select(i => select.GetSongInfoCoreByIndex(i)).First(s => s.bmsCoreName == "starRiver"); }
        }

        /// <summary>Picks starRiver in song select and runs until song select is back.</summary>
        void PickStarRiverAndComeBack(params string[] inDownloadScene)
        {
            PlayerPrefs.SetInt("SongIndex", -1);
            Start("SelectSongScene");
            // A touch at the screen centre picks the song at the current index.
            Run("wait 1", "touch 960 540");
            RunUntilLoad("DownloadAssetBundleScene", 300);
            Run(inDownloadScene);
            // Song select was already recorded as loaded, so the list is cleared to make
            // RunUntilLoad wait for a fresh load.
            Engine.LoadedScenes.Clear();
            RunUntilLoad("SelectSongScene", 300);
            Run("wait 1");
            select = UnityEngine.Object.FindObjectOfType<SelectSongController>();
        }

        /// <summary>
        /// The local config's "files" table maps each file path to the MD5 recorded for it.
        /// </summary>
        static Hashtable Recorded { get { return (Hashtable)AssetBundleManager.GetLocalAssetConfigJson()["files"]; } }

        [Fact]
        public void DownloadedSongNeedsNoDownloadAndPlaysFromItsChartAndCueSheet()
        {
            Serve();
            UserMemory.AddPurchaseId("0032");
            PickStarRiverAndComeBack();
            foreach (var path in files)
            {
                Assert.True(File.Exists(data + path), path);
                // Recorded sums are uppercased first, so the comparison ignores case.
                Assert.Equal(FileMD5Helper.GenerateFileMD5Upper(data + path), ((string)Recorded[path]).ToUpper());
            }
            Assert.False(StarRiver.NeedDownloadAssetBundle);

            // song select comes back at the index the download scene counts (playable songs only: not the shop and news)
            Run("key RightArrow", "wait 1", "key RightArrow", "wait 1");
            Assert.Equal("starRiver", select.GetSongInfoCoreByIndex(select.songIndex).bmsCoreName);
            Run("touch 960 540", "wait 1", "click SelectSongController.StartSong");
            RunUntilLoad("ALVOVIO_PlayingScene", 600);
            Run("wait 0.1");
            var player = UnityEngine.Object.FindObjectOfType<ALVOVIO_SongPlayer>();
            Assert.Equal("starRiver", player.songInfoCore.bmsCoreName);
            Assert.Equal(14, JudgeGrade.TotalCombo);    // starRiver_easy: 3 notes, a long note (9) and its 2 subs
            RunUntilLoad("SettlementScene");
        }

        // A file altered on the server after it published its MD5 fails the check: it is deleted and not recorded,
        // and the song still needs its download (the files that passed stay: the scene deletes what is left in its
        // list). On a carrier network the download waits for the user's yes.
        [Fact]
        public void AlteredFileFailsItsCheckAndTheSongStillNeedsItsDownload()
        {
            // Answers are copied into data so one of them can be altered without touching the
            // shared set.
            var answers = Path.Combine(data, "answers");
            foreach (var file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "answers"), "*", SearchOption.AllDirectories))
            {
                var copy = Path.Combine(answers, Path.GetRelativePath(Path.Combine(AppContext.BaseDirectory, "answers"), file));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            Serve(answers);
            // Appending after the MD5 was published gives the cue sheet a different sum.
            File.AppendAllText(Path.Combine(answers, "assets", "starRiver", "SongAcb", "song_starRiver.acb"), "starRiver_end\t100\n");
            // A carrier network makes the scene ask first; gotoDownload answers yes.
            Environment.SetEnvironmentVariable("MUSYNC_NETWORK", "ReachableViaCarrierDataNetwork");

            PickStarRiverAndComeBack("wait 1", "click DownloadSceneScript.DialogCallBack gotoDownload");
            Assert.False(File.Exists(data + files[1]));
            Assert.False(Recorded.ContainsKey(files[1]));
            // The chart bundle passed its check and stays recorded.
            Assert.True(Recorded.ContainsKey(files[0]));
            Assert.True(StarRiver.NeedDownloadAssetBundle);
        }

        // Download all queues the songs that are neither in the package nor downloaded, when bought or free (the
        // list's shop and news entries, whose second id is 0).
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void DownloadAllQueuesOnlyOwnedOrFreeSongs(bool owned)
        {
            if (owned) UserMemory.AddPurchaseId("0032");
            Environment.SetEnvironmentVariable("MUSYNC_NETWORK", "NotReachable");
            Start("DownloadAssetBundleScene");
            Run("click DownloadSceneScript.GetAllWillDownloadConfig", "wait 0.1");
            var download = UnityEngine.Object.FindObjectOfType<DownloadSceneScript>();
            // Read by reflection because the queue is private; a rename of the field breaks this
            // line.
            var queue = (List<string>)typeof(DownloadSceneScript).GetField("willDownloadBmsCores", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(download);
            Assert.Equal(owned ? new[] { "shop", "news", "starRiver" } : new[] { "shop", "news" }, queue);
            // With no network nothing downloads, so the counter stays at 0 of the queue's length.
            Assert.Contains("texts[1]: \"0 / " + queue.Count + "\"", Commands.Screen());
        }
    }
}
