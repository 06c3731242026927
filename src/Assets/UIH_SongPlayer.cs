/*
 * Runs one play session of a track-based rhythm game, from loading the chart to leaving the scene.
 * Awake lays out the scene for the screen ratio and reads settings handed over from the
 * song-select scene. It then loads a tab-separated chart into per-track note lists, speed and BPM
 * change lists and audio-only music notes, and creates three CRI Atom sources for BGM, general
 * cues and hit sounds. Once the note factory reports ready, Update advances PlayTicks in 100-ns
 * ticks each frame and, in this order, fires music notes, applies speed and BPM changes, spawns
 * the next due note, processes touches and resyncs the BGM after a hitch. Touches are judged
 * against the earliest unknocked note on the touched screen half. Pause, resume, restart and song
 * end all go through coroutines that fade the UI, save results, free audio and bundles, and load
 * the next scene.
 */
using BMSLib;
using CriMana;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using UnityEngine;
using UnityEngine.Profiling;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

/// <summary>
/// 游戏主控制
/// </summary>
public class UIH_SongPlayer : MonoBehaviour, IBMSPlayer, TouchButtonClass.ITouchResponse
{
    /// <summary>
    /// Shader material. Its _OffsetX, _OffsetY and _RevValue floats are reset to zero before any
    /// scene change, and it is passed to the weather controller for ReverseColor and MoveCamera
    /// chart events.
    /// </summary>
    public Material ReverseMat;
    /// <summary>
    /// Bloom that stays off during play and is only ramped up during the opening white-out in
    /// EnteringEffect.
    /// </summary>
    public FastBloom crameBloom;
    /// <summary>
    /// Enabled only when a song on the "in" difficulty finishes; its saturation is then faded to 0
    /// together with the background fade.
    /// </summary>
    public UnityStandardAssets.ImageEffects.ColorCorrectionCurves colorCorrectionCurves;
    public UIH_JudgeMessageScript judgeMessageScript;
    public UIH_ComboScript comboScript;
    public UIH_NoteFactory noteFactory;
    public UIH_MovieController movieController;
    /// <summary>
    /// Found by type and may be absent, so every use below is guarded by a null check.
    /// </summary>
    MetronomePeopleScript metronomePeopleScript;
    public UIH_WeatherController weatherController;
    /// <summary>
    /// 下方是动态加载的资源
    /// </summary>
    public Animator tunnelAnimator;

    #region 配置参数

    /// <summary>
    /// 每条轨道的X坐标
    /// </summary>
    internal float[] TrackX { get; private set; }
    /// <summary>
    /// 死亡线Z坐标
    /// </summary>
    internal float DeadLine { get { return -170f; } }
    /// <summary>
    /// 显示远近补偿
    /// </summary>
    internal long DisplayAdjustment { get; private set; }
    /// <summary>
    /// 判定偏差补偿（防止手机措辞掉帧影响判定）
    /// </summary>
    internal long JudgeCompensate { get; private set; }
    #endregion

    #region 播放器状态参数
    /// <summary>
    /// Song data taken from the previous scene's SongInfoPackageScript; it stays null when this
    /// scene is opened without one, and every use checks for that.
    /// </summary>
    internal SongInfoCore songInfoCore;
    /// <summary>
    /// Song end time in ticks (seconds × 10,000,000); Update starts the settlement transition once
    /// PlayTicks passes it.
    /// </summary>
    float songOverTime;
    /// <summary>
    /// Set as soon as the song-over transition starts, so Update does not start that coroutine
    /// again on later frames.
    /// </summary>
    bool songOver;
    /// <summary>
    /// Chart WAV id to cue name. Only cues whose cue-sheet length is positive are added, so notes
    /// that refer to other ids get no sound.
    /// </summary>
    Dictionary<string, string> wavFileNames = new Dictionary<string, string>();
    /// <summary>
    /// Kept in chart order; Update and GetDistance walk it by index and expect ascending
    /// InsertTime.
    /// </summary>
    List<SpeedChanger> speedChangerList = new List<SpeedChanger>();
    List<BPMChanger> bpmChangerList = new List<BPMChanger>();
    /// <summary>
    /// One list per track. Only indices 1–8 are spawned and judged; index 0 is never read by
    /// NoteEnterUpdate or AddTouch. Each list holds beat lines, notes and long notes, and both
    /// cursors expect them in ascending InsertTime.
    /// </summary>
    List<UIH_SongPlayer.NoteEntitySheath>[] noteByTrack = new List<UIH_SongPlayer.NoteEntitySheath>[9];
    /// <summary>
    /// Sound-only events; Update fires them in list order, so the chart must list them by time.
    /// </summary>
    List<MusicNote> musicNotes = new List<MusicNote>();
    /// <summary>
    /// BPM
    /// </summary>
    public float BPM { get; private set; }
    /// <summary>
    /// Time(s) Per Beat 
    /// </summary>
    public float BeatTime { get; private set; }
    /// <summary>
    /// Time(ticks) Per Beat 
    /// </summary>
    public long BeatTimeL { get; private set; }
    /// <summary>
    /// Passed Y axis on the Graph
    /// </summary>
    public int SubBeatNumber { get; private set; }
    /// <summary>
    /// 23-Sep-2015 bus error emerged when force cast PlayTicks as int;
    /// to solve this, I put PlayTicks in class UIH_SongPlayer,
    /// and set it for 100-ns interval as DateTime.Ticks of .NET;
    /// and store 100-ns value in (long)
    /// </summary>
    public long PlayTicks { get; private set; }
    /// <summary>
    /// Attention : Each track should play at least 1 silence note when play starts !!!
    /// </summary>
    int[] enterIndex = new int[9], knockIndex = new int[9];
    internal bool MissVibrate { get; private set; }
    /// <summary>
    /// Gates Update. It is false until the note factory has finished preparing, while the game is
    /// paused, and from WaitingClean onward.
    /// </summary>
    internal bool start { get; private set; }
    /// <summary>
    /// Frame counter behind SpeedChanged: set to -2 on a change and incremented each frame until
    /// the flag clears.
    /// </summary>
    int speedTree;
    internal bool SpeedChanged { get; private set; }
    /// <summary>
    /// Base speed captured after loading. Every SpeedChange multiplies this value, not the current
    /// speed, so changes never compound.
    /// </summary>
    float defaultSpeedL;
    /// <summary>
    /// Distance units per tick. The setter keeps SpeedF (units per second) and the tunnel animation
    /// in step; e.g. 0.0003 gives SpeedF = 3000 and an animator speed of 3000 / 1250 = 2.4.
    /// </summary>
    public float SpeedL {
        get {
            return speedL;
        }
        private set {
            speedL = value;
            SpeedF = value * 10000000;
            tunnelAnimator.speed = SpeedF / 1250f;
        }
    }
    float speedL;
    public float SpeedF { get; private set; }
    /// <summary>
    /// Next unapplied index into speedChangerList, bpmChangerList and musicNotes; each only moves
    /// forward.
    /// </summary>
    int speedChangerIndex, bpmChangerIndex, musicNoteIndex;
    #endregion

    #region 游戏内容播放器
    /// <summary>
    /// Bundle for this song. It is unloaded only when the scene is left after the song has
    /// finished.
    /// </summary>
    AssetBundle songAssetBundle;
    string assetBundlePath;
    internal HitEffectMode HitEffectSetting { get; private set; }
    /// <summary>
    /// 暂停状态显示的canvas内容
    /// </summary>
    public Canvas pauseCanvas;
    public Button pauseButton;
    /// <summary>
    /// Cached so fades can change the pause button's alpha without calling the getter again.
    /// </summary>
    Image pauseButtonImage;
    public Button[] pauseButtons;
    public Image pauseBgImage;
    public Sprite pauseBgPadSprite;
    public SpriteRenderer selectedSongBgRenderer;
    public SpriteRenderer whiteBgRenderer;
    public CriManaMovieController judgeLineMoviePlayer;
    public CriManaMovieController enterMoviePlayer;
    public SpriteRenderer enterMovieRenderer;
    /// <summary>
    /// A note is spawned once its GetDistance drops below this. At 0.0003 units per tick that is
    /// (8000 + 170) / 0.0003 ≈ 27,233,333 ticks, about 2.7 s before it reaches the dead line.
    /// </summary>
    internal float EnterForwardLength { get { return 8000f; } }
    /// <summary>
    ///  亮白背景显示
    /// </summary>
    public SpriteRenderer ShowBg;

    /// <summary>
    /// 文字颜色发亮
    /// </summary>
    public GlowEffect glowEffect;

    #endregion

    #region 检测资源是否存在
    /// <summary>
    /// Does all loading in one frame: layout, settings, chart parsing and audio setup. It then
    /// starts PrepareingToStart. Any early return goes back to song select.
    /// </summary>
    void Awake()
    {
        // Frees assets left over from the previous scene before the song's audio and chart are
        // loaded.
        Resources.UnloadUnusedAssets();
        //clean AssetBundle
        UnityEngine.Debug.Log(new StringBuilder()
            .Append("Stopwatch.Frequency = ").Append(Stopwatch.Frequency)
            .Append("\nSystemInfo.operatingSystem = ").Append(SystemInfo.operatingSystem)
            );
        // X position per track. Index 0 is a placeholder, 1–4 are the left lanes and 5–8 the right
        // lanes, mirrored around 0.
        TrackX = new float[] { 0, -288f, -216f, -143f, -70f, 70f, 143f, 216f, 288f };
        string bmsName = string.Empty;
        string hardMode = string.Empty;
        LongNote longNote = null;
        // Every track list must exist before chart lines are parsed into them.
        for (int i = 0; i < 9; i++) noteByTrack[i] = new List<UIH_SongPlayer.NoteEntitySheath>();
        // Default sub-beat count; a SubBeatNumber chart line overrides it, and BeatLine uses it
        // for the default prepare time.
        SubBeatNumber = 4;
        bmsName = "koi";
        bmsName = "bt";
        bmsName = "altros";
        bmsName = "trojan";
        bmsName = "cmb";
        hardMode = "hard";

        // Camera field of view, background scale, track and movie placement per screen ratio type.
        // Ratios not listed keep the scene's own layout.
        switch (CameraAdapter.GetRatioTypeWithRegular())
        {
            case CameraAdapter.ScreenRatioType.IPad_43:
                Camera.main.fieldOfView = 51.8f;
                selectedSongBgRenderer.transform.localScale = new Vector3(17.864f, 17.864f, 1);
                pauseBgImage.sprite = pauseBgPadSprite;
                pauseBgImage.rectTransform.sizeDelta = new Vector2(960, 720);
                noteFactory.trackUpTrans.localPosition = new Vector3(0, -70, -360);
                enterMovieRenderer.transform.localPosition = new Vector3(0, -1.89f, 0);
                enterMovieRenderer.transform.localScale = new Vector3(1.71f, 1.71f, 1.71f);

                break;
            case CameraAdapter.ScreenRatioType.IPhone4_32:
                Camera.main.fieldOfView = 46.7f;
                selectedSongBgRenderer.transform.localScale = new Vector3(15.845f, 15.845f, 1);
                pauseBgImage.sprite = pauseBgPadSprite;
                pauseBgImage.rectTransform.sizeDelta = new Vector2(960, 720);
                noteFactory.trackUpTrans.localPosition = new Vector3(0, -70, -330);
                enterMovieRenderer.transform.localPosition = new Vector3(0, -1.33f, 0);
                enterMovieRenderer.transform.localScale = new Vector3(1.49f, 1.49f, 1.49f);
                break;
            case CameraAdapter.ScreenRatioType.MIX_189:
                selectedSongBgRenderer.transform.localScale = new Vector3(15.17f, 15.17f, 1);
                enterMovieRenderer.transform.localPosition = new Vector3(0, -1.33f, 0);
                enterMovieRenderer.transform.localScale = new Vector3(1.49f, 1.49f, 1.49f);
                noteFactory.trackUpTrans.localScale = new Vector3(49, 49);
                pauseCanvas.GetComponent<CanvasScaler>().screenMatchMode = CanvasScaler.ScreenMatchMode.Shrink;
                pauseButton.transform.localScale *= 1.4f;
                break;
            case CameraAdapter.ScreenRatioType.IPhoneX_199:
                selectedSongBgRenderer.transform.localScale = new Vector3(16.426f, 16.426f, 1);
                enterMovieRenderer.transform.localPosition = new Vector3(0, -1.33f, 0);
                enterMovieRenderer.transform.localScale = new Vector3(1.49f, 1.49f, 1.49f);
                noteFactory.trackUpTrans.localScale = new Vector3(53, 53);
                pauseCanvas.GetComponent<CanvasScaler>().screenMatchMode = CanvasScaler.ScreenMatchMode.Shrink;
                pauseButton.transform.localScale *= 1.6f;
                metronomePeopleScript = FindObjectOfType<MetronomePeopleScript>();
                if (metronomePeopleScript)
                {
                    metronomePeopleScript.GetComponent<RectTransform>().anchoredPosition = new Vector2(-375, 20); ;
                }
                break;
            case CameraAdapter.ScreenRatioType.IPad_20_9:
                selectedSongBgRenderer.transform.localScale = new Vector3(17.2f, 17.2f, 1);
                enterMovieRenderer.transform.localPosition = new Vector3(0, -1.33f, 0);
                enterMovieRenderer.transform.localScale = new Vector3(1.49f, 1.49f, 1.49f);
                movieController.movieParentTrans.localScale = new Vector3(1.51f, 1.51f, 1);
                noteFactory.trackUpTrans.localScale = new Vector3(53, 53);
                pauseCanvas.GetComponent<CanvasScaler>().screenMatchMode = CanvasScaler.ScreenMatchMode.Shrink;
                metronomePeopleScript = FindObjectOfType<MetronomePeopleScript>();
                if (metronomePeopleScript)
                {
                    metronomePeopleScript.GetComponent<RectTransform>().anchoredPosition = new Vector2(-375, 20); ;
                }
                break;
            case CameraAdapter.ScreenRatioType.Quan:
                selectedSongBgRenderer.transform.localScale = new Vector3(21f, 21f, 1);
                enterMovieRenderer.transform.localPosition = new Vector3(0, -1.33f, 0);
                enterMovieRenderer.transform.localScale = new Vector3(1.49f, 1.49f, 1.49f);
                movieController.movieParentTrans.localScale = new Vector3(1.51f, 1.51f, 1);
                noteFactory.trackUpTrans.localScale = new Vector3(53, 53);
                pauseCanvas.GetComponent<CanvasScaler>().screenMatchMode = CanvasScaler.ScreenMatchMode.Shrink;
                metronomePeopleScript = FindObjectOfType<MetronomePeopleScript>();
                if (metronomePeopleScript)
                {
                    metronomePeopleScript.GetComponent<RectTransform>().anchoredPosition = new Vector2(-375, 20); ;
                }
                break;
            default:
                break;
        }
        // Runs after the switch so the mask cameras copy any field of view the switch changed and
        // render in line with the main camera.
        for (int i = 0; i < noteFactory.maskCameras.Length; i++)
        {
            noteFactory.maskCameras[i].fieldOfView = Camera.main.fieldOfView;
            noteFactory.maskCameras[i].rect = Camera.main.rect;
        }
        // The pause button starts invisible and unclickable; DimingInPauseButton fades it in and
        // enables it, and PlayPause refuses to run while it is disabled.
        pauseButton.enabled = false;
        pauseButtonImage = pauseButton.image;
        pauseButtonImage.color = Color.clear;
        pauseBgImage.gameObject.SetActive(false);
        // Newline-separated settings, each line a key and a value split by a tab. The default "\n"
        // yields two empty lines that match no key.
        var sceneSetting = PlayerPrefs.GetString("AdvSceneSettingString", "\n");
        var settingStrs = sceneSetting.Split('\n');
        // These settings only apply when AdvSettingScript.UseSceneSettingOnPlaying is true.
        for (int i = 0; AdvSettingScript.UseSceneSettingOnPlaying && i < settingStrs.Length; i++)
        {
            if (settingStrs[i].StartsWith("UIH_cameraSetting"))
            {
                // A value of "1" turns off the main camera's wobble script.
                if (settingStrs[i].Split('\t')[1] == "1") Camera.main.GetComponent<ObjectWobbleScript>().enabled = false;
            }
            if (settingStrs[i].StartsWith("UIH_pvSetting"))
            {
                // "1" turns the PV off, "2" freezes the BGA, and any other value leaves both
                // false.
                movieController.noPV = settingStrs[i].Split('\t')[1] == "1";
                movieController.bgaFreeze = settingStrs[i].Split('\t')[1] == "2";
            }
        }
        //从上个场景获得
        PlayTicks = -55000000;
        HitEffectSetting = HitEffectMode.Auto;
        // -10,000 ticks = -1 ms. It is added to display times (beat lines, notes, speed and BPM
        // changes) but not to music notes.
        DisplayAdjustment = -10000;
        // -430,000 ticks = -43 ms, added to PlayTicks when a touch is judged.
        JudgeCompensate = -430000;
        #region SongSelectingManager
        // Carries the chosen song from the select scene. Without it the hard-coded chart names
        // above and the default speed are used.
        var spip = FindObjectOfType<SongInfoPackageScript>();
        if (spip != null)
        {
            spip.bgRenderer.gameObject.SetActive(false);
            if (spip.songInfoCore != null)
            {
                songInfoCore = spip.songInfoCore;
                songInfoCore.gameObject = spip.gameObject;
                bmsName = songInfoCore.bmsCoreName;
                hardMode = songInfoCore.hardMode;
                // e.g. a SpeedStall of 6 gives 6 / 20000 = 0.0003 units per tick.
                SpeedL = songInfoCore.SpeedStall / 20000f;
                HitEffectSetting = (HitEffectMode)PlayerPrefs.GetInt("SoundHelper", 0);
                // Each unit of the stored preference is 1,000 ticks (0.1 ms); a value of 10 moves
                // display times by a further 1 ms.
                DisplayAdjustment += PlayerPrefs.GetInt("DisplayAdjustment", 0) * 1000;
                // Sign is flipped and each unit is 1 ms; a stored 5 adds -50,000, giving -480,000
                // ticks in total.
                JudgeCompensate += PlayerPrefs.GetInt("JudgeCompensate", 0) * -10000;
                // Leaves for song select when the save holds no purchase for this product.
                if (!UserMemory.HasPurchaseId(songInfoCore.ProductId))
                {
                    UnityEngine.Debug.LogWarning("存档中没有购买记录 " + songInfoCore.ProductId);
                    BackToSelectScene();
                    return;
                }
                selectedSongBgRenderer.sprite = songInfoCore.LoadSongBgImmediately();
                enterMovieRenderer.enabled = true;
                //未知原因同步错误，场景中预设语句正确
                enterMovieRenderer.sprite = selectedSongBgRenderer.sprite;
                whiteBgRenderer.enabled = true;
                whiteBgRenderer.color = Color.clear;
                // Bloom is off until EnteringEffect turns it on for the white-out.
                crameBloom.enabled = false;
            }
        }
        #endregion
        MissVibrate = PlayerPrefs.GetInt("MissVibrate", 0) != 0 ? true : false;
        JudgeGrade.Reset();
        TouchButtonClass.Reset(this);
        //获得缓存地址
        //资源下载功能由下载场景负责
        movieController.SetBmsName(bmsName);
        // The cue sheet name is kept in a field so WaitingToNextScene can remove the same sheet on
        // exit.
        cueSheetName = "song_" + bmsName;
        string sdPath = cueSheetName + ".acb";
        string subPath = "Song/" + bmsName + "_ios/";
        string textFileName = bmsName + "_" + hardMode + "";
        textFileName += "_encrypt";
        //加载谱面文件
        var txtAsset = (TextAsset)Resources.Load(subPath + textFileName);
        assetBundlePath = "/Song/song_" + bmsName + ".assetbundle";
        songAssetBundle = AssetBundleManager.GetAssetBundleAtPath(assetBundlePath);
        // In OBB mode the audio and movie files are first copied from streamingAssets to
        // persistentDataPath, and CRI is pointed at the copies; sdPath is redirected the same way.
        if (AssetBundleManager.UseObb())
        {
            string obbAcbFile = Application.persistentDataPath + "/SongAcb/enterSceneSound.acb";
            AssetBundleManager.CopyForObb(Application.streamingAssetsPath + "/enterSceneSound.acb",
                obbAcbFile);
            CriAtom.AddCueSheet("enterSceneSound", obbAcbFile, string.Empty);
            obbAcbFile = Application.persistentDataPath + "/SongAcb/hitEffect.acb";
            AssetBundleManager.CopyForObb(Application.streamingAssetsPath + "/hitEffect.acb",
                obbAcbFile);
            CriAtom.AddCueSheet("hitEffect", obbAcbFile, string.Empty);

            sdPath = Application.persistentDataPath + "/SongAcb/song_" + bmsName + ".acb";
            AssetBundleManager.CopyForObb(Application.streamingAssetsPath + "/" + cueSheetName + ".acb",
                sdPath);

            obbAcbFile = Application.persistentDataPath + "/" + enterMoviePlayer.moviePath;
            AssetBundleManager.CopyForObb(Application.streamingAssetsPath + "/" + enterMoviePlayer.moviePath,
                obbAcbFile);
            obbAcbFile = Application.persistentDataPath + "/" + judgeLineMoviePlayer.moviePath;
            AssetBundleManager.CopyForObb(Application.streamingAssetsPath + "/" + judgeLineMoviePlayer.moviePath,
                obbAcbFile);
            // The judge-line movie is stopped and started again on the copied file so it plays
            // from the new path.
            judgeLineMoviePlayer.player.SetFile(null, obbAcbFile);
            judgeLineMoviePlayer.player.Stop();
            judgeLineMoviePlayer.player.Start();
        }

        CriAtom.AddCueSheet(cueSheetName, sdPath, string.Empty);
        var bmsCueSheet = CriAtom.GetCueSheet(cueSheetName);
        var bmsText = AssetBundleManager.GetBmsText(txtAsset);
        // Without a chart asset, chart text or loaded ACB there is nothing to play, so the scene
        // returns to song select.
        if (txtAsset == null || bmsText == null || bmsCueSheet.acb == null)
        {
            Debug.LogError("未找到谱面\t" + textFileName);
            BackToSelectScene();
            return;
        }

        string[] strs;
        // Each line is "command\tfield\t…". Fields are read by position, so a line with too few
        // fields throws from its index lookup or Parse.
        foreach (string str in bmsText.Split('\n'))
        {
            strs = str.Split('\t');
            // Lines with fewer than two fields, such as the empty string after a trailing newline,
            // are skipped.
            if (strs.Length < 2)
            {
                //要防止末尾换行造成的异常
                continue;
            }
            string com = strs[0];
            CriAtomEx.CueInfo cueInfo = new CriAtomEx.CueInfo();
            // e.g. BPM 120 gives BeatTime 0.5 s and BeatTimeL 5,000,000 ticks.
            if (com.Equals("BPM"))
            {
                BPM = float.Parse(strs[1], System.Globalization.CultureInfo.InvariantCulture);
                BeatTime = 60f / BPM;
                BeatTimeL = (long)(BeatTime * 10000000);
                UnityEngine.Debug.Log("BeatTime = " + BeatTime);
            }
            else if (com.Equals("SubBeatNumber"))
            {
                SubBeatNumber = int.Parse(strs[1]);
            }
            else if (com.Equals("WAV"))
            {
                // WAV lines must come before the notes that use their id, because notes resolve
                // ids while they are parsed. Dictionary.Add throws if the same id appears twice.
                string wavId = strs[1], cueName = strs[2];
                bmsCueSheet.acb.GetCueInfo(cueName, out cueInfo);
                if (cueInfo.length > 0)
                {
                    wavFileNames.Add(wavId, cueName);
                    // The longest cue becomes the BGM. cueInfo.length / 1000 is stored in
                    // bgmLength and is later multiplied by 10,000,000 as seconds when no song
                    // length is available.
                    if (string.IsNullOrEmpty(bgmId) || cueInfo.length / 1000 > bgmLength)
                    {
                        bgmId = cueName; bgmLength = cueInfo.length / 1000;
                    }
                }
            }
            else if (com.Equals("NoteFactoryPrepare"))
            {
                // Fields 1–4 are pool sizes and counts passed straight to the note factory before
                // any note is spawned.
                int notePoolCapacity = int.Parse(strs[1]);
                int noteFirework = int.Parse(strs[2]);
                int beatLinePoolCapacity = int.Parse(strs[3]);
                int beatLineFirework = int.Parse(strs[4]);
                noteFactory.NoteFactoryPrepare(notePoolCapacity, noteFirework, beatLinePoolCapacity, beatLineFirework);
            }
            else if (com.Equals("BeatLine"))
            {
                // Field 2 selects the track through (n % 8) + 1, so 0–7 map to tracks 1–8. An
                // optional field 4 gives an explicit prepare time.
                long insertTime = long.Parse(strs[1]) + DisplayAdjustment;
                int track = (int.Parse(strs[2]) % 8) + 1;
                long? prepareTime = insertTime;
                if (strs.Length > 4)
                {
                    prepareTime = long.Parse(strs[4]) + DisplayAdjustment;
                }
                else
                {
                    // Without field 4 the prepare time lies SubBeatNumber beats after insertTime,
                    // using the beat length as parsed so far.
                    prepareTime = insertTime + BeatTimeL * SubBeatNumber + DisplayAdjustment;
                }
                BeatLine bt = new BeatLine(insertTime, track, strs[3], prepareTime.Value, this);
                #region 对谱面编制的第一拍时间自动修正
                // For the row-0 beat line, extra beat lines are added one beat earlier each until
                // PlayTicks is reached. With PlayTicks -55,000,000 and BeatTimeL 5,000,000, a line
                // at 0 adds eleven lines at -5M … -55M. Each goes to index 0, so the list stays in
                // ascending order.
                while (int.Parse(strs[2]) == 0 && PlayTicks < insertTime)
                {
                    insertTime -= BeatTimeL;
                    prepareTime -= BeatTimeL;
                    BeatLine bt2 = new BeatLine(insertTime, track, string.Empty, prepareTime.Value, this);
                    noteByTrack[track].Insert(0, new NoteEntitySheath(bt2));
                }
                #endregion
                // The chart's own beat line is appended after any back-filled lines.
                noteByTrack[track].Add(new NoteEntitySheath(bt));
            }
            else if (com.Equals("SpeedChange"))
            {
                // Field 2 is a multiplier of defaultSpeedL, applied once PlayTicks reaches
                // insertTime.
                long insertTime = long.Parse(strs[1]) + DisplayAdjustment;
                float spc = float.Parse(strs[2], System.Globalization.CultureInfo.InvariantCulture);
                speedChangerList.Add(new SpeedChanger(insertTime, spc));
            }
            else if (com.Equals("BPMChanger"))
            {
                long insertTime = long.Parse(strs[1]) + DisplayAdjustment;
                float bpm = float.Parse(strs[2], System.Globalization.CultureInfo.InvariantCulture);
                bpmChangerList.Add(new BPMChanger(insertTime, bpm));
            }
            else if (com.Equals("MusicNote"))
            {
                // Music notes only make sound. Their time has no DisplayAdjustment, and lines
                // whose WAV id is unknown are dropped.
                long insertTime = long.Parse(strs[1]);
                string wavId = strs[3];
                if (wavFileNames.ContainsKey(wavId))
                {
                    MusicNote mg = new MusicNote(insertTime, int.Parse(strs[2]), wavFileNames[wavId], this);
                    musicNotes.Add(mg);
                }
            }
            else if (com.Equals("Note"))
            {
                long insertTime = long.Parse(strs[1]);
                int track = int.Parse(strs[2]);
                string wavId = strs[3];
                // An unknown WAV id gives the note an empty cue name instead of dropping it.
                wavId = wavFileNames.ContainsKey(wavId) ? wavFileNames[wavId] : string.Empty;
                Note nt = new Note(insertTime + DisplayAdjustment, track, wavId, this);
                noteByTrack[track].Add(new NoteEntitySheath(nt));
            }
            else if (com.Equals("LongNote"))
            {
                long insertTime = long.Parse(strs[1]) + DisplayAdjustment;
                int track = int.Parse(strs[2]);
                string wavId = strs[3];
                long leaveTime = long.Parse(strs[4]) + DisplayAdjustment;
                wavId = wavFileNames.ContainsKey(wavId) ? wavFileNames[wavId] : string.Empty;
                LongNote nt = new LongNote(insertTime, track, wavId, leaveTime, this);
                noteByTrack[track].Add(new NoteEntitySheath(nt));
                // Remembered so the following LongNoteSub lines can attach to it.
                longNote = nt;
            }
            else if (com.Equals("LongNoteSub"))
            {
                long insertTime = long.Parse(strs[1]) + DisplayAdjustment;
                int track = int.Parse(strs[2]);
                string wavId = strs[3];
                long leaveTime = long.Parse(strs[4]) + DisplayAdjustment;
                int isJudgeNote = int.Parse(strs[5]);
                wavId = wavFileNames.ContainsKey(wavId) ? wavFileNames[wavId] : string.Empty;
                // Each sub is added to the most recent LongNote line, so subs must follow their
                // long note in the chart.
                longNote.AddSub(insertTime, track, wavId, leaveTime, isJudgeNote);
            }
            #region Play View packaged Script
            // Visual effect events are only scheduled when the first scene-setting line's value is
            // "0".
            if (settingStrs[0].Split('\t')[1] == "0")
            {
                if (com.Equals("ReverseColor"))
                {
                    long insertTime = long.Parse(strs[1]);
                    float alpha = float.Parse(strs[2], System.Globalization.CultureInfo.InvariantCulture);
                    long leaveTime = long.Parse(strs[3]);
                    weatherController.AddReverseColor(insertTime, alpha, leaveTime, ReverseMat);
                }
                else if (com.Equals("MoveCamera"))
                {
                    long insertTime = long.Parse(strs[1]);
                    string direction = strs[2];
                    weatherController.AddMoveCamera(insertTime, direction, ReverseMat);

                }
                else if (com.Equals("ChangeColor R"))
                {
                    long insertTime = long.Parse(strs[1]);
                    string direction = strs[2];
                    long leaveTime = long.Parse(strs[3]);
                    weatherController.AddChangeColorR(insertTime, direction, leaveTime, glowEffect);
                }
                else if (com.Equals("ChangeColor B"))
                {
                    long insertTime = long.Parse(strs[1]);
                    string direction = strs[2];
                    long leaveTime = long.Parse(strs[3]);
                    weatherController.AddChangeColorB(insertTime, direction, leaveTime, glowEffect);
                }
                else if (com.Equals("ChangeColor G"))
                {
                    long insertTime = long.Parse(strs[1]);
                    string direction = strs[2];
                    long leaveTime = long.Parse(strs[3]);
                    weatherController.AddChangeColorG(insertTime, direction, leaveTime, glowEffect);
                }
                else if (com.Equals("ShowBg"))
                {
                    long insertTime = long.Parse(strs[1]);
                    string direction = strs[2];
                    long leaveTime = long.Parse(strs[3]);
                    weatherController.AddShowBg(insertTime, direction, leaveTime, ShowBg);
                }
            }
            #endregion
        }
        // Three separate sources keep the BGM, general cues and hit sounds apart, so each can be
        // stopped, paused or have its volume set on its own.
        bgmAudioSourceCri = new GameObject("bgmSourceCri").AddComponent<CriAtomSource>();
        bgmAudioSourceCri.use3dPositioning = false;
        bgmAudioSourceCri.androidUseLowLatencyVoicePool = true;
        audioSourceCri = new GameObject("audioSourceCri").AddComponent<CriAtomSource>();
        audioSourceCri.use3dPositioning = false;
        audioSourceCri.androidUseLowLatencyVoicePool = true;

        hitEffectAudioSourceCri = new GameObject("hitEffectAudioSourceCri").AddComponent<CriAtomSource>();
        hitEffectAudioSourceCri.use3dPositioning = false;
        hitEffectAudioSourceCri.androidUseLowLatencyVoicePool = true;
        // The metronome is hidden until EnteringEffect ends, and it gets this player as its
        // songPlayer.
        metronomePeopleScript = FindObjectOfType<MetronomePeopleScript>();
        if (metronomePeopleScript)
        {
            metronomePeopleScript.gameObject.SetActive(false);
            metronomePeopleScript.songPlayer = this;
        }
        comboScript.metronomePeopleScript = metronomePeopleScript;
        // Song length in seconds times 10,000,000 gives the end tick; without song info the
        // longest cue's length is used.
        songOverTime = 10000000 * (songInfoCore != null ? songInfoCore.songLength : bgmLength);
        // Falls back to 0.0003 when no song info set a positive speed; the result becomes the base
        // for all later speed changes.
        SpeedL = SpeedL > 0 ? SpeedL : 0.00030f;
        defaultSpeedL = SpeedL;
        UnityEngine.Debug.Log("note move length after enter = " + EnterForwardLength);
        //读取结束，显示游戏场景
        StartCoroutine(PrepareingToStart());
    }

    /// <summary>
    /// Waits one frame at a time until the note factory is ready; only then does Update start
    /// advancing time and the intro effects begin.
    /// </summary>
    IEnumerator PrepareingToStart()
    {
        while (!noteFactory.PrepareFinish)
        {
            yield return 0;
        }
        enabled = true;
        start = true;
        weatherController.StartPlay();
        Debug.Log((songInfoCore != null ? songInfoCore.RealName : string.Empty) + " start play");
        StartCoroutine(EnteringEffect());
        // The pause button starts fading in after 4 s and is enabled after a further 1 s.
        StartCoroutine(DimingInPauseButton(4f, 1f));
    }
    #endregion
    void Start()
    {
    }
    /// <summary>
    /// 进入游戏动画
    /// </summary>
    IEnumerator EnteringEffect()
    {
        // Waits one frame first so the chart is loaded before the effect starts.
        yield return null;//先开始读取谱面后再读取再进行效果显示
        audioSourceCri.Play("UIH_enterSceneSound");
        enterMoviePlayer.player.Stop();
        if (AssetBundleManager.UseObb())
        {
            enterMoviePlayer.player.SetFile(null, Application.persistentDataPath + "/" + enterMoviePlayer.moviePath, CriMana.Player.SetMode.New);
        }
        // The intro movie is prepared during the white-out and started once the white is full.
        enterMoviePlayer.player.Prepare();
        crameBloom.enabled = true;
        crameBloom.intensity = 0f;
        yield return new WaitForSeconds(0.5f);
        float time = 1.3f;
        float timeShift = 0;
        while (timeShift < time)
        {
            // Bloom rises with timeShift / 1.0 while the white overlay starts 0.3 s later. At t =
            // 1.0 s bloom is 1.6 and white alpha is 0.7, and the loop ends at 1.3 s.
            float progress = timeShift / (time - 0.3f), progress_2 = (timeShift - 0.3f) / (time - 0.3f);
            crameBloom.intensity = 1.6f * progress;
            whiteBgRenderer.color = new Color(1, 1, 1, progress_2);
            yield return null;
            timeShift += Time.deltaTime;
        }
        crameBloom.enabled = false;
        selectedSongBgRenderer.enabled = false;
        enterMoviePlayer.player.Start();
        // The note speed-up runs alongside the 2 s white fade-out that follows.
        StartCoroutine(EnteringEffectSpeed(1.5f, 2.5f));
        time = 2f;
        timeShift = 0;
        while (timeShift < time)
        {
            var progress = timeShift / time;
            whiteBgRenderer.color = new Color(1, 1, 1, 1 - progress);
            yield return null;
            timeShift += Time.deltaTime;
        }
        whiteBgRenderer.enabled = false;
        // Waits out the rest of a 3 s window (1 s after the 2 s fade), then removes the intro
        // movie renderer and shows the metronome.
        yield return new WaitForSeconds(3f - time);
        enterMovieRenderer.enabled = false;
        Destroy(enterMovieRenderer.gameObject);
        if (metronomePeopleScript)
        {
            metronomePeopleScript.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Raises note speed to nine times for waitTime seconds, then for time seconds sets it to
    /// enterSpeedL × (9 - 8 × tween value), and finally restores enterSpeedL exactly.
    /// </summary>
    IEnumerator EnteringEffectSpeed(float waitTime, float time)
    {
        var enterSpeedL = SpeedL;
        SpeedL *= 9;
        yield return new WaitForSeconds(waitTime);
        movieController.Enter();
        var timeShift = 0f;
        while (timeShift < time)
        {
            float progress = timeShift / time;
            // Goes through the SpeedL setter, so SpeedF and the tunnel animation follow the eased
            // speed.
            SpeedL = enterSpeedL * (9 - 8 * Musync.SimpleTween.SinFastInSlowOut(progress));
            yield return null;
            timeShift += Time.deltaTime;
        }
        SpeedL = enterSpeedL;
    }

    /// <summary>
    /// Fades the pause button's alpha from 0 to 1 after a delay and only enables it at the end, so
    /// it cannot be pressed while still fading.
    /// </summary>
    IEnumerator DimingInPauseButton(float waitTime, float time)
    {
        yield return new WaitForSeconds(waitTime);
        float timeShift = 0;
        while (timeShift < time)
        {
            var progress = timeShift / time;
            pauseButtonImage.color = new Color(1, 1, 1, progress);
            yield return null;
            timeShift += Time.deltaTime;
        }
        pauseButton.enabled = true;
        pauseButtonImage.color = Color.white;
    }

    #region 游戏执行
    /// <summary>
    /// Runs only after PrepareingToStart has set start; the steps below run in a fixed order each
    /// frame.
    /// </summary>
    void Update()
    {
        if (!start) return;
        // Time.deltaTime in seconds × 10,000,000 gives 100-ns ticks, e.g. a 16.7 ms frame adds
        // 167,000.
        PlayTicks += (long)(Time.deltaTime * 10000000.0f);
        // The songOver check keeps the transition from starting again once it is running.
        if (songOverTime < PlayTicks && !songOver)
        {
            StartCoroutine(WaitingToNextScene("SettlementScene", true));
        }

        #region 一旦到达指定判定时间，则开始进行判定，防止一些出现时间判定值为负出现
        // Music notes fire JudgeGrade.ScriptDelay ticks ahead of PlayTicks, and the while loop
        // fires every note that is due in this frame.
        while (musicNoteIndex < musicNotes.Count && musicNotes[musicNoteIndex].InsertTime <= PlayTicks + JudgeGrade.ScriptDelay)
        {
            musicNotes[musicNoteIndex].Knock(PlayTicks);
            musicNoteIndex++;
        }
        #endregion

        #region 速度和BPM改变处理
        // After a speed change or resume, speedTree goes -2 → -1 → 0 → 1, so SpeedChanged stays
        // true for that frame and the next two and clears on the third.
        if (SpeedChanged) {
            speedTree++;
            SpeedChanged = speedTree > 0 ? false : true;
        }
        // At most one speed change is applied per frame.
        if (speedChangerIndex < speedChangerList.Count)
        {
            if (speedChangerList[speedChangerIndex].InsertTime <= PlayTicks)
            {
                SpeedL = defaultSpeedL * speedChangerList[speedChangerIndex++].Changer;
                Debug.Log("speed change\tSpeedL = " + SpeedL);
                SpeedChanged = true;
                speedTree = -2;
            }
        }
        // At most one BPM change is applied per frame; BeatTimeL is rebuilt from the new BPM, e.g.
        // 150 → 4,000,000 ticks.
        if (bpmChangerIndex < bpmChangerList.Count)
        {
            if (bpmChangerList[bpmChangerIndex].InsertTime <= PlayTicks)
            {
                BPM = bpmChangerList[bpmChangerIndex++].Bpm;
                BeatTime = 60f / BPM;
                BeatTimeL = (long)(BeatTime * 10000000);
                Debug.Log("BPM changed " + BPM + "\tBeatTime = " + BeatTime);
            }
        }
        #endregion

        #region 生成物体到临场屏幕上
        // Spawning happens before touches are processed, so a note spawned this frame can already
        // be judged.
        NoteEnterUpdate();
        #endregion

        #region 点击判定处理
        TouchButtonClass.UpdateTouchs();
        #endregion

        #region 卡顿补丁
        // The hitch check runs last so it compares this frame's delta with the one stored on the
        // previous frame.
        KartunPatchV1();
        #endregion

        #region 安卓返回键暂停游戏 
        // The Escape key (the Android back key) pauses just like the pause button, including its
        // enabled check.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            PlayPause();
        }
        #endregion
    }

    /// <summary>
    /// Spawns at most one object per frame: the earliest next item among tracks 1–8 whose distance
    /// is already under EnterForwardLength.
    /// </summary>
    void NoteEnterUpdate()
    {
        // 比较所有轨道第一个Note是为了排序
        NoteEntitySheath noteEntitySheath = null;
        // Tracks whose list is used up, or whose next item is still too far away, are skipped.
        for (int i = 1; i < 9; i++)
        {
            // 如果已经越界，或者还没到时间
            if (enterIndex[i] >= noteByTrack[i].Count || GetDistance(noteByTrack[i][enterIndex[i]].InsertTime) >= EnterForwardLength) continue;
            // 如果轨道计数器里目标物体比已记录的最小物体还小
            if (noteEntitySheath == null || noteByTrack[i][enterIndex[i]].InsertTime < noteEntitySheath.InsertTime)
                noteEntitySheath = noteByTrack[i][enterIndex[i]];
        }
        // When nothing is due, no index moves and the frame spawns nothing.
        if (noteEntitySheath != null)
        {
            // Only the chosen track's spawn cursor moves, so the other tracks offer the same items
            // again next frame.
            enterIndex[noteEntitySheath.Track]++;
            switch (noteEntitySheath.Type)
            {
                case NoteEntity.NoteType.BeatLine:
                    noteFactory.EnterBeatLine(noteEntitySheath.noteEntity as BeatLine);
                    break;
                case NoteEntity.NoteType.Note:
                    // The returned script is stored on the wrapper so that Knock can reach the
                    // spawned object.
                    noteEntitySheath.noteEntityScript = noteFactory.EnterNote(noteEntitySheath.noteEntity as Note);
                    break;
                case NoteEntity.NoteType.LongNote:
                    noteEntitySheath.noteEntityScript = noteFactory.EnterLongNote(noteEntitySheath.noteEntity as LongNote);
                    break;
                default:
                    break;
            }

        }
    }
    #region Touch Response

    /// <summary>
    /// Judges a touch against the earliest unknocked item on the four tracks of the touched screen
    /// half.
    /// </summary>
    public void AddTouch(TouchButtonClass.FingerTouch fingerTouch)
    {
        NoteEntitySheath noteEntitySheath = null;
        // A touch left of half the screen resolution width picks tracks 1–4; any other touch picks
        // tracks 5–8.
        int startIndex = fingerTouch.touch.position.x < UnityEngine.Screen.currentResolution.width / 2 ? 1 : 5;
        for (int i = startIndex; i < startIndex + 4; i++)
        {
            // Skips items already knocked, so each track's cursor points at its oldest open item.
            while (knockIndex[i] < noteByTrack[i].Count && noteByTrack[i][knockIndex[i]].Knocked)
            {
                knockIndex[i]++;
            }
            if (knockIndex[i] >= noteByTrack[i].Count) continue;
            //该轨道判定目标
            if (noteEntitySheath == null || noteByTrack[i][knockIndex[i]].InsertTime < noteEntitySheath.InsertTime)
                noteEntitySheath = noteByTrack[i][knockIndex[i]];
        }
        if (noteEntitySheath != null)
        {
            // The judge time is PlayTicks shifted by JudgeCompensate; whether and how the item
            // reacts is up to NoteEntitySheath.Knock.
            noteEntitySheath.Knock(PlayTicks + JudgeCompensate);
        }
    }

    public void AddButton(int track)
    {
    }
    #endregion

    #region 卡顿补偿
    /// <summary>
    /// Frame delta from the previous Update, used to spot a frame much longer than the current one.
    /// </summary>
    float lastDt;
    /// <summary>
    /// v1 :单帧卡顿时间触发阈值法
    /// 卡顿时间触发阈值法
    /// </summary>
    void KartunPatchV1()
    {
        // Fires when the current delta is below one eighth of the last one, e.g. a 0.2 s frame
        // followed by 0.016 s (< 0.025).
        if (Time.deltaTime < lastDt / 8)
        {
            if (!string.IsNullOrEmpty(bgmAudioSourceCri.cueName) && bgmAudioSourceCri.status == CriAtomSource.Status.Playing)
            {
                bgmAudioSourceCri.Stop();
                // (PlayTicks - bgmStartTime) / 10,000 turns ticks into milliseconds, so the BGM
                // restarts at the point PlayTicks has reached.
                bgmAudioSourceCri.startTime = (int)((PlayTicks - bgmStartTime) / 10000);
                bgmAudioSourceCri.Play();
            }
            if (Application.platform != RuntimePlatform.WindowsEditor) Debug.Log("卡顿");
        }
        lastDt = Time.deltaTime;
    }
    #endregion

    #region 音频处理
    /// <summary>
    /// Grades 0–4 map to animator state names; any other value gives "Default State".
    /// </summary>
    internal string GetJudgeGradeAnimStateName(int judgeGrade)
    {
        string stateName = "Default State";
        switch (judgeGrade)
        {
            case 0:
                stateName = "EX State";
                break;
            case 1:
                stateName = "Exact State";
                break;
            case 2:
                stateName = "Great State";
                break;
            case 3:
                stateName = "Right State";
                break;
            case 4:
                stateName = "Miss State";
                break;
        }
        return stateName;
    }

    #region 音频播放处理

    string cueSheetName;
    CriAtomSource bgmAudioSourceCri;
    CriAtomSource audioSourceCri;
    CriAtomSource hitEffectAudioSourceCri;
    string bgmId;
    long bgmLength;
    long bgmStartTime;
    /// <summary>
    /// 播放指定音频文件
    /// </summary>
    /// <param name="wavId">由总谱文件引导到CueSheet的频道号,值接近定值逃课了QAQ</param>
    /// <returns>如果谱面中没有本次需要的音频文件，则返回false</returns>
    public bool PlayWAVById(string wavId)
    {
        // Only cue names that were registered from WAV lines are played.
        if (wavFileNames.ContainsValue(wavId))
        {
            // The BGM cue goes to its own source with its start tick recorded, because hitch
            // resync and resume compute the seek offset from bgmStartTime.
            if (wavId == bgmId)
            {
                bgmStartTime = PlayTicks;
                bgmAudioSourceCri.cueName = wavId;
                bgmAudioSourceCri.startTime = 0;
                bgmAudioSourceCri.Play();
                // The BGA is started at the same tick as the BGM so the two stay aligned.
                movieController.PlayBga(PlayTicks);
            }
            else
            {
                audioSourceCri.Play(wavId);
            }
        }
        return false;
    }

    public void PlayNoteHitEffectSound(float volume)
    {
        // The volume is set on the shared hit-effect source right before each cue is played.
        hitEffectAudioSourceCri.volume = volume;
        hitEffectAudioSourceCri.Play("common_note");
    }

    public void PlayLongNoteSubHitEffectSound(float volume)
    {
        // Long-note control-point hits play 0.2 louder than the volume passed in.
        hitEffectAudioSourceCri.volume = volume + 0.2f;
        hitEffectAudioSourceCri.Play("control_points");
    }

    #endregion
    #endregion

    #region 获得未来时间值
    /// <summary>
    /// Gives the z position an item at insertTime has now. It starts from DeadLine and adds ticks ×
    /// speed for each span between pending speed changes. E.g. SpeedL 0.0003, no changes, 1 s
    /// ahead: -170 + 10,000,000 × 0.0003 = 2830.
    /// </summary>
    public float GetDistance(long insertTime)
    {
        float z = DeadLine;
        long tick = PlayTicks;
        float speedL = SpeedL;
        for (int i = speedChangerIndex; i < speedChangerList.Count; i++)
        {
            if (insertTime < speedChangerList[i].InsertTime)
            {
                break;
            }
            // Each span up to a change's tick uses the speed in effect before that change; after
            // it, the change's multiplier of defaultSpeedL applies.
            z += (speedChangerList[i].InsertTime - tick) * speedL;
            tick = speedChangerList[i].InsertTime;
            speedL = defaultSpeedL * speedChangerList[i].Changer;
        }
        z += (insertTime - tick) * speedL;
        return z;
    }

    /// <summary>
    /// Speed that will apply at insertTime, found with the same walk over pending changes that
    /// GetDistance uses.
    /// </summary>
    public float GetSpeedL(long insertTime)
    {
        // Before any change has been applied the base speed is used, which keeps the intro
        // speed-up of SpeedL out of the result.
        float speedL = speedChangerIndex == 0 ? defaultSpeedL : SpeedL;
        for (int i = speedChangerIndex; i < speedChangerList.Count; i++)
        {
            if (insertTime < speedChangerList[i].InsertTime)
            {
                break;
            }
            speedL = defaultSpeedL * speedChangerList[i].Changer;
        }
        return speedL;
    }

    /// <summary>
    /// Beat length at insertTime in ticks. It scans every BPM change from the start, and when none
    /// has passed it returns the current BeatTimeL.
    /// </summary>
    public long GetBeatTimeL(long insertTime)
    {
        long beatTimeL = BeatTimeL;
        for (int i = 0; i < bpmChangerList.Count && bpmChangerList[i].InsertTime <= insertTime; i++)
        {
            beatTimeL = (long)((60 * 10000000f) / bpmChangerList[i].Bpm);
        }
        return beatTimeL;
    }
    #endregion

    /// <summary>
    /// 游戏暂停设置
    /// </summary>
    public void PlayPause()
    {
        // Does nothing unless the pause button is enabled, which blocks pausing during the intro
        // fade, after song end and while already paused.
        if (!pauseButton.enabled) return;
        start = false;
        this.enabled = false;
        // timeScale 0 freezes Time.deltaTime, and start = false stops PlayTicks from advancing.
        Time.timeScale = 0;
        // Also stops any intro or fade coroutines still running; PlayResume starts a fresh
        // pause-button fade.
        StopAllCoroutines();
        pauseButton.enabled = false;
        pauseButtonImage.color = Color.clear;
        pauseBgImage.gameObject.SetActive(true);
        audioSourceCri.Pause(true);
        judgeLineMoviePlayer.player.Pause(true);
        movieController.Pause(PlayTicks);
        // The BGM is stopped rather than paused; PlayResume restarts it at the offset computed
        // from PlayTicks.
        bgmAudioSourceCri.Stop();
        if (metronomePeopleScript)
        {
            metronomePeopleScript.Pause();
        }
    }
    /// <summary>
    /// 游戏恢复设置
    /// </summary>
    public void PlayResume()
    {
        // Reverses PlayPause and shows the pause button again through a new 2 s delay and 1 s
        // fade.
        Time.timeScale = 1;
        this.enabled = true;
        StartCoroutine(DimingInPauseButton(2f, 1f));
        selectedSongBgRenderer.enabled = false;
        selectedSongBgRenderer.color = Color.clear;
        pauseButton.enabled = false;
        pauseButton.image.color = Color.clear;
        pauseBgImage.gameObject.SetActive(false);
        start = true;
        // Raises SpeedChanged for three frames in the same way an applied speed change does.
        SpeedChanged = true;
        speedTree = -2;
        audioSourceCri.Pause(false);
        judgeLineMoviePlayer.player.Pause(false);
        movieController.Resume(PlayTicks);
        // Seeks the BGM to (PlayTicks - bgmStartTime) / 10,000 ms so it continues from where play
        // stopped.
        bgmAudioSourceCri.startTime = (int)((PlayTicks - bgmStartTime) / 10000);
        bgmAudioSourceCri.Play();
        if (metronomePeopleScript)
        {
            metronomePeopleScript.Resume();
        }
    }

    /// <summary>
    /// Reloads the current scene without saving a result.
    /// </summary>
    public void Restart()
    {
        StartCoroutine(WaitingToNextScene(SceneManager.GetActiveScene().name, false));
    }

    public void BackToSelectScene()
    {
        if (songInfoCore != null)
        {
            // Renames the song info object before leaving for song select.
            songInfoCore.gameObject.name = "BackFromSettlement";
        }
        StartCoroutine(WaitingToNextScene("SelectSongScene", false));
    }

    /// <summary>
    /// Shared exit path. On song end it saves and frees the song bundle; on restart or back it
    /// skips both. It always removes the cue sheet and then loads sceneName.
    /// </summary>
    IEnumerator WaitingToNextScene(string sceneName, bool isSongOver)
    {
        ReverseMat.SetFloat("_OffsetX", 0);
        ReverseMat.SetFloat("_OffsetY", 0);
        ReverseMat.SetFloat("_RevValue", 0);
        // Restores normal time in case the game was paused, otherwise the fades and WaitForSeconds
        // below would never advance.
        Time.timeScale = 1;
        if (isSongOver)
        {
            // Marks the song as over so Update does not start this coroutine again.
            songOver = true;
            Debug.Log("SongOvering songPlayer.PlayTicks = " + PlayTicks);
            pauseButton.enabled = false;
            pauseBgImage.gameObject.SetActive(false);
            if (metronomePeopleScript)
            {
                metronomePeopleScript.SongOver();
            }
            var pauseImageOverTime = 1f;
            var timeShift = 0f;
            // Fades the pause button out over 1 s, after which it is hidden.
            while (timeShift < pauseImageOverTime)
            {
                var progress = timeShift / pauseImageOverTime;
                pauseButtonImage.color = new Color(1, 1, 1, 1 - progress);
                if (ReverseMat.GetFloat("_RevValue") < 0.5f)
                {
                    ReverseMat.SetFloat("_RevValue", 0);
                }
                else
                {
                    ReverseMat.SetFloat("_RevValue", 1 - progress);
                }
                yield return 0;
                timeShift += Time.deltaTime;
            }
            pauseButton.gameObject.SetActive(false);
            // Holds the finished screen for 4 s before the background fade.
            yield return new WaitForSeconds(4);
        }
        pauseCanvas.renderMode = RenderMode.ScreenSpaceCamera;
        var bgTime = isSongOver ? 1.7f : 1f;
        // Desaturation is only enabled when a song on the "in" difficulty has finished.
        colorCorrectionCurves.enabled = songInfoCore != null && songInfoCore.hardMode == "in" && isSongOver;
        for (int i = 0; i < pauseButtons.Length; i++)
        {
            pauseButtons[i].enabled = false;
        }
        for (int i = 0; i < noteFactory.maskCameras.Length; i++)
        {
            noteFactory.maskCameras[i].enabled = false;
        }
        // Over 1.7 s (song end) or 1 s (other exits) the pause background fades out, the song
        // background fades in and saturation falls to 0; final values are set after the loop.
        selectedSongBgRenderer.enabled = true;
        {
            var timeShift = 0f;
            while (timeShift < bgTime)
            {
                var progress = timeShift / bgTime;
                pauseBgImage.color = new Color(1, 1, 1, 1 - progress);
                selectedSongBgRenderer.color = new UnityEngine.Color(1, 1, 1, progress);
                colorCorrectionCurves.saturation = 1 - progress;
                yield return 0;
                timeShift += Time.deltaTime;
            }
        }
        pauseBgImage.color = Color.clear;
        selectedSongBgRenderer.color = Color.white;
        colorCorrectionCurves.saturation = 0;
        // Runs cleanup and waits for it, which takes at least 2 s.
        yield return StartCoroutine(WaitingClean(2, isSongOver));
        if (songAssetBundle && isSongOver)
        {
            AssetBundleManager.UnloadAssetBundleAtPath(assetBundlePath);
        }
        // Removes the song's cue sheet before loading the next scene.
        CriAtom.RemoveCueSheet(cueSheetName);
        SceneManager.LoadScene(sceneName);
    }

    /// <summary>
    /// Stops play, saves the result when asked to, destroys notes and unloads unused assets, then
    /// waits out whatever is left of leastTime.
    /// </summary>
    IEnumerator WaitingClean(float leastTime, bool withSave)
    {
        start = false;
        // Uses real time, so timeScale does not affect the minimum wait.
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
        // Notes are destroyed one frame after saving and before assets are unloaded.
        noteFactory.DestoryToExit();

        yield return Resources.UnloadUnusedAssets();
        // e.g. with leastTime 2 and 0.5 s spent on cleanup, it waits another 1.5 s.
        float remanentTime = leastTime - (Time.realtimeSinceStartup - startTime);
        if (remanentTime > 0)
        {
            yield return new WaitForSeconds(remanentTime);
        }
    }

    /// <summary>
    /// When the app is sent to the background outside the Windows editor, the game pauses through
    /// the same guarded PlayPause.
    /// </summary>
    void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus)
        {
            if (Application.platform != RuntimePlatform.WindowsEditor)
            {
                PlayPause();
            }
        }
    }

    /// <summary>
    /// Losing focus outside the Windows editor also pauses the game.
    /// </summary>
    void OnApplicationFocus(bool focusStatus)
    {
        if (!focusStatus)
        {
            if (Application.platform != RuntimePlatform.WindowsEditor)
            {
                PlayPause();
            }
        }
        Debug.Log("OnApplicationFocus focusStatus = " + focusStatus);
    }

    void OnApplicationQuit()
    {
        Debug.Log("OnApplicationQuit");
    }
    #endregion

    /// <summary>
    /// 用于区分BMSBody的第二类复杂Note类型
    /// </summary>
    internal class NoteEntitySheath
    {
        /// <summary>
        /// The chart entry itself; Track, Type, InsertTime and Knocked read from it.
        /// </summary>
        internal NoteEntity noteEntity;
        private bool isBeatLine;
        /// <summary>
        /// Stays null until NoteEnterUpdate spawns the note or long note; beat lines never get one.
        /// </summary>
        internal INoteEntityScript noteEntityScript;
        internal NoteEntitySheath(NoteEntity noteEntity)
        {
            this.noteEntity = noteEntity;
            // The beat-line check is done once, when the wrapper is created.
            isBeatLine = noteEntity.Type == NoteEntity.NoteType.BeatLine;
        }
        internal long InsertTime { get { return noteEntity.InsertTime; } }
        internal int Track { get { return noteEntity.Track; } }
        internal NoteEntity.NoteType Type { get { return noteEntity.Type; } }
        internal bool Knocked { get { return noteEntity.Knocked; } }
        /// <summary>
        /// Beat lines report true without doing anything. Items not spawned yet report false.
        /// Otherwise the spawned script judges the touch at knockTime.
        /// </summary>
        internal bool Knock(long knockTime)
        {
            if (isBeatLine) return true;
            if (noteEntityScript == null) return false;
            else return noteEntityScript.Knock(knockTime);
        }
        internal string ToStringKnock()
        {
            return noteEntity.ToStringKnock();
        }
    }
}
