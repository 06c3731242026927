/*
 * Builds one song entry, a song at one difficulty, from one block of the song list. It fills the
 * player's speed and best score from UserMemory, and later scores the round from JudgeGrade's
 * totals. Create returns null when the block is too short or when the id line or chart line
 * doesn't parse; other bad numbers fall back to 0 or to the built-in speed range. The intro comes
 * through SongComposersInfo's cache, and the background sprite is loaded on first use and dropped
 * by UnLoadSongBg. UpdateSync reads JudgeGrade's counters, so it runs after the round's judging is
 * done.
 */
using System.Collections.Generic;
using System.Globalization;
using BMSLib;
using UnityEngine;

/// <summary>
/// 一首曲目（某一难度）的信息：由曲目列表的一段生成，并记录本局成绩
/// </summary>
public class SongInfoCore
{
    /// <summary>
    /// 服务器下发的限时试用商品
    /// </summary>
    public static string[] limitTryProductIds;

    public int SongId { get; private set; }
    public string ProductId { get; private set; }
    public string RealName { get; private set; }
    public string playingSceneName { get; private set; }
    public string bmsCoreName { get; private set; }
    public string hardMode { get; private set; }
    /// <summary>
    /// 该 hard 曲目还有 IN 难度
    /// </summary>
    public bool InMode { get; private set; }
    /// <summary>
    /// 曲长（秒）
    /// </summary>
    public float songLength { get; private set; }
    public int frameId { get; private set; }
    /// <summary>
    /// 速度范围（显示值）：最小、默认、最大
    /// </summary>
    public float[] speedStallLimit { get; private set; }
    /// <summary>
    /// 速度档位（显示值的两倍）
    /// </summary>
    public int SpeedStall { get; set; }
    public string sceneAssetName { get; private set; }
    public string bgAssetPath { get; private set; }
    public string songPreviewPath { get; private set; }
    public SongComposersInfo songComposersInfo { get; private set; }
    public bool mustAuto { get; private set; }
    public string newsUrl { get; private set; }

    public bool newSongTag { get; set; }
    public bool NeedDownloadAssetBundle { get; set; }
    public bool NeedUpdateAssetBundle { get; set; }
    /// <summary>
    /// 带着曲目进入游戏的物体
    /// </summary>
    public GameObject gameObject { get; set; }

    public Sprite bgSprite { get; private set; }

    /// <summary>
    /// 最佳同步率（1/100 %）
    /// </summary>
    public int SyncNumber { get; private set; }
    public int SyncNumberThis { get; private set; }
    public int MaxComboThis { get; private set; }
    public bool NewRecordThis { get; private set; }

    /// <summary>
    /// 曲目列表中的一段（调用方未规定行序，按此约定）：
    /// 0 商品ID_曲目ID，1 曲名，2 游戏场景，3 谱面名_难度（hard 带 IN 表示另有 IN 难度），4 曲长（秒），
    /// 5 框的编号，6 速度范围“最小,默认,最大”，7 场景资源名，8 背景图路径，9 试听路径，10 曲目介绍路径，
    /// 可选 11 必须自动打击音（1），12 新闻链接。少于 11 行的段不是曲目
    /// </summary>
    public static SongInfoCore Create(string[] lines, bool isGuest)
    {
        if (lines.Length < 11)
        {
            return null;
        }
        var core = new SongInfoCore();
        string[] ids = lines[0].Split('_');
        int songId;
        // "p001_12" gives ProductId "p001" and SongId 12; the second field must be an integer, and
        // anything after a third underscore is ignored.
        if (ids.Length < 2 || !int.TryParse(ids[1], out songId))
        {
            return null;
        }
        core.ProductId = ids[0];
        core.SongId = songId;
        core.RealName = lines[1];
        core.playingSceneName = lines[2];
        // Splitting at the last underscore keeps underscores in chart names: "my_song_hardIN"
        // gives bmsCoreName "my_song", InMode true and hardMode "hard".
        int split = lines[3].LastIndexOf('_');
        if (split < 0)
        {
            return null;
        }
        core.bmsCoreName = lines[3].Substring(0, split);
        string mode = lines[3].Substring(split + 1);
        core.InMode = mode.Contains("IN");
        core.hardMode = mode.Replace("IN", string.Empty);
        float length;
        // A failed parse leaves the out value at 0, so a bad length or frame becomes 0 and is not
        // rejected.
        float.TryParse(lines[4], NumberStyles.Float, CultureInfo.InvariantCulture, out length);
        core.songLength = length;
        int frame;
        int.TryParse(lines[5], out frame);
        core.frameId = frame;
        // Defaults are overwritten slot by slot: "2,6" sets the minimum and default, leaves the
        // maximum at 9.5, and any entry that fails to parse keeps its default.
        core.speedStallLimit = new float[] { 1f, 5f, 9.5f };
        string[] speeds = lines[6].Split(',');
        for (int i = 0; i < 3 && i < speeds.Length; i++)
        {
            float speed;
            if (float.TryParse(speeds[i], NumberStyles.Float, CultureInfo.InvariantCulture, out speed))
            {
                core.speedStallLimit[i] = speed;
            }
        }
        core.sceneAssetName = lines[7];
        core.bgAssetPath = lines[8];
        core.songPreviewPath = lines[9];
        core.songComposersInfo = SongComposersInfo.Get(lines[10]);
        core.mustAuto = lines.Length > 11 && lines[11] == "1";
        core.newsUrl = lines.Length > 12 ? lines[12] : string.Empty;

        int savedSpeed = UserMemory.GetSpeedStall(songId);
        // The stall is twice the shown speed: with no saved value (0 or less), a default speed of
        // 5 gives stall 10.
        core.SpeedStall = savedSpeed > 0 ? savedSpeed : (int)(core.speedStallLimit[1] * 2);
        core.SyncNumber = UserMemory.GetSyncNumber(songId);
        // Shop and news entries never need a download; a song needs one when its chart is not in
        // Resources and its bundles are not all present.
        core.NeedDownloadAssetBundle = core.IsSong && !core.HasChart;
        return core;
    }

    bool IsSong
    {
        get { return !playingSceneName.StartsWith("ShopScene") && playingSceneName != "NewsScene"; }
    }

    /// <summary>
    /// 谱面在游戏包中，或这首曲目的资源已全部下载
    /// </summary>
    bool HasChart
    {
        get
        {
            // With bmsCoreName "abc" and hardMode "hard" this loads
            // "Song/abc_ios/abc_hard_encrypt".
            string chart = "Song/" + bmsCoreName + "_ios/" + bmsCoreName + "_" + hardMode + "_encrypt";
            return Resources.Load(chart) != null || AssetBundleManager.HasWholeSongAssetBundle(bmsCoreName, sceneAssetName);
        }
    }

    /// <summary>
    /// 背景图：游戏包中的，或下载的资源包
    /// </summary>
    public Sprite LoadSongBg()
    {
        // The result is kept in bgSprite, so later calls skip both lookups until UnLoadSongBg
        // clears it.
        if (bgSprite == null)
        {
            bgSprite = Resources.Load<Sprite>(bgAssetPath);
        }
        if (bgSprite == null)
        {
            // The bundle is only checked for presence; the sprite is then made from bgAssetPath.
            var bundle = AssetBundleManager.GetAssetBundleAtPath("/SongBg/songBg_" + bmsCoreName + ".assetbundle");
            if (bundle)
            {
                bgSprite = new Sprite(bgAssetPath);
            }
        }
        return bgSprite;
    }

    public Sprite LoadSongBgImmediately()
    {
        return LoadSongBg();
    }

    public void UnLoadSongBg()
    {
        bgSprite = null;
    }

    /// <summary>
    /// 本局结算：同步率（1/100 %）一半按判定（EX、Exact 满分，Great 0.75，Right 0.5，Miss 0），
    /// 一半按最大连击占全谱连击的比例（调用方未规定公式，取此简单的值）；超过最佳成绩即为新纪录
    /// </summary>
    public void UpdateSync(int maxCombo)
    {
        MaxComboThis = maxCombo;
        int judged = JudgeGrade.TotalEx + JudgeGrade.TotalExact + JudgeGrade.TotalGreat + JudgeGrade.TotalRight + JudgeGrade.TotalMiss;
        // Example: 6 EX, 2 Great and 2 Miss give (6 + 1.5) / 10 = 0.75; with no judgements
        // accuracy is 0 rather than a division by zero.
        float accuracy = judged == 0 ? 0f :
            (JudgeGrade.TotalEx + JudgeGrade.TotalExact + 0.75f * JudgeGrade.TotalGreat + 0.5f * JudgeGrade.TotalRight) / judged;
        float combo = JudgeGrade.TotalCombo == 0 ? 0f : Mathf.Min(1f, (float)maxCombo / JudgeGrade.TotalCombo);
        // Continuing the example, a max combo of 80 out of 100 gives round(3750 + 4000) = 7750,
        // that is 77.5%.
        SyncNumberThis = Mathf.RoundToInt(5000f * accuracy + 5000f * combo);
        // Only a strictly higher score counts; SyncNumber changes only in this object, and nothing
        // here saves it.
        NewRecordThis = SyncNumberThis > SyncNumber;
        if (NewRecordThis)
        {
            SyncNumber = SyncNumberThis;
        }
    }
}
