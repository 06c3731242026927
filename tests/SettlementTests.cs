/*
 * Checks the settlement scene and the score bookkeeping around it without running song select.
 * CarrySong builds a song-info package by hand and calls CleanToPlay, which leaves the song core
 * the play scene picks up. PlayedTo sets the static JudgeGrade counters and the core's sync
 * directly, and Settlement then loads the scene so its renderers can be read. Shown turns rows of
 * digit renderers back into numbers. The core keeps record state (NewRecordThis, SyncNumberThis)
 * between plays, and SwitchUserMemory reloads the save so tests see what a later session would.
 */
using System;
using System.IO;
using System.Linq;
using BMSLib;
using Musync.Player;
using UnityEngine;
using Xunit;

namespace Musync.Tests
{
    public class SettlementTests : Play
    {
        /// <summary>
        /// The song id in the block, and the key the saved sync record is stored under.
        /// </summary>
        const int SongId = 101;

        // cmb on UIH, hard, in the song list's block format (SongInfoCore.Create)
        static string[] Block(int songId)
        {
            // The id goes after the product id so a test can use its own; the two final newlines
            // leave empty last entries after Split.
            return ("0010_" + songId + "\nCmb\nUIH_PlayingScene\ncmb_hard\n14\n0\n1,5,9.5\ncmb\nShowBg/cmb_flash\n\n").Split('\n');
        }

        // A song carried in from song select, as SongInfoPackageScript.CleanToPlay leaves it (until song select's
        // builder lands): UIH's chart cmb, hard, owned.
        static SongInfoCore CarrySong(int songId = SongId)
        {
            // Owning the song and its theme keeps the play from sending the player back.
            UserMemory.AddPurchaseId("0010");
            UserMemory.AddPurchaseId("UNIVERSE01");
            Build.Add<Camera>("Main Camera");
            var go = new GameObject("songInfoPackage");
            // Unity defers a component's Awake on an inactive object, so the package wakes only at
            // SetActive(true), after its fields are filled and its children moved.
            go.SetActive(false);
            var package = go.AddComponent<SongInfoPackageScript>();
            Build.Fill(package, "bgFrameRenderers", 5, "frameSprites", 1, "synNumbers", 5, "numberSprites", 10, "rankSprites", 5, "unlockThemeTexts", 2);
            var wobble = new GameObject("wobble").transform;     // the parent that wobbles, destroyed by CleanToPlay
            while (package.transform.childCount > 0) package.transform.GetChild(0).parent = wobble;
            // The children now sit one level down, under the wobble parent that CleanToPlay
            // destroys.
            wobble.parent = package.transform;
            go.SetActive(true);
            package.Reset(SongInfoCore.Create(Block(songId), false));
            package.SetIndex(0, false);
            package.CleanToPlay();
            return package.songInfoCore;
        }

        // A play's end with the given sync number (≥ 5000): one EX, and the max combo gives the rest.
        static void PlayedTo(SongInfoCore core, int syncNumber)
        {
            // Example: syncNumber 9000 gives a total of 5000, one EX, and UpdateSync(4000);
            // anything under 5000 would pass a negative value.
            JudgeGrade.Reset();
            JudgeGrade.AddTotalCount(5000);
            JudgeGrade.GetJudgeGrade(0);
            core.UpdateSync(syncNumber - 5000);
        }

        static SettlementController Settlement(SongInfoCore core, int syncNumber)
        {
            PlayedTo(core, syncNumber);
            Start("SettlementScene");
            return UnityEngine.Object.FindObjectOfType<SettlementController>();
        }

        // The number that a row of digit renderers shows (units first; hidden digits left out).
        static int Shown(SpriteRenderer[] digits)
        {
            // Character 14 is the digit in a name like "numberSprites[8]". Sprites 9, 7, 1, 8
            // (units first) give 9 + 70 + 100 + 8000 = 8179.
            return digits.Select((r, i) => r.gameObject.activeSelf && r.sprite ? (r.sprite.name[14] - '0') * (int)Math.Pow(10, i) : 0).Sum();
        }

        [Fact]
        public void ScriptedPlayEndsInItsSettlement()
        {
            var core = CarrySong();
            var player = StartPlay<UIH_SongPlayer>("UIH_PlayingScene");
            TouchAt(player, Second + OnTime, 400);                          // EX
            TouchAt(player, Second * 3 / 2 + OnTime + 400000, 1500);        // Exact (40 ms late); the 2 s note passes: Miss
            TouchAt(player, Second * 5 / 2 + OnTime, 1500);                 // EX
            TouchAt(player, 3 * Second + OnTime, 400, 1.2f);                // long note held to its end: EX
            TouchAt(player, 5 * Second + OnTime + 1100000, 1500);           // Right (110 ms late)
            TouchAt(player, Second * 11 / 2 + OnTime, 400);                 // EX
            RunUntilLoad("SettlementScene");
            var s = UnityEngine.Object.FindObjectOfType<SettlementController>();
            // Per-grade counts: four EX, one Exact, no Great, one Right and one Miss.
            Assert.Equal(new[] { 4, 1, 0, 1, 1 }, new[] { s.exRenderers, s.exactRenderers, s.greatRenderers, s.rightRenderers, s.missRenderers }.Select(Shown));
            Assert.Equal(17, Shown(s.comboRenderers));                      // from the 2.5 s note on
            Assert.Equal(8179, Shown(s.syncRenderers));                     // 5000 × 5.5/7 judged + 5000 × 17/20 combo
            // 8179 falls between the 7000 and 9500 edges tested below and gives rank 2.
            Assert.Equal("rankGradeSprites[2]", s.rankGradeRenderer.sprite.name);
            Assert.Equal(new[] { "easyHardModeSprites[2]", "cmb_flash" }, new[] { s.hardModeRenderer.sprite.name, s.bgRenderer.sprite.name });
            Assert.True(s.newRecordRenderer.gameObject.activeInHierarchy);
            UserMemory.SwitchUserMemory();                      // song select, next time
            // A fresh core built from the same block reads the saved record.
            Assert.Equal(8179, SongInfoCore.Create(Block(SongId), false).SyncNumber);
        }

        [Fact]
        public void AgainPlaysTheSameSongAndAWorsePlayKeepsTheRecord()
        {
            // An earlier best of 5000 that an untouched play can't beat.
            UserMemory.SaveSyncNumber(SongId, 5000);
            var core = CarrySong();
            StartPlay<UIH_SongPlayer>("UIH_PlayingScene");
            RunUntilLoad("SettlementScene");                    // not a touch: sync 0
            var s = UnityEngine.Object.FindObjectOfType<SettlementController>();
            Assert.False(s.newRecordRenderer.gameObject.activeInHierarchy);
            Assert.Equal(5000, UserMemory.GetSyncNumber(SongId));
            // Again reloads the play scene, so it appears twice among the loaded scenes.
            Run("click SettlementController.Again", "wait 2.5");
            Assert.Equal(2, Engine.LoadedScenes.Count(n => n == "UIH_PlayingScene"));
            // The replay reuses the carried core object itself.
            Assert.Same(core, UnityEngine.Object.FindObjectOfType<UIH_SongPlayer>().songInfoCore);
        }

        [Fact]
        public void BetterPlayAloneSetsTheRecord()
        {
            var core = CarrySong();
            // 8000 sets a record over nothing, 7000 and an equal 8000 don't, and 8001 does, so a
            // record must be strictly higher.
            foreach (var (sync, record) in new[] { (8000, true), (7000, false), (8000, false), (8001, true) })
            {
                PlayedTo(core, sync);
                Assert.Equal(record, core.NewRecordThis);
                // Only new records are saved, so the stored best ends at 8001.
                if (core.NewRecordThis) UserMemory.SaveSyncNumber(core.SongId, core.SyncNumberThis);
            }
            Assert.Equal(8001, core.SyncNumber);
            Assert.Equal(8001, UserMemory.GetSyncNumber(SongId));
        }

        /// <summary>
        /// 9500 is the lowest sync for rank 0 and 7000 the lowest for rank 3; one less drops a
        /// rank.
        /// </summary>
        [Theory]
        [InlineData(9500, 0)]
        [InlineData(9499, 1)]
        [InlineData(7000, 3)]
        [InlineData(6999, 4)]
        public void RankGradeEdgesInTheScene(int syncNumber, int rank)
        {
            var s = Settlement(CarrySong(), syncNumber);
            Assert.Equal("rankGradeSprites[" + rank + "]", s.rankGradeRenderer.sprite.name);
            Assert.Equal(SettlementController.dyeColors[rank], s.dyeRenderers[0].color);
            Assert.Equal(rank == 0, s.lightExRenderer.gameObject.activeSelf);
            Assert.Equal(rank == 0 ? "settlement_sound_SYNCEX" : "settlement_sound_SYNC", s.syncAudioSourceCri.cueName);
            // The play counter goes up only for ranks below 4.
            Assert.Equal(rank < 4 ? 1 : 0, PlayerPrefs.GetInt("PlayTime", 0));
        }

        [Fact]
        public void EscapeGoesBackToSongSelectWithTheMarker()
        {
            Settlement(CarrySong(), 9000);
            var package = UnityEngine.Object.FindObjectOfType<SongInfoPackageScript>();
            Run("key Escape");
            // The package is renamed at once, before the next scene loads.
            Assert.Equal("BackFromSettlement", package.name);
            RunUntilLoad("SelectSongScene", 300);
            // Unity's bool check is false for a destroyed object, so this shows the package
            // outlived the scene change.
            Assert.True(package);
        }

        [Fact]
        public void ShareHandsTheScreenshotToTheShareService()
        {
            // A sync of 9123 shows as 91.23% in the shared text.
            Settlement(CarrySong(), 9123);
            var log = new StringWriter();
            var stdout = Console.Out;
            Console.SetOut(log);
            try { Run("click SettlementController.Share"); }
            finally { Console.SetOut(stdout); }
            // The screenshot file is written to the data folder before it is shared.
            Assert.True(File.Exists(Path.Combine(data, "screenshot.png")));
            Assert.Contains("[ShareSDK] share \"Cmb NEW RECORD!!! SYNC.rate:91.23%", log.ToString());
        }

        // A high rank asks once a version: the OverRapid try for its song groups first, then the review.
        [Fact]
        public void HighRankPromptsOncePerVersion()
        {
            var core = CarrySong(107601);
            for (int play = 0; play < 2; play++)
            {
                // Both plays end at 9000; only the first sets WantToTryOR, and the second sets
                // WantToReview.
                Settlement(core, 9000);
                Run("wait 6.1");
                Assert.Equal(new[] { UserMemory.AppVersion, play == 0 ? 0 : UserMemory.AppVersion },
                    new[] { PlayerPrefs.GetInt("WantToTryOR", 0), PlayerPrefs.GetInt("WantToReview", 0) });
            }
        }
    }
}
