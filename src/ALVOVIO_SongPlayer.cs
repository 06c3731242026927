/*
 * Runs one play session of a chart-driven rhythm game inside Unity. Awake reads a tab-separated
 * chart and registers its CRI cue sheets. It sorts beat lines, their paired roll lines, notes and
 * long notes into per-track lists, then waits in a coroutine until outside code sets
 * FinishPrepare. Each frame, Update advances a clock counted in 100-nanosecond ticks, fires music
 * notes and applies speed and BPM changes in chart order, and hands at most one entity to the
 * scene once its computed distance is within EnterForwardLength. Touches arrive through AddTouch,
 * which knocks the earliest unknocked entity on the four tracks of the touched screen half. Pause,
 * resume, restart and song end all go through coroutines that fade the UI, save results, release
 * audio and load the next scene.
 */
using BMSLib;
using System.Collections.Generic;
using System.Collections;
using System.Diagnostics;
using System.Globalization;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Implements IBMSPlayer for the note entities that are built with this as their player, and
/// ITouchResponse because it passes itself to TouchButtonClass.Reset so touches come back to
/// AddTouch.
/// </summary>
public class ALVOVIO_SongPlayer : MonoBehaviour, IBMSPlayer, TouchButtonClass.ITouchResponse
{
    /// <summary>
    /// 各轨道X坐标（和note无关）
    /// </summary>
    internal float[] TrackX { get; private set; }
    /// <summary>
    /// Per-track X positions filled in Awake. As in TrackX, index 0 holds 0 and tracks 1 to 8 hold
    /// the real values.
    /// </summary>
    internal float[] TouchPeopleX { get; private set; }
    /// <summary>
    /// GetDistance starts every result from this value, so an entity whose InsertTime equals
    /// PlayTicks comes out at -170.
    /// </summary>
    internal float DeadLine { get { return -170f; } }
    /// <summary>
    /// Ticks added to almost every chart time. The value is -10000 plus the stored preference times
    /// 1000; a preference of 5 gives -5000. MusicNote rows and weather events are not shifted by
    /// it.
    /// </summary>
    internal long DisplayAdjustment { get; private set; }
    /// <summary>
    ///  <para>判定补偿</para>
    /// </summary>
    internal long JudgeCompensate { get; private set; }

    public Material ReverseMat;
    public ColorCorrectionCurves colorCorrectionCurves;
    public ALVOVIO_JudgeMessageScript judgeMessageScript;
    public ALVOVIO_ComboScript comboScript;
    public ALVOVIO_NoteFactory noteFactory;
    public ALVOVIO_ToiletRollScript toiletRollScript;
    public ALVOVIO_WeatherController weatherController;

    //动物前进
    MetronomePeopleScript metronomePeopleScript;

    /// <summary>
    /// Taken from a SongInfoPackageScript found in the scene. It stays null when there is none, and
    /// then the hard-coded song id and difficulty in Awake are used.
    /// </summary>
    internal SongInfoCore songInfoCore;
    string cueSheetName;

    // 谲面文件中相关变量
    Dictionary<string, string> wavFileNames = new Dictionary<string, string>();
    /// <summary>
    /// The three lists below are filled in chart order, and their cursors in Update only move
    /// forward. Rows must therefore appear in ascending InsertTime for changes to fire on time.
    /// </summary>
    List<SpeedChanger> speedChangerList = new List<SpeedChanger>();
    List<BPMChanger> bpmChangerList = new List<BPMChanger>();
    List<MusicNote> musicNotes = new List<MusicNote>();
    /// <summary>
    /// 分轨道音符列表
    /// </summary>
    List<NoteEntitySheath>[] noteByTrack = new List<NoteEntitySheath>[9];

    /// <summary>
    /// 分轨道动态插入音符的光标
    /// </summary>
    int[] enterIndex = new int[9];
    /// <summary>
    /// 分轨道敲击音符的光标
    /// </summary>
    int[] knockIndex = new int[9];

    /// <summary>
    /// Gates Update. It is set by PrepareingToStart and PlayResume, and cleared by PlayPause and
    /// WaitingClean.
    /// </summary>
    bool start;
    /// <summary>
    /// Written by code outside this class. PrepareingToStart polls it every frame and does not
    /// start play until it is true.
    /// </summary>
    internal bool FinishPrepare { get; set; }
    /// <summary>
    /// Session length in ticks, computed at the end of Awake.
    /// </summary>
    float songOverTime;
    /// <summary>
    /// Set at the start of WaitingToNextScene, before its first yield. This stops the next Update
    /// from starting the end-of-song coroutine a second time.
    /// </summary>
    bool songOver;

    // Bgm系统
    string bgmId;
    /// <summary>
    /// The cue's length divided by 1000. songOverTime multiplies it by 10,000,000, so it is treated
    /// as seconds.
    /// </summary>
    long bgmLength;
    /// <summary>
    /// PlayTicks at the moment the BGM cue was started. Resume and the stall patch subtract it from
    /// PlayTicks to work out where to restart the cue.
    /// </summary>
    long bgmStartTime;

    /// <summary>
    /// Kept apart from the keysound source so the BGM can be stopped and restarted at an offset
    /// without cutting the other sounds.
    /// </summary>
    CriAtomSource bgmAudioSourceCri;
    /// <summary>
    /// WAV源
    /// </summary>
    CriAtomSource audioSourceCri;
    /// <summary>
    /// hitEffect
    /// </summary>
    CriAtomSource hitEffectAudioSourceCri;

    /// <summary>
    /// 0 正常流速 -1 预备变速 1已变速
    /// </summary>
    int speedTree;
    /// <summary>
    /// BMS 默认流速
    /// </summary>
    float defaultSpeedL;
    /// <summary>
    /// True when the stored preference is nonzero.
    /// </summary>
    internal bool MissVibrate { get; private set; }
    /// <summary>
    /// Raised on every speed change and on resume, and kept up for a few frames by the counter
    /// logic in Update.
    /// </summary>
    public bool SpeedChanged { get; private set; }
    /// <summary>
    /// Distance units per tick. It comes from SpeedStall / 20000 and falls back to 0.0003 when that
    /// gives zero or less.
    /// </summary>
    public float SpeedL { get; private set; }
    /// <summary>
    /// The same speed per second, that is SpeedL times 10,000,000 ticks.
    /// </summary>
    public float SpeedF { get; private set; }
    /// <summary>
    /// Index of the next speed change not yet applied. GetDistance and GetSpeedL start their scans
    /// from this index.
    /// </summary>
    int speedChangerIndex;
    /// <summary>
    /// bpm播放光标
    /// </summary>
    int bpmChangerIndex;
    /// <summary>
    /// BPM, BeatTime in seconds and BeatTimeL in ticks are always set together. For example, 120
    /// BPM gives 0.5 s and 5,000,000 ticks.
    /// </summary>
    public float BPM { get; private set; }
    public float BeatTime { get; private set; }
    public long BeatTimeL { get; private set; }
    /// <summary>
    /// Defaults to 4. A SubBeatNumber row only affects BeatLine rows parsed after it.
    /// </summary>
    public int SubBeatNumber { get; private set; }
    /// <summary>
    /// Clock in 100-nanosecond ticks. It starts at -17,000,000, so chart time 0 is reached 1.7 s
    /// after Update begins counting.
    /// </summary>
    public long PlayTicks { get; private set; }
    /// <summary>
    /// musicNote插入光标
    /// </summary>
    int playI;

    /// <summary>
    /// Starts as Auto and is replaced by the stored "SoundHelper" preference when a song package is
    /// present.
    /// </summary>
    public HitEffectMode HitEffectSetting { get; private set; }

    string assetBundlePath;
    /// <summary>
    /// Given a reference on load, and unloaded through AssetBundleManager only when the song ends
    /// normally.
    /// </summary>
    AssetBundle songAssetBundle;

    //UI
    public Button pauseButton;
    /// <summary>
    /// Cached so the fade coroutines can change the pause button's alpha directly.
    /// </summary>
    Image pauseButtonImage;
    /// <summary>
    /// All of these are disabled before any scene change so they cannot be pressed during the exit
    /// animation.
    /// </summary>
    public Button[] pauseButtons;
    public Image pauseBgImage;
    public Sprite pauseBgPadSprite;
    public Canvas enterCanvas;
    /// <summary>
    /// 进入动画Canvas的RectTransform
    /// </summary>
    RectTransform enterCanvasRectTransform;
    /// <summary>
    /// Holds mask and background images in alternating pairs, which Awake splits into the two
    /// arrays below.
    /// </summary>
    public Image[] enterSongBgImages;
    Image[] enterSongBgMaskImages;
    Image[] enterSongBgBgImages;
    /// <summary>
    /// NoteEnterUpdate enters an entity once GetDistance for it falls below this length.
    /// </summary>
    internal float EnterForwardLength { get { return 7500f; } }
    public SpriteRenderer selectedSongBgRenderer;

    /// <summary>
    /// These four transforms and bgcanvas are only repositioned for the Quan ratio; bgcanvas is
    /// also scaled for IPad_20_9.
    /// </summary>
    public Transform jiuxian;
    public Transform qiezi;
    public Transform cat;
    public Transform songshu;
    public Transform bgcanvas;

    /// <summary>
    /// Passed to the weather controller for ShowBg events.
    /// </summary>
    public SpriteRenderer ShowBg;

    /// <summary>
    /// Passed to the weather controller for the ChangeColor events.
    /// </summary>
    public GlowEffect glowEffect;

    private void Awake()
    {
        // Releases assets that are no longer referenced before this scene loads its own.
        Resources.UnloadUnusedAssets();
        UnityEngine.Debug.Log("Stopwatch.Frequency = " + Stopwatch.Frequency + "\nSystemInfo.operatingSystem = " + SystemInfo.operatingSystem);
        // Index 0 is a placeholder so that the chart's track numbers 1 to 8 can index the array
        // directly.
        TrackX = new float[9] { 0, -288, -216, -143, -70, 70, 143, 216, 288 };
        TouchPeopleX = new float[9] { 0, -255f, -192f, -126f, -61f, 61f, 126f, 192f, 255f };
        string songId = string.Empty;
        string difficulty = string.Empty;
        // Each LongNoteSub row attaches to the LongNote parsed most recently, so in the chart it
        // must follow its LongNote.
        LongNote lastLongNote = null;
        // All nine lists are created because chart track numbers index the array directly.
        for (int i = 0; i < 9; i++)
        {
            noteByTrack[i] = new List<NoteEntitySheath>();
        }
        SubBeatNumber = 4;

        // Fallback ids, used only when no song package is found. The second difficulty assignment
        // wins, so the fallback is "hard".
        songId = "doomsdayDisco";
        difficulty = "easy";
        difficulty = "hard";

        // The values set here are the default-ratio values. The switch below overrides them per
        // screen ratio.
        selectedSongBgRenderer.transform.localScale = new Vector3(134.85f, 134.85f, 1f);
        enterCanvasRectTransform = enterCanvas.GetComponent<RectTransform>();
        enterCanvasRectTransform.anchoredPosition3D = new Vector3(0, 0, 741.56f);

        switch (CameraAdapter.GetRatioTypeWithRegular())
        {
            // 4:3
            case CameraAdapter.ScreenRatioType.IPad_43:
                Camera.main.fieldOfView = 51.8f;
                selectedSongBgRenderer.transform.localScale = new Vector3(178.64f, 178.64f, 1f);
                enterCanvasRectTransform.anchoredPosition3D = new Vector3(0, 0, 559.8f);
                pauseBgImage.sprite = pauseBgPadSprite;
                pauseBgImage.rectTransform.sizeDelta = new Vector2(960f, 720f);
                break;
            // 3.2
            case CameraAdapter.ScreenRatioType.IPhone4_32:
                Camera.main.fieldOfView = 46.7f;
                selectedSongBgRenderer.transform.localScale = new Vector3(158.45f, 158.45f, 1f);
                enterCanvasRectTransform.anchoredPosition3D = new Vector3(0, 0, 631.1f);
                pauseBgImage.sprite = pauseBgPadSprite;
                // 因为用的pad图片，所以相应调整大小
                pauseBgImage.rectTransform.sizeDelta = new Vector2(960f, 720f);
                break;
            // 16：9
            case CameraAdapter.ScreenRatioType.MIX_189:
                selectedSongBgRenderer.transform.localScale = new Vector3(151.7f, 151.7f, 1f);
                enterCanvasRectTransform.anchoredPosition3D = new Vector3(0, 0, 659.2f);
                // Lets the pause button's canvas scale with whichever screen side fits, and the
                // button itself is enlarged.
                pauseButton.transform.parent.GetComponent<CanvasScaler>().screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
                pauseButton.transform.localScale *= 1.4f;
                break;

            // 1.99：1
            case CameraAdapter.ScreenRatioType.IPhoneX_199:
                selectedSongBgRenderer.transform.localScale = new Vector3(164.26f, 164.26f, 1f);
                enterCanvasRectTransform.anchoredPosition3D = new Vector3(0, 0, 608.9f);
                pauseButton.transform.parent.GetComponent<CanvasScaler>().screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
                pauseButton.transform.localScale *= 1.6f;
                // On the wide ratios the metronome animal is moved and shrunk. The same object is
                // looked up again later in Awake.
                metronomePeopleScript = FindObjectOfType<MetronomePeopleScript>();
                if (metronomePeopleScript != null)  //动物
                {
                    metronomePeopleScript.GetComponent<RectTransform>().anchoredPosition = new Vector2(-190, 154);
                    metronomePeopleScript.transform.localScale = new Vector3(0.25f, 0.25f, 1f);
                }        
                break;

            //20：9
            case CameraAdapter.ScreenRatioType.IPad_20_9:
                selectedSongBgRenderer.transform.localScale = new Vector3(171.8f, 171.8f, 1f);
                bgcanvas.localScale = new Vector3(1.05f, 1.05f, 1f);
                enterCanvasRectTransform.anchoredPosition3D = new Vector3(0, 0, 608.9f);
                pauseButton.transform.parent.GetComponent<CanvasScaler>().screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
                metronomePeopleScript = FindObjectOfType<MetronomePeopleScript>();
                if (metronomePeopleScript != null)  //动物
                {
                    metronomePeopleScript.GetComponent<RectTransform>().anchoredPosition = new Vector2(-190, 154);
                    metronomePeopleScript.transform.localScale = new Vector3(0.25f, 0.25f, 1f);
                }
                break;

            //2.25：1
            case CameraAdapter.ScreenRatioType.Quan:
                selectedSongBgRenderer.transform.localScale = new Vector3(209f, 209f, 1f);

                jiuxian.localPosition = new Vector3(-1578f, -228.1f, 2000);
                jiuxian.localScale = new Vector3(140.857f, 161.378f, 1f);

                qiezi.localPosition = new Vector3(1510f, -171.6f, 2000);
                qiezi.localScale = new Vector3(167.803f, 188.812f, 1f);

                cat.localPosition = new Vector3(-902f, 352.9f, 2000);
                cat.localScale = new Vector3(183.115f, 209.791f, 1f);

                songshu.localPosition = new Vector3(883.7f, 421.3f, 2000);
                songshu.localScale = new Vector3(183.115f, 209.791f, 1f);

                bgcanvas.localScale = new Vector3(1.3f, 1.3f, 1f);
                enterCanvasRectTransform.anchoredPosition3D = new Vector3(0, 0, 608.9f);
                pauseButton.transform.parent.GetComponent<CanvasScaler>().screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
                metronomePeopleScript = FindObjectOfType<MetronomePeopleScript>();
                if (metronomePeopleScript != null)  //动物
                {
                    metronomePeopleScript.GetComponent<RectTransform>().anchoredPosition = new Vector2(-190, 154);
                    metronomePeopleScript.transform.localScale = new Vector3(0.25f, 0.25f, 1f);
                }
                break;

            // 16：10 4.3 原始参数
            default:
                break;
        }

        // The pause button starts hidden and inactive. DimingInPauseButton fades it in and then
        // enables it.
        pauseButton.enabled = false;
        pauseButtonImage = pauseButton.image;
        pauseButtonImage.color = Color.clear;

        pauseBgImage.gameObject.SetActive(false);
        // Even indices become masks and odd indices backgrounds. For example, six images give
        // three of each.
        enterSongBgMaskImages = new Image[enterSongBgImages.Length / 2];
        enterSongBgBgImages = new Image[enterSongBgImages.Length / 2];
        for (int i = 0; i < enterSongBgImages.Length; i += 2)
        {
            enterSongBgMaskImages[i / 2] = enterSongBgImages[i];
            enterSongBgBgImages[i / 2] = enterSongBgImages[i + 1];
        }

        // Only the first line is used, in the chart loop. Its second tab-separated field decides
        // whether visual weather rows are scheduled.
        string settingStr = PlayerPrefs.GetString("AdvSceneSettingString", "\n"); // 读取需要文件，获取打击效果方式，就不要一遍一遍读了
        string[] settings = settingStr.Split('\n');
        // These defaults apply when no song package is present. The package branch adds the stored
        // preferences on top of them.
        HitEffectSetting = HitEffectMode.Auto;
        DisplayAdjustment = -10000;
        JudgeCompensate = -430000;

        enterCanvas.enabled = true;

        SongInfoPackageScript songInfoPackageScript = FindObjectOfType<SongInfoPackageScript>();
        if (songInfoPackageScript != null)
        {
            songInfoPackageScript.bgRenderer.gameObject.SetActive(false);
            if (songInfoPackageScript.songInfoCore != null)
            {
                songInfoCore = songInfoPackageScript.songInfoCore;
                // Points the info object at the package's GameObject so BackToSelectScene can
                // rename it later.
                songInfoCore.gameObject = songInfoPackageScript.gameObject;
                songId = songInfoCore.bmsCoreName;
                difficulty = songInfoCore.hardMode;
                // Chart playback speed in distance per tick, derived from the stored speed stall.
                SpeedL = songInfoCore.SpeedStall / 20000f;
                HitEffectSetting = (HitEffectMode)PlayerPrefs.GetInt("SoundHelper", 0);
                DisplayAdjustment += PlayerPrefs.GetInt("DisplayAdjustment", 0) * 1000L;
                JudgeCompensate += PlayerPrefs.GetInt("JudgeCompensate", 0) * -10000L;
                // Without a purchase record, a return to song select is started and the rest of
                // Awake is skipped. start stays false, so Update does nothing.
                if (!UserMemory.HasPurchaseId(songInfoCore.ProductId))
                {
                    UnityEngine.Debug.LogWarning("存档中没有购买记录 " + songInfoCore.ProductId);
                    BackToSelectScene();
                    return;
                }
                // The song background is shared by the end-of-song renderer, which stays hidden
                // until the exit animation, and by every blind background image.
                Sprite songBg = songInfoCore.LoadSongBgImmediately();
                selectedSongBgRenderer.sprite = songBg;
                selectedSongBgRenderer.enabled = false;
                for (int i = 0; i < enterSongBgMaskImages.Length; i++)
                {
                    enterSongBgBgImages[i].sprite = songBg;
                }
            }
        }

        MissVibrate = PlayerPrefs.GetInt("MissVibrate", 0) != 0;

        // Grades and touch state are reset before parsing so nothing from a previous session
        // remains.
        JudgeGrade.Reset();
        TouchButtonClass.Reset(this);

        // For the fallback song, the cue sheet is "song_doomsdayDisco" and the chart resource is
        // "Song/doomsdayDisco_ios/doomsdayDisco_hard_encrypt".
        cueSheetName = "song_" + songId;
        string cueSheetFileName = cueSheetName + ".acb";
        string resourceFileName = "Song/" + songId + "_ios/";
        string fileName = songId + "_" + difficulty;
        // A constant true, so the "_encrypt" suffix is always appended.
        const bool isEncrypt = true;
        if (isEncrypt)
        {
            fileName = fileName + "_encrypt";
        }
        TextAsset bmsTxt = (TextAsset)Resources.Load(resourceFileName + fileName);
        assetBundlePath = "/Song/song_" + songId + ".assetbundle";
        // When a bundle exists at the path, its reference count is raised. It is released only on
        // normal song end, in WaitingToNextScene.
        songAssetBundle = AssetBundleManager.GetAssetBundleAtPath(assetBundlePath);
        if (songAssetBundle)
        {
            UnityEngine.Debug.Log("use  assetBundle " + assetBundlePath);
            if (AssetBundleManager.assetBundleMap.ContainsKey(assetBundlePath))
            {
                AssetBundleManager.assetBundleMap[assetBundlePath].RetainReference();
            }
        }
        // obb 拷贝acb
        if (AssetBundleManager.UseObb())
        {
            // 点击进入动画 音效
            string tempPath = Application.persistentDataPath + "/SongAcb/" + "enterSceneSound" + ".acb";
            AssetBundleManager.CopyForObb(Application.streamingAssetsPath + "/" + "enterSceneSound" + ".acb", tempPath);
            CriAtom.AddCueSheet("enterSceneSound", tempPath, string.Empty);

            // 歌曲音效文件
            cueSheetFileName = Application.persistentDataPath + "/SongAcb/" + cueSheetName + ".acb";
            AssetBundleManager.CopyForObb(Application.streamingAssetsPath + "/" + cueSheetName + ".acb", cueSheetFileName);

            //HitEffect音效文件
            string tempPath2 = Application.persistentDataPath + "/SongAcb/" + "hitEffect" + ".acb";
            AssetBundleManager.CopyForObb(Application.streamingAssetsPath + "/" + "hitEffect" + ".acb", tempPath2);
            CriAtom.AddCueSheet("hitEffect", tempPath2, string.Empty);
        }
        // cueSheetFileName is either the plain file name or the copied path set in the branch
        // above.
        CriAtom.AddCueSheet(cueSheetName, cueSheetFileName, string.Empty);
        CriAtomCueSheet cueSheet = CriAtom.GetCueSheet(cueSheetName);

        string bms = AssetBundleManager.GetBmsText(bmsTxt);
        // If the chart text or the cue sheet's acb is missing, a return to song select is started
        // and parsing is skipped.
        if (bmsTxt == null || bms == null || cueSheet.acb == null)
        {
            UnityEngine.Debug.LogError("未找到谱面\t" + fileName);
            BackToSelectScene();
            return;
        }
        // Each chart row is a command name followed by tab-separated fields. Rows with fewer than
        // two fields are ignored.
        string[] bmsTxtRows = bms.Split('\n');
        foreach (string bmsRow in bmsTxtRows)
        {
            string[] args = bmsRow.Split('\t');
            if (args.Length < 2) { continue; }

            string cmd = args[0];
            if (cmd.Equals("BPM"))
            {
                // Invariant culture keeps the decimal point readable on any device locale.
                BPM = float.Parse(args[1], CultureInfo.InvariantCulture);
                BeatTime = 60f / BPM; BeatTimeL = (long)(BeatTime * 10000000f);
                UnityEngine.Debug.Log("BeatTime = " + BeatTime);
            }
            // 转储WAD
            else if (cmd.Equals("WAV"))
            {
                // Maps a chart sound id to a cue name. Only cues whose length is positive are
                // registered. A chart id that repeats makes Dictionary.Add throw.
                string inFileName = args[1];
                string outFileName = args[2];
                CriAtomEx.CueInfo info = new CriAtomEx.CueInfo();
                cueSheet.acb.GetCueInfo(outFileName, out info);
                if (info.length > 0)
                {
                    wavFileNames.Add(inFileName, outFileName);
                    // The longest registered cue becomes the BGM. For example, cues of 2000 and
                    // 95000 give lengths 2 and 95, so the second wins.
                    if (string.IsNullOrEmpty(bgmId) || info.length / 1000 > bgmLength)
                    {
                        bgmId = outFileName;
                        bgmLength = info.length / 1000;
                    }
                }
            }
            else if (cmd.Equals("BeatLine"))
            {
                // Track is field mod 8 plus 1, so 0 to 7 map to tracks 1 to 8, and 9 maps to 2.
                long insertTime = long.Parse(args[1]) + DisplayAdjustment;
                int track = (int.Parse(args[2]) % 8 + 1);
                long despawnTime = insertTime + BeatTimeL * SubBeatNumber + DisplayAdjustment;
                if (args.Length > 4)
                {
                    despawnTime = long.Parse(args[4]) + DisplayAdjustment;
                }
                else
                {
                    // Without a fifth field, the end time is SubBeatNumber beats after insertTime,
                    // plus DisplayAdjustment once more. At 120 BPM and 4 sub-beats that is
                    // 20,000,000 ticks later.
                    despawnTime = insertTime + BeatTimeL * SubBeatNumber + DisplayAdjustment;
                }
                BeatLine beatLine = new BeatLine(insertTime, track, args[3], despawnTime, this);
                noteByTrack[track].Add(new NoteEntitySheath(beatLine));
                // The roll line ends at the beat line's start and lasts as long as the beat line.
                // A beat line from 30,000,000 to 50,000,000 gives a roll line starting at
                // 10,000,000. Because the track cursor follows list order, it is entered only
                // after its beat line.
                NoteEntitySheath throwLine = new NoteEntitySheath(new ALVOVIO_ToiletRollScript.ToiletRollLine(insertTime - (despawnTime - insertTime), track, insertTime, this));
                throwLine.isToiletRollLine = true;
                noteByTrack[track].Add(throwLine);
            }
            // 改变流速
            else if (cmd.Equals("SpeedChange"))
            {
                // changeTo is a multiplier applied to defaultSpeedL when the change fires, not an
                // absolute speed.
                long insertTime = long.Parse(args[1]) + DisplayAdjustment;
                float changeTo = float.Parse(args[2], CultureInfo.InvariantCulture);
                speedChangerList.Add(new SpeedChanger(insertTime, changeTo));
            }
            // 改变BPM
            else if (cmd.Equals("BPMChanger"))
            {
                long insertTime = long.Parse(args[1]) + DisplayAdjustment;
                float bpm = float.Parse(args[2], CultureInfo.InvariantCulture);
                bpmChangerList.Add(new BPMChanger(insertTime, bpm));
            }
            // 背景音乐事件（已过时）
            else if (cmd.Equals("MusicNote"))
            {
                // These times are not shifted by DisplayAdjustment. A row is kept only if its
                // sound id was declared by an earlier WAV row.
                long insertTime = long.Parse(args[1]);
                string bgm = args[3];
                if (wavFileNames.ContainsKey(bgm))
                {
                    MusicNote musicNote = new MusicNote(insertTime, int.Parse(args[2]), wavFileNames[bgm], this);
                    musicNotes.Add(musicNote);
                }
            }
            // 添加Note
            else if (cmd.Equals("Note"))
            {
                long insertTime = long.Parse(args[1]) + DisplayAdjustment;
                int track = int.Parse(args[2]);
                string buttonSound = args[3];
                // An undeclared sound id becomes an empty cue name.
                buttonSound = wavFileNames.ContainsKey(buttonSound) ? wavFileNames[buttonSound] : string.Empty;
                Note note = new Note(insertTime, track, buttonSound, this);
                noteByTrack[track].Add(new NoteEntitySheath(note));
            }
            // 添加LongNote
            else if (cmd.Equals("LongNote"))
            {
                long insertTime = long.Parse(args[1]) + DisplayAdjustment;
                int track = int.Parse(args[2]);
                string buttonSound = args[3];
                // End time of the hold, shifted in the same way as its start.
                long despawnTime = long.Parse(args[4]) + DisplayAdjustment;
                buttonSound = wavFileNames.ContainsKey(buttonSound) ? wavFileNames[buttonSound] : string.Empty;
                LongNote longNote = new LongNote(insertTime, track, buttonSound, despawnTime, this);
                noteByTrack[track].Add(new NoteEntitySheath(longNote));
                lastLongNote = longNote;
            }
            // 添加子控制点
            else if (cmd.Equals("LongNoteSub"))
            {
                long insertTime = long.Parse(args[1]) + DisplayAdjustment;
                int track = int.Parse(args[2]);
                string soundId = args[3];
                // keepTo and value are passed unchanged to the parent long note's sub-control
                // point.
                long keepTo = long.Parse(args[4]) + DisplayAdjustment;
                int value = int.Parse(args[5]);
                soundId = wavFileNames.ContainsKey(soundId) ? wavFileNames[soundId] : string.Empty;
                lastLongNote.AddSub(insertTime, track, soundId, keepTo, value);
            }
            /*谱面相关信息*/
            // Note工厂预处理
            else if (cmd.Equals("NoteFactoryPrepare"))
            {
                // Three counts that the chart gives the note factory for its preparation step.
                int jDogPrepare = int.Parse(args[1]);
                int frogPrepare = int.Parse(args[2]);
                int dogPrepare = int.Parse(args[3]);
                noteFactory.NoteFactoryPrepare(jDogPrepare, frogPrepare, dogPrepare);
            }
            // 节拍数
            else if (cmd.Equals("SubBeatNumber"))
            {
                SubBeatNumber = int.Parse(args[1]);
            }

            // Weather rows are only scheduled when the first settings line has "0" in its second
            // field. Their times are not shifted by DisplayAdjustment.
            if (settings[0].Split('\t')[1] == "0")
            {
                // 反色
                if (cmd.Equals("ReverseColor"))
                {
                    long start = long.Parse(args[1]);
                    float maxReverseValue = float.Parse(args[2], CultureInfo.InvariantCulture);
                    long duration = long.Parse(args[3]);
                    weatherController.AddReverseColor(start, maxReverseValue, duration, ReverseMat);
                }
                else if (cmd.Equals("MoveCamera"))
                {
                    long start = long.Parse(args[1]);
                    string direction = args[2];
                    weatherController.AddMoveCamera(start, direction, ReverseMat);
                }
                else if (cmd.Equals("ChangeColor R"))
                {
                    long start = long.Parse(args[1]);
                    string colorPool = args[2];
                    long duration = long.Parse(args[3]);
                    weatherController.AddChangeColorR(start, colorPool, duration, glowEffect);
                }
                else if (cmd.Equals("ChangeColor B"))
                {
                    long start = long.Parse(args[1]);
                    string colorPool = args[2];
                    long duration = long.Parse(args[3]);
                    weatherController.AddChangeColorB(start, colorPool, duration, glowEffect);
                }
                else if (cmd.Equals("ChangeColor G"))
                {
                    long start = long.Parse(args[1]);
                    string colorPool = args[2];
                    long duration = long.Parse(args[3]);
                    weatherController.AddChangeColorG(start, colorPool, duration, glowEffect);
                }
                else if (cmd.Equals("ShowBg"))
                {
                    long start = long.Parse(args[1]);
                    string imgId = args[2];
                    long duration = long.Parse(args[3]);
                    weatherController.AddShowBg(start, imgId, duration, ShowBg);
                }
            }
        }

        //创建用于播放BGM的音源
        bgmAudioSourceCri = new GameObject("bgmSourceCri").AddComponent<CriAtomSource>();
        bgmAudioSourceCri.use3dPositioning = false;
        bgmAudioSourceCri.androidUseLowLatencyVoicePool = true;

        //创建用于播放WAV的音源
        audioSourceCri = new GameObject("audioSourceCri").AddComponent<CriAtomSource>();
        audioSourceCri.use3dPositioning = false;
        audioSourceCri.androidUseLowLatencyVoicePool = true;

        //创建用于播放HitEffect的音源
        hitEffectAudioSourceCri = new GameObject("hitEffectAudioSourceCri").AddComponent<CriAtomSource>();
        hitEffectAudioSourceCri.use3dPositioning = false;
        hitEffectAudioSourceCri.androidUseLowLatencyVoicePool = true;

        //动物出现播放动画
        metronomePeopleScript = FindObjectOfType<MetronomePeopleScript>();
        if (metronomePeopleScript)
        {
            metronomePeopleScript.gameObject.SetActive(false);
            metronomePeopleScript.songPlayer = this;
        }

        //上端Combo数字动物
        comboScript.metronomePeopleScript = metronomePeopleScript;

        // Length in ticks: a 120 s song gives 1,200,000,000. Without a package, the longest cue's
        // length is used.
        songOverTime = (10000000 * (songInfoCore != null ? songInfoCore.songLength : bgmLength));
        SpeedL = SpeedL > 0 ? SpeedL : 0.0003f;
        // Baseline for every SpeedChange multiplier in Update, GetDistance and GetSpeedL.
        defaultSpeedL = SpeedL;
        // SpeedF has to be recomputed whenever SpeedL changes, as Update does after each speed
        // change.
        SpeedF = SpeedL * 10000000f;

        UnityEngine.Debug.Log("note move length after enter = " + EnterForwardLength);
        // A 1.7 s lead-in before chart time 0.
        PlayTicks = -17000000;
        StartCoroutine(PrepareingToStart());
    }

    /// <summary>
    /// 当知道是进入游戏场景时，就盲去加载
    /// </summary>
    /// <returns></returns>
    IEnumerator PrepareingToStart()
    {
        // Checks FinishPrepare once per frame, doing nothing until it is true.
        while (!FinishPrepare)
        {
            yield return 0;
        }

        // Turns on both the component and the start gate, then starts the intro blinds and, after
        // 5 s, a 1 s fade-in of the pause button.
        enabled = true;
        start = true;
        weatherController.StartPlay();
        UnityEngine.Debug.Log((songInfoCore != null ? songInfoCore.RealName : string.Empty) + " start play");
        StartCoroutine(EnteringEffect());
        StartCoroutine(DimingInPauseButton(5f, 1f));
    }

    void Start()
    {

    }

    IEnumerator EnteringEffect()
    {
        // The intro sound starts after the end of the first frame of this coroutine.
        enterCanvas.enabled = true;
        yield return new WaitForEndOfFrame();
        audioSourceCri.Play("ALVOVIO_enterSceneSound");

        float blindHeight = enterSongBgMaskImages[0].rectTransform.sizeDelta.y;
        float time1 = 1.55f;
        // Mask height shrinks linearly from its full height toward 0 over 1.55 s; at 0.775 s it is
        // at half height. The canvas is then disabled, which hides any height left over from the
        // last frame.
        for (float timeShift = 0; timeShift < time1; timeShift += Time.deltaTime)
        {
            float progress = timeShift / time1;
            for (int i = 0; i < enterSongBgMaskImages.Length; i++)
            {
                enterSongBgMaskImages[i].rectTransform.sizeDelta = new Vector2(960, (1f - progress) * blindHeight);
            }
            yield return 0;
        }
        if (metronomePeopleScript)
        {
            metronomePeopleScript.gameObject.SetActive(true);
        }
        enterCanvas.enabled = false;
    }

    /// <summary>
    /// Waits waitTime scaled seconds, then ramps alpha from 0 toward 1 over time seconds. The
    /// button is enabled only afterwards, and PlayPause ignores calls until then.
    /// </summary>
    IEnumerator DimingInPauseButton(float waitTime, float time)
    {
        yield return new WaitForSeconds(waitTime);
        for (float timeShift = 0; timeShift < time; timeShift += Time.deltaTime)
        {
            float progress = timeShift / time;
            pauseButtonImage.color = new Color(1f, 1f, 1f, progress);
            yield return 0;
        }
        pauseButton.enabled = true;
        pauseButtonImage.color = Color.white;
    }

    void Update()
    {
        if (!start) { return; }

        // Uses scaled delta time, so the clock stops while timeScale is 0. At 60 fps it adds about
        // 166,666 ticks per frame.
        PlayTicks += (long)(Time.deltaTime * 10000000.0f);
        if (songOverTime < PlayTicks && !songOver)
        {
            StartCoroutine(WaitingToNextScene("SettlementScene", true));
        }

        // Music notes fire early by JudgeGrade.ScriptDelay ticks, and all that are due are fired
        // in the same frame.
        while (playI < musicNotes.Count && musicNotes[playI].InsertTime <= PlayTicks + JudgeGrade.ScriptDelay)
        {
            musicNotes[playI].Knock(PlayTicks);
            playI++;
        }

        // After a change sets speedTree to -2, the next frames count -1, 0, then 1. SpeedChanged
        // is therefore still true for two more frames and clears on the third.
        if (SpeedChanged)
        {
            speedTree++;
            SpeedChanged = speedTree > 0 ? false : true;
        }

        // At most one speed change is applied per frame. A second change due in the same frame
        // waits for the next one.
        if (speedChangerIndex < speedChangerList.Count)
        {
            if (speedChangerList[speedChangerIndex].InsertTime <= PlayTicks)
            {
                SpeedL = defaultSpeedL * speedChangerList[speedChangerIndex++].Changer;
                SpeedF = SpeedL * 10000000.0f;
                UnityEngine.Debug.Log("speed change\tSpeedL = " + SpeedL);
                SpeedChanged = true;
                speedTree = -2;
            }
        }

        // BPM changes likewise advance one per frame and recompute both beat-time forms.
        if (bpmChangerIndex < bpmChangerList.Count)
        {
            if (bpmChangerList[bpmChangerIndex].InsertTime <= PlayTicks)
            {
                BPM = bpmChangerList[bpmChangerIndex++].Bpm;
                BeatTime = 60f / BPM; BeatTimeL = (long)(BeatTime * 10000000f);
                UnityEngine.Debug.Log("BPM changed " + BPM + "\tBeatTime = " + BeatTime);
            }
        }

        // New entities are entered before touches are handled, so a note entered this frame can be
        // hit in the same frame.
        NoteEnterUpdate();
        TouchButtonClass.UpdateTouchs();
        KartunPatchV1();
    }

    /// <summary>
    /// 先放进冰箱吧
    /// </summary>
    void NoteEnterUpdate()
    {
        // Looks only at the head entry of tracks 1 to 8 and keeps the earliest one within range. A
        // tie goes to the lower track, because the comparison is strict.
        NoteEntitySheath insertNote = null;
        for (int track = 1; track < 9; track++)
        {
            if (enterIndex[track] < noteByTrack[track].Count &&
                GetDistance(noteByTrack[track][enterIndex[track]].InsertTime) < EnterForwardLength)
            {
                if (insertNote == null || noteByTrack[track][enterIndex[track]].InsertTime < insertNote.InsertTime)
                {
                    insertNote = noteByTrack[track][enterIndex[track]];
                }
            }
        }

        // Only one entity is entered per frame, and its track cursor advances even when it is a
        // roll line.
        if (insertNote != null)
        {
            enterIndex[insertNote.Track]++;
            if (insertNote.isToiletRollLine)
            {
                // Roll lines go to the roll script and never get an entity script.
                toiletRollScript.RaseRollLineAdd(insertNote.noteEntity as ALVOVIO_ToiletRollScript.ToiletRollLine);
                return;
            }
            switch (insertNote.Type)
            {
                case NoteEntity.NoteType.BeatLine: noteFactory.EnterBeatLine(insertNote.noteEntity as BeatLine); break;
                // The script returned by the factory is stored so that NoteEntitySheath.Knock can
                // reach it. BeatLines store nothing.
                case NoteEntity.NoteType.Note: insertNote.noteEntityScript = noteFactory.EnterNote(insertNote.noteEntity as Note); break;
                case NoteEntity.NoteType.LongNote: insertNote.noteEntityScript = noteFactory.EnterLongNote(insertNote.noteEntity as LongNote); break;
            }
        }
    }

    /// <summary>
    /// 处理触摸事件
    /// </summary>
    public void AddTouch(TouchButtonClass.FingerTouch fingerTouch)
    {
        // Picks the earliest unknocked head across four tracks. A touch on the left half of the
        // screen covers tracks 1 to 4, and one on the right half covers 5 to 8.
        NoteEntitySheath knockNote = null;
        int mid = (fingerTouch.touch.position.x < Screen.currentResolution.width / 2) ? 1 : 5;
        for (int track = mid; track < mid + 4; track++)
        {
            // Skips entries already knocked. The cursor never moves back, so a knocked entry is
            // never looked at again.
            while (knockIndex[track] < noteByTrack[track].Count && noteByTrack[track][knockIndex[track]].Knocked)
            {
                knockIndex[track]++;
            }
            if (knockIndex[track] < noteByTrack[track].Count)
            {
                if (knockNote == null || noteByTrack[track][knockIndex[track]].InsertTime < knockNote.InsertTime)
                {
                    knockNote = noteByTrack[track][knockIndex[track]];
                }
            }
        }

        // A BeatLine head returns true without reaching any script. An entity that has not yet
        // been entered has no script and returns false.
        if (knockNote != null && knockNote.Knock(PlayTicks + JudgeCompensate))
        {

        }
    }

    /// <summary>
    /// 处理屏幕轨道按键
    /// </summary>
    public void AddButton(int track)
    {
    }

    /// <summary>
    /// <para>采用生硬手段解决 卡顿现象</para>
    /// </summary>
    float lastDt;
    /// <summary>
    /// Treats a frame much shorter than the one before it, under one eighth, as recovery from a
    /// stall. For example, 0.4 s followed by 0.016 s triggers it. A playing BGM is then restarted
    /// at (PlayTicks - bgmStartTime) / 10000 milliseconds to line it up with the clock again.
    /// </summary>
    void KartunPatchV1()
    {
        if (Time.deltaTime < lastDt / 8)
        {
            if (!string.IsNullOrEmpty(bgmAudioSourceCri.cueName) && bgmAudioSourceCri.status == CriAtomSource.Status.Playing)
            {
                bgmAudioSourceCri.Stop();
                bgmAudioSourceCri.startTime = (int)((PlayTicks - bgmStartTime) / 10000);
                bgmAudioSourceCri.Play();
            }
            if (Application.platform != RuntimePlatform.WebGLPlayer)
            {
                UnityEngine.Debug.Log("卡顿");
            }
        }
        lastDt = Time.deltaTime;
    }

    /// <summary>
    /// Grades 0 to 4 map to named animator states, and any other value maps to "Default State".
    /// </summary>
    internal string GetJudgeGradeAnimStateName(int judgeGrade)
    {
        string stateName = "Default State";
        switch (judgeGrade)
        {
            case 0: stateName = "EX State"; break;
            case 1: stateName = "Exact State"; break;
            case 2: stateName = "Great State"; break;
            case 3: stateName = "Right State"; break;
            case 4: stateName = "Miss State"; break;
        }
        return stateName;
    }

    /// <summary>
    /// Only cue names registered from WAV rows play. The BGM cue restarts on its own source from 0
    /// and records PlayTicks as its start, while every other cue plays on the keysound source.
    /// </summary>
    public bool PlayWAVById(string wavId)
    {
        if (wavFileNames.ContainsValue(wavId))
        {
            if (wavId == bgmId)
            {
                bgmStartTime = PlayTicks;
                bgmAudioSourceCri.cueName = wavId;
                bgmAudioSourceCri.startTime = 0;
                bgmAudioSourceCri.Play();
            }
            else
            {
                audioSourceCri.Play(wavId);
            }
        }
        return false;
    }

    /// <summary>
    /// volume 0~1 表音量大小 用于调节与BGM的整体音量
    /// </summary>
    public void PlayNoteHitEffectSound(float volume)
    {
        hitEffectAudioSourceCri.volume = volume;
        hitEffectAudioSourceCri.Play("common_note");
    }

    /// <summary>
    /// volume 0~1 表音量大小 用于调节与BGM的整体音量
    /// </summary>
    public void PlayLongNoteSubHitEffectSound(float volume)
    {
        // Control-point hits play 0.2 louder than the volume passed in.
        hitEffectAudioSourceCri.volume = volume + 0.2f;
        hitEffectAudioSourceCri.Play("control_points");
    }

    /// <summary>
    /// Integrates speed piecewise from now up to insertTime across the pending speed changes. With
    /// PlayTicks 0, speed 0.0003, a change to double speed at 1,000,000 and insertTime 3,000,000,
    /// the result is -170 + 300 + 1200 = 1330. Times already past give values below -170.
    /// </summary>
    public float GetDistance(long insertTime)
    {
        float relativeDistance = DeadLine;
        long lastChangeTime = PlayTicks;
        float speedL = SpeedL;
        for (int i = speedChangerIndex; i < speedChangerList.Count; i++)
        {
            if (insertTime < speedChangerList[i].InsertTime) { break; }
            relativeDistance += (speedChangerList[i].InsertTime - lastChangeTime) * speedL;
            lastChangeTime = speedChangerList[i].InsertTime;
            speedL = defaultSpeedL * speedChangerList[i].Changer;
        }
        relativeDistance += (insertTime - lastChangeTime) * speedL;
        return relativeDistance;
    }

    /// <summary>
    /// Returns the speed that will be in effect at insertTime, scanning from the next pending
    /// change.
    /// </summary>
    public float GetSpeedL(long insertTime)
    {
        float speedL = SpeedL;
        for (int i = speedChangerIndex; i < speedChangerList.Count; i++)
        {
            if (insertTime < speedChangerList[i].InsertTime) { break; }
            speedL = defaultSpeedL * speedChangerList[i].Changer;
        }
        return speedL;
    }

    /// <summary>
    /// Scans every BPM change from the start of the list and uses the last one at or before
    /// insertTime. The constant is 60 s in ticks, so 150 BPM gives 4,000,000. With no change
    /// applicable, the current BeatTimeL is returned.
    /// </summary>
    public long GetBeatTimeL(long insertTime)
    {
        long beatTimeL = BeatTimeL;
        int i = 0;
        while (i < bpmChangerList.Count && bpmChangerList[i].InsertTime <= insertTime)
        {
            beatTimeL = (long)(600000000f / bpmChangerList[i].Bpm);
            i++;
        }
        return beatTimeL;
    }

    //暂停
    public void PlayPause()
    {
        // Ignored until the pause button has faded in and been enabled, including calls coming
        // from focus loss.
        if (!pauseButton.enabled) { return; }

        enabled = false;
        // Setting timeScale to 0 freezes PlayTicks. StopAllCoroutines also stops any fade or intro
        // still running.
        Time.timeScale = 0;
        StopAllCoroutines();
        start = false;
        pauseButton.enabled = false;
        pauseButtonImage.color = Color.clear;
        pauseBgImage.gameObject.SetActive(true);
        audioSourceCri.Pause(true);
        // The BGM is stopped rather than paused, and PlayResume restarts it from the offset
        // computed from bgmStartTime.
        bgmAudioSourceCri.Stop();
        if (metronomePeopleScript)
        {
            metronomePeopleScript.Pause();
        }
    }

    //播放
    public void PlayResume()
    {        
        enabled = true;

        Time.timeScale = 1f;

        // The pause button is faded in again after 2 s and stays unusable until that fade ends.
        StartCoroutine(DimingInPauseButton(2f, 1f));

        selectedSongBgRenderer.enabled = false;
        selectedSongBgRenderer.color = Color.clear;

        pauseButton.enabled = false;
        pauseButton.image.color = Color.clear;
        pauseBgImage.gameObject.SetActive(false);
        start = true;

        // Sets the same counter state as a speed change, so SpeedChanged stays up for a few frames
        // after resuming.
        SpeedChanged = true;
        speedTree = -2;

        audioSourceCri.Pause(false);
        // The offset in milliseconds is ticks / 10000. For example, 30,000,000 ticks after the BGM
        // started gives 3000 ms.
        bgmAudioSourceCri.startTime = (int)((PlayTicks - bgmStartTime) / 10000);
        bgmAudioSourceCri.Play();
        if (metronomePeopleScript)
        {
            metronomePeopleScript.Resume();
        }
    }

    //重新开始
    public void Restart()
    {
        // Reloads the current scene without saving, and the asset bundle is not unloaded.
        StartCoroutine(WaitingToNextScene(SceneManager.GetActiveScene().name, false));
    }

    //返回主菜单
    public void BackToSelectScene()
    {
        if (songInfoCore != null)
        {
            // The package's GameObject is renamed before scene loading begins.
            songInfoCore.gameObject.name = "BackFromSettlement";
        }
        StartCoroutine(WaitingToNextScene("SelectSongScene", false));
    }

    IEnumerator WaitingToNextScene(string sceneName, bool isSongOver)
    {
        // Resets the reverse-color material so its values from this session are cleared before the
        // next scene.
        ReverseMat.SetFloat("_OffsetX", 0);
        ReverseMat.SetFloat("_OffsetY", 0);
        ReverseMat.SetFloat("_RevValue", 0);
        Time.timeScale = 1f;
        if (isSongOver)
        {
            // The end-of-song path fades the pause image over 1 s and fades the reverse value if
            // it is at 0.5 or more. It then waits 4 s before the exit sound plays.
            songOver = true;
            UnityEngine.Debug.Log("SongOvering songPlayer.PlayTicks = " + PlayTicks);
            pauseButton.enabled = false;
            pauseBgImage.gameObject.SetActive(false);
            if (metronomePeopleScript)
            {
                metronomePeopleScript.SongOver();
            }
            float pauseImageOverTime = 1f;
            for (float timeShift = 0; timeShift < pauseImageOverTime; timeShift += Time.deltaTime)
            {
                float progress = timeShift / pauseImageOverTime;
                pauseButtonImage.color = new Color(1f, 1f, 1f, 1f - progress);
                if (ReverseMat.GetFloat("_RevValue") < 0.5f)
                {
                    ReverseMat.SetFloat("_RevValue", 0);
                }
                else
                {
                    ReverseMat.SetFloat("_RevValue", 1f - progress);
                }
                yield return 0;
            }
            pauseButton.gameObject.SetActive(false);
            yield return new WaitForSeconds(4f);

            //退出动画 音效
            audioSourceCri.Play("ALVOVIO_exitSceneSound");
        }

        float bgTime = isSongOver ? 1.8f : 1f;
        // The color correction only runs on normal song end for the "in" difficulty. Its
        // saturation then fades from 1 to 0 while the blinds close.
        colorCorrectionCurves.enabled = songInfoCore != null && songInfoCore.hardMode == "in" && isSongOver;
        for (int i = 0; i < pauseButtons.Length; i++)
        {
            pauseButtons[i].enabled = false;
        }
        selectedSongBgRenderer.enabled = !isSongOver;
        enterCanvas.enabled = isSongOver;
        // Each blind's target height is the background sprite's height divided by the number of
        // masks; a 1080-high sprite with six masks gives 180.
        float blindHeight = enterSongBgBgImages[0].sprite.rect.height / enterSongBgMaskImages.Length;
        for (float timeShift = 0; timeShift < bgTime; timeShift += Time.deltaTime)
        {
            float progress = timeShift / bgTime;
            pauseBgImage.color = new Color(1f, 1f, 1f, 1f - progress);
            selectedSongBgRenderer.color = new Color(1f, 1f, 1f, progress);
            for (int i = 0; i < enterSongBgMaskImages.Length; i++)
            {
                // Blinds grow from 0 to full height over bgTime, which is 1.8 s at song end and 1
                // s otherwise, and are then snapped to full height.
                enterSongBgMaskImages[i].rectTransform.sizeDelta = new Vector2(960, progress * blindHeight);
            }
            colorCorrectionCurves.saturation = 1f - progress;
            yield return 0;
        }
        for (int i = 0; i < enterSongBgMaskImages.Length; i++)
        {
            enterSongBgMaskImages[i].rectTransform.sizeDelta = new Vector2(960f, blindHeight);
        }
        pauseBgImage.color = Color.clear;
        selectedSongBgRenderer.color = Color.white;
        colorCorrectionCurves.saturation = 0f;
        // Cleanup runs before unloading the bundle, removing the cue sheet and loading the next
        // scene.
        yield return StartCoroutine(WaitingClean(2f, isSongOver));
        if (songAssetBundle && isSongOver)
        {
            AssetBundleManager.UnloadAssetBundleAtPath(assetBundlePath);
        }
        CriAtom.RemoveCueSheet(cueSheetName);
        SceneManager.LoadScene(sceneName);
    }

    /// <summary>
    /// Stops Update, saves the sync result only when withSave is set and a record was made, and
    /// clears notes and unused assets. It then pads the time so the whole step takes at least
    /// leastTime real seconds; 0.5 s of work with a leastTime of 2 waits 1.5 s more.
    /// </summary>
    IEnumerator WaitingClean(float leastTime, bool withSave)
    {
        start = false;
        float startTime = Time.realtimeSinceStartup;
        if (withSave && songInfoCore != null)
        {
            songInfoCore.UpdateSync(comboScript.GetMaxCombo());
            if (songInfoCore.NewRecordThis)
            {
                UserMemory.SaveSyncNumber(songInfoCore.SongId, songInfoCore.SyncNumberThis);
            }
        }
        yield return 0;
        noteFactory.DestoryToExit();
        yield return Resources.UnloadUnusedAssets();
        float remanentTime = leastTime - (Time.realtimeSinceStartup - startTime);
        if (remanentTime > 0)
        {
            yield return new WaitForSeconds(remanentTime);
        }
    }

    //切到后台，继续前台
    void OnApplicationPause(bool pauseStatus)
    {
        // Going to the background pauses play, except on WebGL. PlayPause itself ignores the call
        // while the pause button is disabled.
        if (pauseStatus && Application.platform != RuntimePlatform.WebGLPlayer)
        {
            PlayPause();
        }
    }

    void OnApplicationFocus(bool focusStatus)
    {
        // Losing focus pauses in the same way.
        if (focusStatus == false && Application.platform != RuntimePlatform.WebGLPlayer)
        {
            PlayPause();
        }
        UnityEngine.Debug.Log("OnApplicationFocus focusStatus = " + focusStatus);
    }

    void OnApplicationQuit()
    {
        UnityEngine.Debug.Log("OnApplicationQuit");
    }

    /// <summary>
    /// 将各种Note看见光的话归为一类方便管理
    /// </summary>
    internal class NoteEntitySheath
    {
        /// <summary>
        /// Holds the parsed entity. noteEntityScript is filled only when NoteEnterUpdate enters a
        /// Note or LongNote.
        /// </summary>
        internal NoteEntity noteEntity;
        bool isBeatLine;
        /// <summary>
        /// Set after construction for roll lines, which NoteEnterUpdate routes to the roll script.
        /// </summary>
        internal bool isToiletRollLine;
        internal INoteEntityScript noteEntityScript;

        internal NoteEntitySheath(NoteEntity noteEntity)
        {
            this.noteEntity = noteEntity;
            isBeatLine = noteEntity.Type == NoteEntity.NoteType.BeatLine;
        }
        internal long InsertTime { get { return noteEntity.InsertTime; } }
        internal int Track { get { return noteEntity.Track; } }
        internal NoteEntity.NoteType Type { get { return noteEntity.Type; } }
        internal bool Knocked { get { return noteEntity.Knocked; } }

        /// <summary>
        /// BeatLines always report true. Entities with no scene script report false, and all others
        /// pass the time to their script.
        /// </summary>
        internal bool Knock(long knockTime)
        {
            if (isBeatLine) { return true; }
            if (noteEntityScript == null) { return false; }
            return noteEntityScript.Knock(knockTime);
        }

        internal string ToStringKnock()
        {
            return noteEntity.ToStringKnock();
        }
    }
}
