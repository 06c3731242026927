/*
 * Runs one rhythm-game song from loading to leaving the scene. Awake reads settings and a
 * tab-separated chart into per-track note lists, speed and BPM change lists, audio cues and
 * weather events, then starts a coroutine that waits for FinishPrepare. After that, Update
 * advances PlayTicks at 10,000,000 per second and uses it to fire audio notes, apply speed and BPM
 * changes, pulse the beat light, spawn at most one note per frame and poll touches. AddTouch
 * judges the earliest unhit note on the touched half of the screen. Pause, resume, restart and
 * song end all go through coroutines that fade the UI, save results, release audio sheets and load
 * the next scene.
 */
using BMSLib;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class UIB_SongPlayer : MonoBehaviour, BMSLib.IBMSPlayer, TouchButtonClass.ITouchResponse
{
    /// <summary>
    /// Wraps a chart note with the script spawned for it, so touch judging can reach the live
    /// object once the note has entered the screen.
    /// </summary>
    internal class NoteEntitySheath
    {
        internal BMSLib.NoteEntity noteEntity;
        bool isBeatLine;
        /// <summary>
        /// Stays null until NoteEnterUpdate spawns the note through noteFactory; beat lines never
        /// receive one.
        /// </summary>
        internal INoteEntityScript noteEntityScript;

        internal NoteEntitySheath(NoteEntity noteEntity)
        {
            this.noteEntity = noteEntity;
            isBeatLine = noteEntity.Type == BMSLib.NoteEntity.NoteType.BeatLine;
        }

        internal long InsertTime { get { return noteEntity.InsertTime; } }

        internal int Track { get { return noteEntity.Track; } }

        internal BMSLib.NoteEntity.NoteType Type { get { return noteEntity.Type; } }

        internal bool Knocked { get { return noteEntity.Knocked; } }

        /// <summary>タッチ使用</summary>
        /// <returns>判定之対象</returns>
        internal bool Knock(long knockTime)
        {
            // Beat lines report true right away, and a note that has not been spawned yet reports
            // false, so only notes already on screen reach their script's judgement.
            if (isBeatLine) return true;
            if (noteEntityScript == null) return false;
            return noteEntityScript.Knock(knockTime);
        }
        /// <summary>
        /// for testing
        /// </summary>
        internal string ToStringKnock()
        {
            return noteEntity.ToStringKnock();
        }
    }
    public Material ReverseMat;
    public ColorCorrectionCurves colorCorrectionCurves;
    public UIB_JudgeMessageScript judgeMessageScript;
    public UIB_ComboScript comboScript;
    public UIB_NoteFactory noteFactory;
    public UIB_WeatherController weatherController;
    internal MetronomePeopleScript metronomePeopleScript;
    internal SongInfoCore songInfoCore;
    #region Properties
    private string cueSheetName;
    /// <summary>
    /// Nine values set in Awake: index 0 is 0 and indices 1 to 8 are mirrored around zero, matching
    /// the track numbers 1 to 8 used by the note lists.
    /// </summary>
    internal float[] TrackX { get; private set; }
    /// <summary>
    /// Distance value at which a note's time equals PlayTicks; GetDistance starts from it, so a
    /// note that is due sits at -170.
    /// </summary>
    internal float DeadLine { get { return -170f; } }
    /// <summary>
    /// Tick offset added to every visible chart time (beat lines, notes, speed and BPM changes)
    /// while parsing: -10,000 ticks, plus 1,000 ticks (0.1 ms) per unit of the saved player
    /// setting.
    /// </summary>
    internal long DisplayAdjustment { get; private set; }
    /// <summary>
    /// Tick offset added to PlayTicks when a touch is judged: -430,000 ticks, plus -10,000 ticks (1
    /// ms) per unit of the saved player setting.
    /// </summary>
    internal long JudgeCompensate { get; private set; }
    #region Song Property
    public float BPM { get; private set; }
    public float BeatTime { get; private set; }
    /// <summary>
    /// One beat in ticks; for example, 120 BPM gives BeatTime 0.5 s and BeatTimeL 5,000,000.
    /// </summary>
    public long BeatTimeL { get; private set; }
    public int SubBeatNumber { get; private set; }
    /// <summary>
    /// Song clock in ticks of 100 ns (10,000,000 per second); it starts at -40,000,000, which gives
    /// four seconds of lead before chart time zero.
    /// </summary>
    public long PlayTicks { get; private set; }
    /// <summary>
    /// Maps the chart's WAV ids to cue names in the song's cue sheet; only cues with a positive
    /// length are added.
    /// </summary>
    Dictionary<string, string> wavFileNames = new Dictionary<string, string>();
    List<SpeedChanger> speedChangerList = new List<SpeedChanger>();
    List<BPMChanger> bpmChangerList = new List<BPMChanger>();
    List<MusicNote> musicNotes = new List<MusicNote>();
    /// <summary>
    /// Notes per track, kept in chart order; index 0 stays empty because every loop runs over
    /// tracks 1 to 8.
    /// </summary>
    List<NoteEntitySheath>[] noteByTrack = new List<NoteEntitySheath>[9];
    /// <summary>
    /// Per track, the next note still waiting to be spawned by NoteEnterUpdate.
    /// </summary>
    int[] enterIndex = new int[9];
    /// <summary>
    /// Per track, the first note AddTouch has not yet found knocked; it only moves forward.
    /// </summary>
    int[] knockIndex = new int[9];
    #endregion
    internal bool FinishPrepare { get; set; }
    bool start;
    internal bool MissVibrate { get; private set; }
    private float songOverTime;
    private bool songOver;
    #region 播放消息
    private string bgmId;
    private long bgmLength;
    private long bgmStartTime;
    private CriAtomSource bgmAudioSourceCri;
    private CriAtomSource audioSourceCri;
    private CriAtomSource hitEffectAudioSourceCri;
    /// <summary>
    /// Raised for a few frames after a speed change or a resume; see the speedTree countdown in
    /// Update.
    /// </summary>
    internal bool SpeedChanged { get; private set; }
    int speedTree;
    /// <summary>
    /// Distance per tick used by GetDistance; SpeedF is the same rate per second, so 0.0003 gives
    /// 3,000 per second.
    /// </summary>
    public float SpeedL { get; private set; }
    public float SpeedF { get; private set; }
    private float defaultSpeedL;
    int speedChangerIndex = 0;
    int bpmChangerIndex = 0;
    /// <summary>
    /// Index of the next entry in musicNotes that has not been played yet.
    /// </summary>
    int playI = 0;
    #endregion

    #region platform download
    string assetBundlePath;
    AssetBundle songAssetBundle;
    #endregion

    internal HitEffectMode HitEffectSetting { get; private set; }

    /// <summary>
    /// A note is spawned once GetDistance for it falls below this value; at SpeedL 0.0003 that
    /// happens (8000 + 170) / 0.0003, about 27,233,333 ticks or 2.72 s, before its time.
    /// </summary>
    internal float EnterForwardLength { get { return 8000f; } }
    #endregion

    #region Objects
    public Button pauseButton;
    Image pauseButtonImage;
    public UnityEngine.UI.Button[] pauseButtons;
    public Image pauseBgImage;
    public Sprite pauseBgPadSprite;
    public GameObject padBg;
    public SpriteRenderer selectedSongBgRenderer;
    public Transform backgroundTrans;
    public SpriteRenderer beatLightRenderer;
    public SpriteRenderer ShowBg;
    public GlowEffect glowEffect;
    #endregion

    /// <summary>
    /// Rotation that grows with the song clock; at one second (10,000,000 ticks) it is (10, 80, 0).
    /// </summary>
    internal Vector3 UIBLongNoteSubEffectAngle
    {
        get
        {
            return new Vector3(PlayTicks * 0.000001f, PlayTicks * 0.000008f, 0f);
        }
    }

    void Awake()
    {
        // Scales scene objects to the screen ratio, applies stored scene settings and alignment
        // offsets, loads the chart and audio sheets, parses every chart line, creates the three
        // audio sources and then waits for preparation.
        Resources.UnloadUnusedAssets();
        UnityEngine.Debug.Log("Stopwatch.Frequency = " + Stopwatch.Frequency + "\nSystemInfo.operatingSystem = " + SystemInfo.operatingSystem);
        TrackX = new float[] { 0f, -288f, -216f, -143f, -70f, 70f, 143f, 216f, 288f };
        string songId = string.Empty;
        string hardMode = string.Empty;
        LongNote theLongNote = null;
        BeatLine theBeatLine = null;
        for (int i = 0; i < 9; i++)
        {
            noteByTrack[i] = new List<NoteEntitySheath>();
        }
        songId = "canonInD";
        songId = "auburnHalo";
        songId = "theFourSeasons";
        hardMode = "easy";
        hardMode = "hard";

        SubBeatNumber = 4;

        // Each wide ratio type rescales the background, the beat light and the pause button; the
        // default branch queries the ratio again and handles only the two narrower types, leaving
        // every other type at the scene's own layout.
        switch (CameraAdapter.GetRatioTypeWithRegular())
        {
            case CameraAdapter.ScreenRatioType.MIX_189:
                selectedSongBgRenderer.transform.localScale = new Vector3(45.5f, 45.5f, 1f);
                backgroundTrans.localScale = new Vector3(2843f, 2843f, 1f);
                beatLightRenderer.transform.localScale = new Vector3(42.5f, 42.5f, 1f);
                pauseButton.transform.parent.GetComponent<CanvasScaler>().screenMatchMode = CanvasScaler.ScreenMatchMode.Expand;
                pauseButton.transform.localScale *= 1.4f;
                break;
            case CameraAdapter.ScreenRatioType.IPhoneX_199:
                selectedSongBgRenderer.transform.localScale = new Vector3(49.3f, 49.3f, 1f);
                backgroundTrans.localScale = new Vector3(3080f, 3080f, 1f);
                beatLightRenderer.transform.localScale = new Vector3(46f, 46f, 1f);
                pauseButton.transform.parent.GetComponent<CanvasScaler>().screenMatchMode = CanvasScaler.ScreenMatchMode.Expand;
                pauseButton.transform.localScale *= 1.6f;
                metronomePeopleScript = FindObjectOfType<MetronomePeopleScript>();
                if (metronomePeopleScript)
                {
                    metronomePeopleScript.GetComponent<RectTransform>().anchoredPosition = new Vector2(-375f, +20f);
                }
                break;
            case CameraAdapter.ScreenRatioType.IPad_20_9:
                selectedSongBgRenderer.transform.localScale = new Vector3(62.8f, 62.8f, 1f);
                backgroundTrans.localScale = new Vector3(3871f, 2530f, 1f);
                beatLightRenderer.transform.localScale = new Vector3(57f, 40f, 1f);
                pauseButton.transform.parent.GetComponent<CanvasScaler>().screenMatchMode = CanvasScaler.ScreenMatchMode.Expand;
                metronomePeopleScript = FindObjectOfType<MetronomePeopleScript>();
                if (metronomePeopleScript)
                {
                    metronomePeopleScript.GetComponent<RectTransform>().anchoredPosition = new Vector2(-375f, +20f);
                }
                break;
            case CameraAdapter.ScreenRatioType.Quan:
                selectedSongBgRenderer.transform.localScale = new Vector3(62.8f, 62.8f, 1f);
                backgroundTrans.localScale = new Vector3(3871f, 2530f, 1f);
                beatLightRenderer.transform.localScale = new Vector3(57f, 40f, 1f);
                pauseButton.transform.parent.GetComponent<CanvasScaler>().screenMatchMode = CanvasScaler.ScreenMatchMode.Expand;
                metronomePeopleScript = FindObjectOfType<MetronomePeopleScript>();
                if (metronomePeopleScript)
                {
                    metronomePeopleScript.GetComponent<RectTransform>().anchoredPosition = new Vector2(-375f, +20f);
                }
                break;
            default:
                switch (CameraAdapter.GetRatioTypeWithRegular())
                {
                    case CameraAdapter.ScreenRatioType.IPad_43:
                        UnityEngine.Camera.main.fieldOfView = 51.8f;
                        selectedSongBgRenderer.transform.localScale = new Vector3(53.6f, 53.6f, 1f);
                        backgroundTrans.localScale = new Vector3(3000f, 4350f, 1f);
                        beatLightRenderer.transform.localScale = new Vector3(70f, 70f, 1f);
                        padBg.SetActive(true);
                        pauseBgImage.sprite = pauseBgPadSprite;
                        pauseBgImage.rectTransform.sizeDelta = new Vector2(960f, 720f);
                        break;
                    case CameraAdapter.ScreenRatioType.IPhone4_32:
                        UnityEngine.Camera.main.fieldOfView = 46.7f;
                        selectedSongBgRenderer.transform.localScale = new Vector3(47.54f, 47.54f, 1f);
                        backgroundTrans.localScale = new Vector3(3300f, 3300f, 1f);
                        beatLightRenderer.transform.localScale = new Vector3(53.6f, 53.6f, 1f);
                        pauseBgImage.sprite = pauseBgPadSprite;
                        pauseBgImage.rectTransform.sizeDelta = new Vector2(960f, 720f);
                        break;
                }
                break;
        }

        // The pause button starts invisible and disabled; DimingInPauseButton fades it in after
        // play starts, and PlayPause ignores calls until then.
        this.pauseButton.enabled = false;
        pauseButtonImage = this.pauseButton.image;
        pauseButtonImage.color = Color.clear;
        this.pauseBgImage.gameObject.SetActive(false);

        // The stored setting string holds one newline-separated entry per setting, each a key and
        // a value split by a tab; the entries are read only when
        // AdvSettingScript.UseSceneSettingOnPlaying is set.
        string advSettings = PlayerPrefs.GetString("AdvSceneSettingString", "\n");
        String[] tmpAdvSettings = advSettings.Split('\n');
         
        for (int i= 0; AdvSettingScript.UseSceneSettingOnPlaying && i < tmpAdvSettings.Length; i++)
        {
            if (tmpAdvSettings[i].StartsWith("UIB_weatherSetting"))
            {
                string SongTime = "night";
                string LoadTime = tmpAdvSettings[i].Split('\t')[1];
                // Codes 0 to 4 choose a time-of-day name; any other code keeps "night".
                switch (LoadTime)
                {
                    case "0":
                        SongTime = "noon";
                        break;
                    case "1":
                        SongTime = "dawn";
                        break;
                    case "2":
                        SongTime = "night";
                        break;
                    case "3":
                        SongTime = "star";
                        break;
                    case "4":
                        SongTime = "thriller";
                        break;
                }

                weatherController.DefaultSeason(SongTime);
            }
            else if (tmpAdvSettings[i].StartsWith("UIB_cloudSetting"))
            {
                // A value of "1" deactivates every cloud object found in the scene.
                if (tmpAdvSettings[i].Split('\t')[1] == "1")
                {
                    UIB_CloudController[] clouds = GameObject.FindObjectsOfType<UIB_CloudController>();
                    for (int j = 0; j < clouds.Length; j++)
                    {
                        clouds[j].gameObject.SetActive(false);
                    }
                }
            }
        }
        HitEffectSetting = HitEffectMode.Auto;
        #region 对齐调整
        DisplayAdjustment = -10000;
        JudgeCompensate = -430000;
        #endregion

        // When the song-select scene passed a song package, its song id, difficulty, scroll speed
        // and stored player options replace the defaults above; a package without a purchase
        // record for the product sends the player back before anything loads.
        SongInfoPackageScript songInfoPackageScript = FindObjectOfType<SongInfoPackageScript>();
        if (songInfoPackageScript != null)
        {
            songInfoPackageScript.bgRenderer.gameObject.SetActive(false);
            if (songInfoPackageScript.songInfoCore != null)
            {
                songInfoCore = songInfoPackageScript.songInfoCore;
                songInfoCore.gameObject = songInfoPackageScript.gameObject;
                songId = songInfoCore.bmsCoreName;
                hardMode = songInfoCore.hardMode;
                // For example, a SpeedStall of 6 gives SpeedL 0.0003; a value of zero or less is
                // replaced by 0.0003 near the end of Awake.
                SpeedL = songInfoCore.SpeedStall / 20000f;
                HitEffectSetting = (HitEffectMode)PlayerPrefs.GetInt("SoundHelper", 0);
                DisplayAdjustment += PlayerPrefs.GetInt("DisplayAdjustment", 0) * 1000;
                JudgeCompensate += PlayerPrefs.GetInt("JudgeCompensate", 0) * -10000;
                if (!UserMemory.HasPurchaseId(songInfoCore.ProductId, false))
                {
                    UnityEngine.Debug.LogWarning("存档中没有购买记录 " + songInfoCore.ProductId);
                    BackToSelectScene();
                    return;
                }
            }
        }
        MissVibrate = PlayerPrefs.GetInt("MissVibrate", 0) != 0;
        JudgeGrade.Reset();
        TouchButtonClass.Reset(this);
        cueSheetName = "song_" + songId;
        string acbSheetName = cueSheetName + ".acb";

        TextAsset asset;
        string assetPath;
        // The chart is a text resource at Song/{id}_ios/{id}_{mode}_encrypt; it is decoded by
        // AssetBundleManager.GetBmsText before parsing.
        assetPath = "Song/" + songId + "_ios/";
        string bmsName = (songId + "_" + hardMode) + "_encrypt";
        assetPath += bmsName;

        asset = (TextAsset)Resources.Load(assetPath);

        assetBundlePath = "/Song/song_" + songId + ".assetbundle";
        songAssetBundle = AssetBundleManager.GetAssetBundleAtPath(assetBundlePath);
        // With OBB storage the .acb files are copied from streaming assets to
        // persistentDataPath/SongAcb and registered from there, and the song sheet path is
        // switched to the copy.
        if (AssetBundleManager.UseObb())
        {
            string dir = Application.persistentDataPath + "/SongAcb/enterSceneSound.acb";
            AssetBundleManager.CopyForObb(Application.streamingAssetsPath + "/enterSceneSound.acb", dir);
            CriAtom.AddCueSheet("enterSceneSound", dir, "",null);
            acbSheetName = Application.persistentDataPath + "/SongAcb/song_"+songId + ".acb";
            AssetBundleManager.CopyForObb(Application.streamingAssetsPath + "/"+cueSheetName+".acb", acbSheetName);
            string effectSheetPath = Application.persistentDataPath + "/SongAcb/hitEffect.acb";
            AssetBundleManager.CopyForObb(Application.streamingAssetsPath + "/hitEffect.acb", effectSheetPath);
            CriAtom.AddCueSheet("hitEffect", effectSheetPath, "", null);
        }
        CriAtom.AddCueSheet(cueSheetName, acbSheetName, "", null);
        
        CriAtomCueSheet cueSheet = CriAtom.GetCueSheet(cueSheetName);
        string bmsTest = AssetBundleManager.GetBmsText(asset);
        // Without a chart text or a loaded ACB the scene cannot play, so it returns to song
        // select.
        if (asset == null || bmsTest == null ||cueSheet.acb == null)
        {
            UnityEngine.Debug.LogError("未找到谱面\t" + bmsName);

            UnityEngine.Debug.Log("bmsTest = "+ bmsTest);
            UnityEngine.Debug.Log("cueSheet.acb = " + cueSheet);

            BackToSelectScene();
            return;
        }
        // Each chart line is tab separated, with a keyword in the first field, and lines with
        // fewer than two fields are skipped. Order matters: WAV lines must come before the notes
        // that name them, BPM before BeatLine, and each LongNoteSub must follow the LongNote it
        // extends.
        foreach (string line in bmsTest.Split('\n'))
        {
            String[] tabline = line.Split('\t');
            if (tabline.Length < 2) continue;
            string leader = tabline[0];
            if (leader.Equals("BPM"))
            {
                BPM = float.Parse(tabline[1], System.Globalization.CultureInfo.InvariantCulture);
                BeatTime = 60f / BPM;
                BeatTimeL = (long)(BeatTime * 10000000L);
                UnityEngine.Debug.Log("BeatTime = " + BeatTime);
            }
            else if (leader.Equals("SubBeatNumber"))
            {
                SubBeatNumber = int.Parse(tabline[1]);
            }
            else if (leader.Equals("WAV"))
            {
                string id = tabline[1];
                string wavFileN = tabline[2];
                CriAtomCueSheet sheet = cueSheet;
                CriAtomEx.CueInfo cueInfo = new CriAtomEx.CueInfo();
                sheet.acb.GetCueInfo(wavFileN, out cueInfo);

                // The longest registered cue becomes the BGM; lengths are divided by 1000 and
                // later scaled by 10,000,000 into songOverTime, so bgmLength is held in seconds. A
                // repeated id makes Dictionary.Add throw.
                if (cueInfo.length > 0)
                {
                    wavFileNames.Add(id, wavFileN);
                    if (string.IsNullOrEmpty(bgmId) || cueInfo.length / 1000L > bgmLength)
                    {
                        bgmId = wavFileN;
                        bgmLength = cueInfo.length / 1000L;
                    }
                }

            }
            else if (leader.Equals("BeatLine"))
            {
                long insertTime = long.Parse(tabline[1]) + DisplayAdjustment;
                // Any parsed value is folded onto tracks 1 to 8; for example, 9 % 8 + 1 gives
                // track 2.
                int track = int.Parse(tabline[2]) % 8 + 1;
                long DeadTime = insertTime;
                if (tabline.Length > 4)
                {
                    DeadTime = long.Parse(tabline[4]) + DisplayAdjustment;
                }
                else
                {
                    DeadTime = insertTime + BeatTimeL * SubBeatNumber + DisplayAdjustment;
                }
                // Each beat line closes the previous one by setting its EndTime to this line's
                // start.
                if (theBeatLine != null) theBeatLine.EndTime = insertTime;
                BeatLine beatLine = new BeatLine(insertTime, track, tabline[3], DeadTime, this);
                theBeatLine = beatLine;
                noteByTrack[track].Add(new NoteEntitySheath(beatLine));
            }
            else if (leader.Equals("SpeedChange"))
            {
                long dt = long.Parse(tabline[1]) + DisplayAdjustment;
                float speedChange = float.Parse(tabline[2], System.Globalization.CultureInfo.InvariantCulture);
                speedChangerList.Add(new SpeedChanger(dt, speedChange));
            }
            else if (leader.Equals("BPMChanger"))
            {
                long dt = long.Parse(tabline[1]) + DisplayAdjustment;
                float bpm = float.Parse(tabline[2], System.Globalization.CultureInfo.InvariantCulture);
                bpmChangerList.Add(new BPMChanger(dt, bpm));
            }
            else if (leader.Equals("MusicNote"))
            {
                // Audio-only notes keep the raw chart time without DisplayAdjustment, and those
                // whose WAV id is unknown are dropped entirely.
                long dt = long.Parse(tabline[1]);
                string wavId = tabline[3];
                if (wavFileNames.ContainsKey(wavId))
                {
                    MusicNote musicNote = new MusicNote(dt, int.Parse(tabline[2]), wavFileNames[wavId], this);
                    musicNotes.Add(musicNote);
                }
            }
            else if (leader.Equals("Note"))
            {
                long dt = long.Parse(tabline[1]) + DisplayAdjustment;
                int track = int.Parse(tabline[2]);
                string wav = tabline[3];
                // An unknown WAV id leaves the note silent with an empty cue name instead of
                // dropping it.
                wav = wavFileNames.ContainsKey(wav) ? wavFileNames[wav] : string.Empty;
                Note note = new Note(dt, track, wav, this);
                noteByTrack[track].Add(new NoteEntitySheath(note));
            }
            else if (leader.Equals("LongNote"))
            {
                long dt = long.Parse(tabline[1]) + DisplayAdjustment;
                int track = int.Parse(tabline[2]);
                string wav = tabline[3];
                long v = long.Parse(tabline[4]) + DisplayAdjustment;
                wav = wavFileNames.ContainsKey(wav) ? wavFileNames[wav] : string.Empty;
                LongNote longNote = new LongNote(dt, track, wav, v, this);
                noteByTrack[track].Add(new NoteEntitySheath(longNote));
                theLongNote = longNote;
            }
            else if (leader.Equals("LongNoteSub"))
            {
                long dt1 = long.Parse(tabline[1]) + DisplayAdjustment;
                int track1 = int.Parse(tabline[2]);
                string wav1 = tabline[3];
                long v1 = long.Parse(tabline[4]) + DisplayAdjustment;
                int pos2 = int.Parse(tabline[5]);
                wav1 = wavFileNames.ContainsKey(wav1) ? wavFileNames[wav1] : string.Empty;
                // Sub points attach to the most recently parsed LongNote.
                theLongNote.AddSub(dt1, track1, wav1, v1, pos2);
            }
            else
            if (leader.Equals("NoteFactoryPrepare"))
            {
                int noteCount = int.Parse(tabline[1]);
                int longNoteCount = int.Parse(tabline[2]);
                int longNoteSubCount = int.Parse(tabline[3]);
                noteFactory.NoteFactoryPrepare(noteCount, longNoteCount, longNoteSubCount);
            }
            else if (weatherController != null && leader.Equals("DefaultWeatherUIB"))
            {
                string songTime = tabline[1];
                // Chart weather is applied only when the stored scene settings are not in use, so
                // the two sources never both set the weather.
                if (!AdvSettingScript.UseSceneSettingOnPlaying)
                {
                    weatherController.DefaultSeason(songTime);
                }
            }
            else if (weatherController != null && leader.Equals("WeatherBg"))
            {
                long dt = long.Parse(tabline[1]);
                string SceneName = tabline[2];
                long Length = long.Parse(tabline[3]);
                if (!AdvSettingScript.UseSceneSettingOnPlaying)
                {
                    weatherController.AddWeatherBg(dt, SceneName, Length);
                }
            }
            else if (weatherController != null && leader.Equals("WeatherUIB"))
            {
                long dt = long.Parse(tabline[1]);
                string SceneName = tabline[2];
                long Length = long.Parse(tabline[3]);
                if (!AdvSettingScript.UseSceneSettingOnPlaying)
                {
                    weatherController.AddWeatherUIB(dt, SceneName, Length);
                }
            }

            // The first stored setting entry decides whether the chart's colour, camera and
            // background effects are scheduled; they are only added when its value is "0".
            if (tmpAdvSettings[0].Split('\t')[1] == "0")
            {
                if (leader.Equals("ReverseColor"))
                {
                    long dt = long.Parse(tabline[1]);
                    float fadeInTime = float.Parse(tabline[2], System.Globalization.CultureInfo.InvariantCulture);
                    long Length = long.Parse(tabline[3]);
                    weatherController.AddReverseColor(dt, fadeInTime, Length, ReverseMat);
                }
                else if (leader.Equals("MoveCamera"))
                {
                    long dt = long.Parse(tabline[1]);
                    string reverseR = tabline[2];
                    weatherController.AddMoveCamera(dt, reverseR, ReverseMat);
                }
                else if (leader.Equals("ChangeColor R"))
                {
                    long dt = long.Parse(tabline[1]);
                    string addLayerR = tabline[2];
                    long length = long.Parse(tabline[3]);
                    weatherController.AddChangeColorR(dt, addLayerR, length, glowEffect);
                }
                else if (leader.Equals("ChangeColor B"))
                {
                    long dt = long.Parse(tabline[1]);
                    string addLayerR = tabline[2];
                    long length = long.Parse(tabline[3]);
                    weatherController.AddChangeColorB(dt, addLayerR, length, glowEffect);
                }
                else if (leader.Equals("ChangeColor G"))
                {
                    long dt = long.Parse(tabline[1]);
                    string addLayerR = tabline[2];
                    long length = long.Parse(tabline[3]);
                    weatherController.AddChangeColorG(dt, addLayerR, length, glowEffect);
                }
                else if (leader.Equals("ShowBg"))
                {
                    long dt = long.Parse(tabline[1]);
                    string showBg = tabline[2];
                    long length = long.Parse(tabline[3]);
                    weatherController.AddShowBg(dt, showBg, length, ShowBg);
                }
            }
        }

        // BGM, one-shot note sounds and hit effects each get their own source, so PlayPause can
        // stop the BGM while only pausing the other sounds.
        bgmAudioSourceCri = new GameObject("bgmSourceCri").AddComponent<CriAtomSource>();
        bgmAudioSourceCri.use3dPositioning = false;
        bgmAudioSourceCri.androidUseLowLatencyVoicePool = true;

        audioSourceCri = new GameObject("audioSourceCri").AddComponent<CriAtomSource>();
        audioSourceCri.use3dPositioning = false;
        audioSourceCri.androidUseLowLatencyVoicePool = true;

        hitEffectAudioSourceCri = new GameObject("hitEffectAudioSourceCri").AddComponent<CriAtomSource>();
        hitEffectAudioSourceCri.use3dPositioning = false;
        hitEffectAudioSourceCri.androidUseLowLatencyVoicePool = true;

        // The metronome figure is hidden here and given a reference back to this player.
        metronomePeopleScript = FindObjectOfType<MetronomePeopleScript>();
        if(metronomePeopleScript)
        {
            metronomePeopleScript.gameObject.SetActive(false);
            metronomePeopleScript.songPlayer = this;
        }
        comboScript.metronomePeopleScript = metronomePeopleScript;
        // The song ends at songInfoCore.songLength seconds when a package is present, otherwise at
        // the BGM length; both are scaled to ticks.
        songOverTime = 10000000f * (songInfoCore != null ? songInfoCore.songLength : bgmLength);
        SpeedL = SpeedL > 0f ? SpeedL : 0.0003f;
        defaultSpeedL = SpeedL;
        SpeedF = SpeedL * 10000000L;
        UnityEngine.Debug.Log("note move length after enter = " + EnterForwardLength);
        PlayTicks = -40000000L;
        StartCoroutine(PrepareingToStart());
    }

    IEnumerator PrepareingToStart()
    {
        // Polls once per frame until another component sets FinishPrepare; only then does Update
        // begin advancing the clock.
        while (!FinishPrepare)
        {
            yield return 0;
        }
        enabled = true;

        start = true;
        weatherController.StartPlay();

        UnityEngine.Debug.Log((songInfoCore != null ? songInfoCore.RealName : string.Empty) + " start play");
        // The pause button stays unusable for the first five seconds of play plus one second of
        // fade.
        StartCoroutine(DimingInPauseButton(5f, 1f));
    }

    IEnumerator DimingInPauseButton(float waitTime, float time)
    {
        // WaitForSeconds runs on scaled time, so the wait stalls while timeScale is 0.
        yield return new WaitForSeconds(waitTime);
        float timeShift = 0f;
        // Alpha rises linearly from 0 to 1 over time seconds; the button is enabled only after the
        // fade ends.
        while (timeShift < time)
        {
            float progress = timeShift / time;
            pauseButtonImage.color = new Color(1f, 1f, 1f, progress);
            yield return 0;
            timeShift += Time.deltaTime;
        }
        pauseButton.enabled = true;
        pauseButtonImage.color = Color.white;
    }

    void Start()
    {

    }

    void Update()
    {
        // Nothing advances before PrepareingToStart sets start, while paused, or once WaitingClean
        // clears it.
        if (!start) return;

        PlayTicks += (long)(Time.deltaTime * 10000000f);
        // WaitingToNextScene sets songOver before its first yield, so the song-end transition is
        // started only once.
        if (songOverTime < PlayTicks && !songOver)
        {
            StartCoroutine(WaitingToNextScene("SettlementScene", true));
        }

        // Audio notes fire ScriptDelay ticks ahead of their time; the loop stops at the first one
        // not yet due, so musicNotes must be in ascending time order as parsed.
        while (playI < musicNotes.Count && musicNotes[playI].InsertTime <= PlayTicks + JudgeGrade.ScriptDelay)
        {
            musicNotes[playI].Knock(PlayTicks);
            playI++;
        }
        // r is the phase within four beats, and the alpha works out to (cos(2πr) + 1) / 2: full at
        // the start of each four-beat group and zero halfway. At BeatTimeL 5,000,000 one cycle
        // lasts 20,000,000 ticks, or 2 s.
        float r = (float)(PlayTicks % (BeatTimeL * 4)) / (BeatTimeL * 4);
        beatLightRenderer.color = new Color(1f, 1f, 1f, (Mathf.Sin(r * 2f * Mathf.PI + Mathf.PI * 0.5f) + 1f) / 2f);
        // After speedTree is set to -2, the next three Updates raise it to -1, 0 and 1, and
        // SpeedChanged clears only on reaching 1, so it stays true through two full frames after
        // the one that set it.
        if (SpeedChanged)
        {
            speedTree++;
            SpeedChanged = speedTree > 0 ? false : true;
        }
        // At most one speed change and one BPM change apply per frame, and both lists are consumed
        // in order, so they must be sorted by time.
        if (speedChangerIndex < speedChangerList.Count)
        {
            if (speedChangerList[speedChangerIndex].InsertTime <= PlayTicks)
            {
                // Each change scales the starting speed, not the current one, so changers do not
                // compound.
                SpeedL = defaultSpeedL * speedChangerList[speedChangerIndex++].Changer;
                SpeedF = SpeedL * 10000000L;
                UnityEngine.Debug.Log("speed change\tSpeedL = " + SpeedL);
                SpeedChanged = true;
                speedTree = -2;
            }
        }
        if (bpmChangerIndex < bpmChangerList.Count)
        {
            if (bpmChangerList[bpmChangerIndex].InsertTime <= PlayTicks)
            {
                BPM = bpmChangerList[bpmChangerIndex++].Bpm;
                BeatTime = 60f / BPM;
                BeatTimeL = (long)(BeatTime * 10000000f);
                UnityEngine.Debug.Log("BPM changed " + BPM + "\tBeatTime = " + BeatTime);
            }
        }
        NoteEnterUpdate();
        TouchButtonClass.UpdateTouchs();
        KartunPatchV1();
    }

    /// <summary>
    /// ノーツ投入処理。
    /// </summary>
    private void NoteEnterUpdate()
    {
        // Among the next waiting note on each track, picks the earliest one already within
        // EnterForwardLength and spawns only that one, so notes due together enter on consecutive
        // frames.
        NoteEntitySheath theEnter = null;
        for (int track = 1; track < 9; track++)
        {
            if (enterIndex[track] < noteByTrack[track].Count && GetDistance(noteByTrack[track][enterIndex[track]].InsertTime) < EnterForwardLength)
            {
                if (theEnter == null || noteByTrack[track][enterIndex[track]].InsertTime < theEnter.InsertTime)
                {
                    theEnter = noteByTrack[track][enterIndex[track]];
                }
            }
        }
        if (theEnter != null)
        {
            // The index moves on before spawning; beat lines are spawned without storing a script,
            // so their Knock still answers true.
            enterIndex[theEnter.Track]++;
            switch (theEnter.Type)
            {
                case BMSLib.NoteEntity.NoteType.BeatLine:
                    noteFactory.EnterBeatLine(theEnter.noteEntity as BeatLine);
                    break;
                case BMSLib.NoteEntity.NoteType.Note:
                    theEnter.noteEntityScript = noteFactory.EnterNote(theEnter.noteEntity as Note);
                    break;
                case BMSLib.NoteEntity.NoteType.LongNote:
                    theEnter.noteEntityScript = noteFactory.EnterLongNote(theEnter.noteEntity as LongNote);
                    break;
            }
        }
    }

    public void AddTouch(TouchButtonClass.FingerTouch fingerTouch)
    {
        // A touch on the left half of the screen judges tracks 1 to 4, the right half tracks 5 to
        // 8. Already knocked notes are skipped by advancing knockIndex, and the earliest remaining
        // note is judged at PlayTicks plus JudgeCompensate.
        NoteEntitySheath theKnock = null;
        int k = 1;
        if (fingerTouch.touch.position.x >= Screen.currentResolution.width / 2)
        {
            k = 5;
        }
        for (int j = k; j < k + 4; j++)
        {
            while (knockIndex[j] < noteByTrack[j].Count && noteByTrack[j][knockIndex[j]].Knocked)
            {
                knockIndex[j]++;
            }
            if (knockIndex[j] < noteByTrack[j].Count)
            {
                if (theKnock == null || noteByTrack[j][knockIndex[j]].InsertTime < theKnock.InsertTime)
                {
                    theKnock = noteByTrack[j][knockIndex[j]];
                }
            }
        }
        if (theKnock != null)
        {
            theKnock.Knock(PlayTicks + JudgeCompensate);
        }
    }

    public void AddButton(int track)
    {
    }
    private float lastDt;
    private void KartunPatchV1()
    {
        // A frame much shorter than the previous one (under one eighth) is taken as recovery from
        // a stall, and the playing BGM is restarted at PlayTicks minus bgmStartTime in
        // milliseconds; for example, after a 0.2 s frame, a 0.016 s frame is below 0.025 s and
        // triggers it.
        if (Time.deltaTime < lastDt / 8)
        {
            if(!string.IsNullOrEmpty(bgmAudioSourceCri.cueName) && bgmAudioSourceCri.status == CriAtomSource.Status.Playing)
            {
                bgmAudioSourceCri.Stop();
                bgmAudioSourceCri.startTime = (int)((PlayTicks - bgmStartTime) / 10000L);
                bgmAudioSourceCri.Play();
            }
            if (Application.platform != RuntimePlatform.WindowsEditor)
            {
                UnityEngine.Debug.Log("卡顿");
            }
        }
        lastDt = Time.deltaTime;
    }

    internal string GetJudgeGradeAnimStateName(int judgeGrade)
    {
        // Judge grades 0 to 4 map to animator state names; any other grade maps to "Default
        // State".
        string anim = "Default State";
        switch (judgeGrade)
        {
            case 0: anim = "EX State"; break;
            case 1: anim = "Exact State"; break;
            case 2: anim = "Great State"; break;
            case 3: anim = "Right State"; break;
            case 4: anim = "Miss State"; break;
        }
        return anim;
    }

    #region 
    public bool PlayWAVById(string wavId)
    {
        // The lookup is by cue name, the dictionary's values, not by chart id. The BGM cue plays
        // on its own source from the start and records bgmStartTime for later resyncs. The method
        // returns false on every path.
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

    public void PlayNoteHitEffectSound(float volume)
    {
        hitEffectAudioSourceCri.volume = volume;
        hitEffectAudioSourceCri.Play("common_note");
    }

    public void PlayLongNoteSubHitEffectSound(float volume)
    {
        // Sub points of long notes play 0.2 louder than the given volume.
        hitEffectAudioSourceCri.volume = volume + 0.2f;
        hitEffectAudioSourceCri.Play("control_points");
    }
    #endregion
    #region Methods
    public float GetDistance(long insertTime)
    {
        // Walks the pending speed changes that fall before insertTime, adding each segment's ticks
        // times the speed in force, then the rest at the last speed. For example, with SpeedL
        // 0.0003 and no changes, a note 10,000,000 ticks ahead lies at -170 + 3000 = 2830.
        float f = DeadLine;
        long pass = PlayTicks;
        float speedNow = SpeedL;
        for (int i = speedChangerIndex; i < speedChangerList.Count; i++)
        {
            if (insertTime < speedChangerList[i].InsertTime) break;
            f += (speedChangerList[i].InsertTime - pass) * speedNow;
            pass = speedChangerList[i].InsertTime;
            speedNow = defaultSpeedL * speedChangerList[i].Changer;
        }
        f += (insertTime - pass) * speedNow;
        return f;
    }

    public float GetSpeedL(long insertTime)
    {
        // Returns the speed that will be in force at insertTime, starting from the current speed
        // and overriding it with each pending change whose time has been reached.
        float f = SpeedL;
        for (int i = speedChangerIndex; i < speedChangerList.Count; i++)
        {
            if (insertTime < speedChangerList[i].InsertTime) break;
            f = defaultSpeedL * speedChangerList[i].Changer;
        }
        return f;
    }

    public long GetBeatTimeL(long insertTime)
    {
        // Scans every BPM change from the beginning, not just pending ones; 600,000,000 / BPM is
        // 60 seconds in ticks divided by BPM, so 120 BPM gives 5,000,000. Before the first change
        // the current BeatTimeL is returned.
        long l = BeatTimeL;
        for (int i = 0; i < bpmChangerList.Count; i++)
        {
            if (bpmChangerList[i].InsertTime <= insertTime)
            {
                l = (long)(600000000f / bpmChangerList[i].Bpm);
            }
            else
                break;
        }
        return l;
    }

    #endregion

    #region ButtonMethods

    public void PlayPause()
    {
        // The guard keeps pause from acting before the pause button fades in, while already
        // paused, or once song end has disabled the button.
        if (!pauseButton.enabled) return;

        enabled = false;

        // Time.timeScale 0 also freezes Time.deltaTime, and disabling the component stops Update,
        // so PlayTicks holds still. StopAllCoroutines also stops any pending fade-in.
        Time.timeScale = 0;

        StopAllCoroutines();
        start = false;
        pauseButton.enabled = false;
        pauseButtonImage.color = Color.clear;
        pauseBgImage.gameObject.SetActive(true);

        audioSourceCri.Pause(true);
        // The BGM is stopped rather than paused; PlayResume restarts it from the offset derived
        // from PlayTicks.
        bgmAudioSourceCri.Stop();

        if (metronomePeopleScript)
        {
            metronomePeopleScript.Pause();
        }
       
    }

    public void PlayResume()
    {
        enabled = true;
        Time.timeScale = 1;
        // The pause button becomes usable again only after two seconds plus a one-second fade.
        StartCoroutine(DimingInPauseButton(2f, 1f));

        selectedSongBgRenderer.enabled = false;
        selectedSongBgRenderer.color = Color.clear;
        pauseButton.enabled = false;
        pauseButton.image.color = Color.clear;
        pauseBgImage.gameObject.SetActive(false);

        start = true;
        SpeedChanged = true;
        // Raises SpeedChanged for the same three-frame window used by speed changes in Update.
        speedTree = -2;
        audioSourceCri.Pause(false);
        // Milliseconds since the BGM started, derived from the frozen song clock, so sound and
        // notes line up again.
        bgmAudioSourceCri.startTime = (int)((PlayTicks - bgmStartTime) / 10000L);
        bgmAudioSourceCri.Play();

        if (metronomePeopleScript)
        {
            metronomePeopleScript.Resume();
        }
        
    }

    public void Restart()
    {

        // Reloads the active scene without saving a result.
        StartCoroutine(WaitingToNextScene(SceneManager.GetActiveScene().name, false));
    }

    public void BackToSelectScene()
    {
        // The song package object is renamed before returning to song select.
        if (songInfoCore != null) songInfoCore.gameObject.name = "BackFromSettlement";
        StartCoroutine(WaitingToNextScene("SelectSongScene", false));
    }

    #endregion

    #region CoroutineMethods
    IEnumerator WaitingToNextScene(string sceneName, bool isSongOver)
    {
        // Clears the effect material and restores timeScale, since this can be reached from the
        // pause menu with timeScale 0, where scaled waits would never end.
        ReverseMat.SetFloat("_OffsetX", 0);
        ReverseMat.SetFloat("_OffsetY", 0);
        ReverseMat.SetFloat("_RevValue", 0);
        Time.timeScale = 1;
        if (isSongOver)
        {
            songOver = true;
            UnityEngine.Debug.Log("SongOvering songPlayer.PlayTicks = " + PlayTicks);
            pauseButton.enabled = false;
            pauseBgImage.gameObject.SetActive(false);
            if(metronomePeopleScript)
            {
                metronomePeopleScript.SongOver();
            }
            float timeShift = 0f;
            float pauseImageOverTime = 1f;
            // The pause button fades out over one second. A reverse-colour value under 0.5 snaps
            // to 0, otherwise it fades down with the button, and the scene then holds for four
            // seconds.
            while (timeShift < pauseImageOverTime)
            {
                float progress = timeShift / pauseImageOverTime;
                pauseButtonImage.color = new Color(1f, 1f, 1f, 1f - progress);
                if (ReverseMat.GetFloat("_RevValue") < 0.5f)
                {
                    ReverseMat.SetFloat("_RevValue", 0f);
                }
                else
                {
                    ReverseMat.SetFloat("_RevValue", 1f - progress);
                }
                yield return 0;
                timeShift += Time.deltaTime;
            }
            pauseButton.gameObject.SetActive(false);
            yield return new WaitForSeconds(4f);
        }
        // The song-select background fades in over 1.7 s after a song end, otherwise 1 s, while
        // saturation drops to 0; colour correction is enabled only at the end of an "in"
        // difficulty song.
        float bgTime = isSongOver ? 1.7f : 1f;
        colorCorrectionCurves.enabled = (songInfoCore != null && songInfoCore.hardMode == "in" && isSongOver);
        for (int i = 0; i < pauseButtons.Length; i++)
        {
            pauseButtons[i].enabled = false;
        }
        selectedSongBgRenderer.enabled = true;
        float timeShift2 = 0f;

        while (timeShift2 < bgTime)
        {
            float progress = timeShift2 / bgTime;
            pauseBgImage.color = new Color(1f, 1f, 1f, 1f - progress);
            selectedSongBgRenderer.color = new Color(1f, 1f, 1f, progress);
            colorCorrectionCurves.saturation = 1f - progress;
            yield return 0;
            timeShift2 += Time.deltaTime;
        }
        pauseBgImage.color = Color.clear;
        selectedSongBgRenderer.color = Color.white;
        colorCorrectionCurves.saturation = 0;
        yield return StartCoroutine(WaitingClean(2f, isSongOver));
        // The song's asset bundle is unloaded only after a finished song; the cue sheet is removed
        // on every exit.
        if (songAssetBundle && isSongOver)
        {
            AssetBundleManager.UnloadAssetBundleAtPath(assetBundlePath);
        }
        CriAtom.RemoveCueSheet(cueSheetName);
        SceneManager.LoadScene(sceneName);
    }

    IEnumerator WaitingClean(float leastTime, bool withSave)
    {
        // Clearing start halts Update. The result is stored only after a finished song, and the
        // sync number is saved only for a new record.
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
        // Measured in real time so the transition lasts at least leastTime seconds, including the
        // time spent unloading.
        float remanentTime = leastTime - (Time.realtimeSinceStartup - startTime);
        if (remanentTime > 0)
        {
            yield return new WaitForSeconds(remanentTime);
        }
    }
    void OnApplicationPause(bool pauseStatus)
    {
        // Losing focus or being suspended pauses play outside the Windows editor; PlayPause's own
        // guard still applies.
        if (pauseStatus && Application.platform != RuntimePlatform.WindowsEditor)
        {
            PlayPause();
        }
    }
    void OnApplicationFocus( bool focusStatus)
    {
        if (!focusStatus && Application.platform != RuntimePlatform.WindowsEditor)
        {
            PlayPause();
        }
        UnityEngine.Debug.Log("OnApplicationFocus focusStatus = " + focusStatus);
    }
    void OnApplicationQuit()
    {
        UnityEngine.Debug.Log("OnApplicationQuit");
    }
    #endregion


}
