/*
 * Runs one play session of a rhythm chart. Awake reads the chosen song's settings, loads a
 * tab-separated chart text and a CRI cue sheet, and sorts the chart lines into per-track note
 * lists, speed and BPM change lists, key-sound notes and visual effects. Time is kept in PlayTicks
 * at 10,000,000 per second, and Update advances it from Time.deltaTime. Each frame, Update fires
 * due key sounds, applies pending speed and BPM changes, hands at most one approaching note to the
 * note factory, and polls touches, which come back through AddTouch to knock the earliest open
 * note on that half of the screen. The start flag gates play: it turns on once FinishPrepare is
 * set, and turns off on pause and in the exit coroutine, which saves the result and loads the next
 * scene.
 */
using System.Collections;
using System.Collections.Generic;
using BMSLib;
using CriMana;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Serialization;
using Stopwatch = System.Diagnostics.Stopwatch;



public class UIG_SongPlayer : MonoBehaviour, IBMSPlayer, TouchButtonClass.ITouchResponse
{
    /// <summary>
    /// Its _OffsetX, _OffsetY and _RevValue are driven by effect events, and WaitingToNextScene
    /// zeroes all three before leaving the scene.
    /// </summary>
    public Material ReverseMat;
    public UnityStandardAssets.ImageEffects.ColorCorrectionCurves colorCorrectionCurves;

    public UIG_JudgeMessageScript judgeMessageScript;

    public UIG_JudgeLineScript judgeLineScript;

    public UIG_ComboScript comboScript;

    public UIG_NoteFactory noteFactory;

    public UIG_MovieController movieController;

    public UIG_WeatherController weatherController;

    private MetronomePeopleScript metronomePeopleScript;

    internal SongInfoCore songInfoCore;

    private string cueSheetName;

    /// <summary>
    /// Horizontal position per track. Index 0 is a placeholder so tracks 1 to 4 (negative x) and 5
    /// to 8 (positive x) index directly, matching the halves AddTouch uses.
    /// </summary>
    internal float[] TrackX { get; private set; }

    internal float DeadLine
    {
        // GetDistance starts from this value, so a note is at -170 exactly when PlayTicks reaches
        // its time, and later notes have larger values.
        get { return -170.0f; }
    }

    /// <summary>
    /// Tick offset added to most chart times while parsing. Awake sets -10000 plus 1000 per step of
    /// the DisplayAdjustment preference, so a preference of 3 gives -7000.
    /// </summary>
    internal long DisplayAdjustment { get; private set; }

    /// <summary>
    /// Tick offset added to PlayTicks when a touch knocks a note. Awake sets -430000 minus 10000
    /// per preference step, so a preference of 5 gives -480000, which is 48 ms earlier.
    /// </summary>
    internal long JudgeCompensate { get; private set; }

    // Musical Score Analysing Variable

    public float BPM { get; private set; }

    /// <summary>
    /// Seconds per beat, 60 / BPM. At 120 BPM this is 0.5 s, and BeatTimeL below is 5,000,000
    /// ticks.
    /// </summary>
    public float BeatTime { get; private set; }

    public long BeatTimeL { get; private set; }

    public int SubBeatNumber { get; private set; }

    /// <summary>
    /// Song clock in ticks of 1/10,000,000 s. It starts at -10,000,000, giving one second before
    /// chart time zero, and only Update advances it, and only while start is true.
    /// </summary>
    public long PlayTicks { get; private set; }

    /// <summary>
    /// Gates Update. It is false until preparation finishes, while paused, and from the moment
    /// WaitingClean begins.
    /// </summary>
    private bool start;

    internal bool FinishPrepare { get; set; }

    /// <summary>
    /// Tick at which Update starts the settlement transition: the song length in seconds times
    /// 10,000,000.
    /// </summary>
    private float songOverTime;

    internal bool MissVibrate { get; private set; }

    /// <summary>
    /// Set on the first step of WaitingToNextScene so Update starts the settlement coroutine only
    /// once.
    /// </summary>
    private bool songOver;

    /// <summary>
    /// Key sounds that play by time alone, in chart order. playI is the cursor into this list.
    /// </summary>
    private List<MusicNote> musicNotes = new List<MusicNote>();

    /// <summary>
    /// Maps chart sound names to cue names. Only cues with a positive length are added.
    /// </summary>
    private Dictionary<string, string> wavFileNames = new Dictionary<string, string>();

    /// <summary>
    /// Raised on a scroll speed change or a resume. Update lowers it again a few frames later
    /// through speedTree.
    /// </summary>
    public bool SpeedChanged { get; private set; }

    public float SpeedL { get; private set; }

    public float SpeedF { get; private set; }

    /// <summary>
    /// Frame counter for SpeedChanged. It is set to -2 on a change and incremented by each Update.
    /// </summary>
    private int speedTree = 0;

    /// <summary>
    /// Base speed that every SpeedChange multiplier scales, so multipliers replace one another
    /// instead of compounding.
    /// </summary>
    private float defaultSpeedL;

    private List<SpeedChanger> speedChangerList = new List<SpeedChanger>();

    // Bpm Changer
    private List<BPMChanger> bpmChangerList = new List<BPMChanger>();

    /// <summary>
    /// Cursors into the change lists. Entries before a cursor have been applied, and each list is
    /// consumed front to back, so the chart lines must be in time order.
    /// </summary>
    private int speedChangerIndex, bpmChangerIndex;


    // Sound
    private string bgmId;
    /// <summary>
    /// Longest cue length divided by 1000. It sets the song end only when there is no song info.
    /// </summary>
    private long bgmLength;
    /// <summary>
    /// PlayTicks at the moment the BGM cue started. Its difference to PlayTicks, divided by 10000,
    /// gives the millisecond offset used to restart the BGM after a stall or a resume.
    /// </summary>
    private long bgmStartTime;
    /// <summary>
    /// Three separate sources, so the BGM can be stopped and restarted at an offset without
    /// touching key sounds or hit effects.
    /// </summary>
    private CriAtomSource bgmAudioSourceCri;
    private CriAtomSource audioSourceCri;
    private CriAtomSource hitEffectAudioSourceCri;
    public HitEffectMode HitEffectSetting { get; private set; }

    /// <summary>
    /// Frame time of the previous Update, which KartunPatchV1 compares against.
    /// </summary>
    private float lastDt;
    private int playI;

    /// <summary>
    /// Used both to fetch the song asset bundle and to unload it at song end.
    /// </summary>
    private string assetBundlePath;
    private AssetBundle songAssetBundle;

    //Note Generator

    internal float EnterForwardLength
    {
        // A note is handed to the note factory once GetDistance for its time drops below 7500. At
        // the default speed of 0.0005 per tick, that is (7500 + 170) / 0.0005 = 15,340,000 ticks,
        // about 1.53 s, before its time.
        get { return 7500f; }
    }

    /// <summary>
    /// Pairs a parsed chart entity with the script the note factory creates when the entity enters.
    /// Before entry the script is null, so a touch on a note that has not entered knocks nothing.
    /// </summary>
    internal class NoteEntitySheath
    {
        internal NoteEntity noteEntity;

        private bool isBeatLine;

        internal INoteEntityScript noteEntityScript;

        internal NoteEntitySheath(NoteEntity noteEntity)
        {
            this.noteEntity = noteEntity;
            // Beat lines never get a script, so their type is cached to let Knock report success
            // without one.
            isBeatLine = noteEntity.Type == NoteEntity.NoteType.BeatLine;
        }

        internal long InsertTime
        {
            get { return noteEntity.InsertTime; }
        }

        internal int Track
        {
            get { return noteEntity.Track; }
        }

        internal NoteEntity.NoteType Type
        {
            get { return noteEntity.Type; }
        }

        internal bool Knocked
        {
            get { return noteEntity.Knocked; }
        }

        /// <summary>
        /// Returns true for a beat line without doing anything, false for a note that has not
        /// entered yet, and otherwise the note script's result for the given tick.
        /// </summary>
        internal bool Knock(long knockTime)
        {
            if (isBeatLine)
            {
                return true;
            }
            if (noteEntityScript == null)
            {
                return false;
            }

            return noteEntityScript.Knock(knockTime);
        }

        internal string ToStringKnock()
        {
            return noteEntity.ToStringKnock();
        }
    }

    /// <summary>
    /// Chart entities per track in file order. Index 0 is unused so tracks 1 to 8 index directly.
    /// </summary>
    private List<NoteEntitySheath>[] noteByTrack = new List<NoteEntitySheath>[9];
    /// <summary>
    /// enterIndex points, per track, at the next entity to hand to the note factory. knockIndex
    /// points at the first entity AddTouch has not yet seen knocked.
    /// </summary>
    private int[] enterIndex = new int[9], knockIndex = new int[9];


    public UnityEngine.UI.Button pauseButton;
    private UnityEngine.UI.Image pauseButtonImage;

    public Button[] pauseButtons;

    public Image pauseBgImage;

    public Sprite pauseBgPadSprite;

    public SpriteRenderer selectedSongBgRenderer;

    public CriManaMovieController enterMoviePlayer;

    public SpriteRenderer enterMovieRenderer;

    public Shader enterMovieShader;

    public SpriteRenderer whiteBgRenderer;

    public Material colorMaterial;

    internal Color songColor;

    public SpriteRenderer ShowBg;

    public GlowEffect glowEffect;

    /// <summary>
    /// Sets up the screen-ratio layout, player preferences, chart parsing, audio sources and the
    /// clock, then starts PrepareingToStart. It returns early, leaving start false, when the song
    /// is not purchased or when the chart or cue sheet is missing.
    /// </summary>
    void Awake()
    {
        Resources.UnloadUnusedAssets();

        Debug.Log("Stopwatch.Frequency = " + Stopwatch.Frequency +
                  "\nSystemInfo.operatingSystem = " + SystemInfo.operatingSystem);

        TrackX = new float[] { 0f, -280f, -208, -135, -62, 62, 135, 208, 280 };


        string songName = string.Empty;
        string songHardMode = string.Empty;


        // Last parsed LongNote. Each LongNoteSub line is attached to it, so a LongNote line must
        // come before its sub lines.
        LongNote longNote = null;
        for (int i = 0; i < 9; i++)
        {
            noteByTrack[i] = new List<NoteEntitySheath>();
        }

        // Four sub-beats per beat unless the chart has a SubBeatNumber line.
        SubBeatNumber = 4;

        // Played only when no SongInfoPackageScript with song info is found. Otherwise both values
        // are replaced from songInfoCore below.
        songName = "keepYourPassion";
        songHardMode = "hard";

        //Find In Scene
        {
            selectedSongBgRenderer.transform.localScale = new Vector3(134.85f, 134.85f, 1f);
            // Adapts the camera, background scale, pause art and movie player placement to the
            // screen ratio class. Ratios without a case keep the 134.85 scale set just above.
            switch (CameraAdapter.GetRatioTypeWithRegular())
            {
                case CameraAdapter.ScreenRatioType.IPad_43:
                    Camera.main.fieldOfView = 51.8f; //拟合 IPad
                    selectedSongBgRenderer.transform.localScale = new Vector3(178.64f, 178.64f, 1f);

                    pauseBgImage.sprite = pauseBgPadSprite;
                    pauseBgImage.rectTransform.sizeDelta = new Vector2(960f, 720f);
                    for (int i = 0; i < movieController.bgMoviePlayers.Length; i++)
                    {
                        movieController.bgMoviePlayers[i].transform.localPosition =
                            new Vector3(0, 1135, 9400);
                    }

                    break;
                case CameraAdapter.ScreenRatioType.IPhone4_32:
                    Camera.main.fieldOfView = 46.7f; //拟合 iPhone4 3:2
                    selectedSongBgRenderer.transform.localScale = new Vector3(158.45f, 158.45f, 1f);

                    pauseBgImage.sprite = pauseBgPadSprite;
                    pauseBgImage.rectTransform.sizeDelta = new Vector2(960f, 720f);
                    for (int i = 0; i < movieController.bgMoviePlayers.Length; i++)
                    {
                        movieController.bgMoviePlayers[i].transform.localPosition =
                            new Vector3(0f, 625, 9400);
                    }

                    break;
                case CameraAdapter.ScreenRatioType.MIX_189:
                    selectedSongBgRenderer.transform.localScale = new Vector3(151.7f, 151.7f, 1f);
                    for (int i = 0; i < movieController.bgMoviePlayers.Length; i++)
                    {
                        // This is a relative offset from the players' scene position, unlike the
                        // absolute positions set in the two cases above.
                        movieController.bgMoviePlayers[i].transform.localPosition -= new Vector3(0, 430, 0);
                        movieController.bgMoviePlayers[i].transform.localScale =
                            new Vector3(-1368f, 0f, -770);
                    }

                    pauseButton.transform.parent.GetComponent<CanvasScaler>().screenMatchMode
                        = CanvasScaler.ScreenMatchMode.Shrink;
                    pauseButton.transform.localScale = pauseButton.transform.localScale * 1.4f;
                    break;
                case CameraAdapter.ScreenRatioType.IPhoneX_199:
                    selectedSongBgRenderer.transform.localScale = new Vector3(164.26f, 164.26f, 1f);
                    for (int i = 0; i < movieController.bgMoviePlayers.Length; i++)
                    {
                        movieController.bgMoviePlayers[i].transform.localPosition -= new Vector3(0, 750, 0);
                        movieController.bgMoviePlayers[i].transform.localScale =
                            new Vector3(-1483f, 0f, -834);
                    }

                    pauseButton.transform.parent.GetComponent<CanvasScaler>().screenMatchMode
                        = CanvasScaler.ScreenMatchMode.Shrink;
                    pauseButton.transform.localScale = pauseButton.transform.localScale * 1.6f;

                    metronomePeopleScript = FindObjectOfType<MetronomePeopleScript>();
                    if (metronomePeopleScript)
                    {
                        metronomePeopleScript.GetComponent<RectTransform>().anchoredPosition = new Vector2(-375f, 20f);
                    }

                    break;
                case CameraAdapter.ScreenRatioType.IPad_20_9:
                    selectedSongBgRenderer.transform.localScale = new Vector3(171.8f, 171.8f, 1f);
                    for (int i = 0; i < movieController.bgMoviePlayers.Length; i++)
                    {
                        movieController.bgMoviePlayers[i].transform.localScale =
                            new Vector3(-1861f, 0f, -686);
                    }

                    pauseButton.transform.parent.GetComponent<CanvasScaler>().screenMatchMode
                        = CanvasScaler.ScreenMatchMode.Shrink;

                    metronomePeopleScript = FindObjectOfType<MetronomePeopleScript>();
                    if (metronomePeopleScript)
                    {
                        metronomePeopleScript.GetComponent<RectTransform>().anchoredPosition = new Vector2(-375f, 20f);
                    }

                    break;
                case CameraAdapter.ScreenRatioType.Quan:
                    selectedSongBgRenderer.transform.localScale = new Vector3(209f, 209f, 1f);
                    for (int i = 0; i < movieController.bgMoviePlayers.Length; i++)
                    {
                        movieController.bgMoviePlayers[i].transform.localScale =
                            new Vector3(-1861f, 0f, -686);
                    }

                    pauseButton.transform.parent.GetComponent<CanvasScaler>().screenMatchMode
                        = CanvasScaler.ScreenMatchMode.Shrink;

                    metronomePeopleScript = FindObjectOfType<MetronomePeopleScript>();
                    if (metronomePeopleScript)
                    {
                        metronomePeopleScript.GetComponent<RectTransform>().anchoredPosition = new Vector2(-375f, 20f);
                    }

                    break;
            }

            // The pause button starts invisible and non-interactive. DimingInPauseButton fades it
            // in, and PlayPause ignores calls until then.
            pauseButton.enabled = false;
            pauseButtonImage = pauseButton.image;
            pauseButtonImage.color = Color.clear;
            pauseBgImage.gameObject.SetActive(false);

            string tempAdvSetting = PlayerPrefs.GetString("AdvSceneSettingString", "\n");
            var settings = tempAdvSetting.Split('\n');
            HitEffectSetting = HitEffectMode.Auto;

            {
                // Base offsets that apply even without a song package. The preferences below are
                // added on top.
                DisplayAdjustment = -10000;
                JudgeCompensate = -430000;

                // Song data comes from a SongInfoPackageScript found in the scene. Without one,
                // the hard-coded song above plays with default settings.
                var s = FindObjectOfType<SongInfoPackageScript>();
                if (s != null)
                {
                    s.bgRenderer.gameObject.SetActive(false);
                    if (s.songInfoCore != null)
                    {
                        songInfoCore = s.songInfoCore;
                        songInfoCore.gameObject = s.gameObject;
                        songName = songInfoCore.bmsCoreName;
                        songHardMode = songInfoCore.hardMode;
                        // SpeedStall is scaled to distance per tick. A non-positive result falls
                        // back to 0.0005 later in Awake.
                        SpeedL = songInfoCore.SpeedStall / 20000f;
                        HitEffectSetting = (HitEffectMode) PlayerPrefs.GetInt("SoundHelper", 0);
                        DisplayAdjustment += PlayerPrefs.GetInt("DisplayAdjustment", 0) * 1000;
                        JudgeCompensate += PlayerPrefs.GetInt("JudgeCompensate", 0) * -10000;
                        // Without a purchase record, the player leaves for the select scene and
                        // skips all loading.
                        if (!UserMemory.HasPurchaseId(songInfoCore.ProductId))
                        {
                            Debug.LogWarning("存档中没有购买记录 " + songInfoCore.ProductId);
                            BackToSelectScene();
                            return;
                        }

                        var bg = s.songInfoCore.LoadSongBgImmediately();
                        selectedSongBgRenderer.sprite = bg;
                        selectedSongBgRenderer.enabled = true;

                        // Random tint from the movie controller's palette. It is used for both the
                        // color material and the entering movie.
                        songColor = movieController.colors[UnityEngine.Random.Range(0, movieController.colors.Length)];
                        colorMaterial.SetColor("MidtoneColor", songColor);
                        enterMoviePlayer.player.SetShaderDispatchCallback(ShaderDispatchFunction);
                        enterMovieRenderer.sprite = bg;
                        enterMovieRenderer.enabled = true;
                        enterMovieRenderer.color = Color.clear;


                        whiteBgRenderer.enabled = true;
                        whiteBgRenderer.color = Color.white;
                    }
                }
            }
            // Any nonzero MissVibrate preference turns vibration on.
            MissVibrate = !(PlayerPrefs.GetInt("MissVibrate", 0) == 0);
        }

        // Judge counters and the touch handler are reset for each session, and TouchButtonClass
        // receives this player as its response target.
        JudgeGrade.Reset();
        TouchButtonClass.Reset(this);

        cueSheetName = "song_" + songName;
        string acbPath = cueSheetName + ".acb";

        // The chart is loaded from Resources as "<song>_<difficulty>_encrypt" and turned into text
        // by AssetBundleManager.GetBmsText.
        string assetBundleMusicNoteFilesPath = "Song/" + songName + "_ios/";
        string filenameMusicNote = songName + "_" + songHardMode;

        filenameMusicNote += "_encrypt";

        TextAsset textMusicNote =
            (TextAsset) Resources.Load(assetBundleMusicNoteFilesPath + filenameMusicNote);

        assetBundlePath = "/Song/song_" + songName + ".assetbundle";
        songAssetBundle = AssetBundleManager.GetAssetBundleAtPath(assetBundlePath);

        // When UseObb is true, the cue sheets and the entering movie are copied from streaming
        // assets into persistent data and loaded from there. EnteringEffect later points the movie
        // player at the same copied path.
        if (AssetBundleManager.UseObb())
        {
            string newPath = Application.persistentDataPath + "/SongAcb/enterSceneSound.acb";
            AssetBundleManager.CopyForObb(Application.streamingAssetsPath +
                                          "/enterSceneSound.acb", newPath);
            CriAtom.AddCueSheet("enterSceneSound", newPath, string.Empty);

            acbPath = Application.persistentDataPath + "/SongAcb/song_" + songName + ".acb";
            AssetBundleManager.CopyForObb(Application.streamingAssetsPath +
                                          "/" + cueSheetName + ".acb",
                acbPath);

            newPath = Application.persistentDataPath +
                      "/" + enterMoviePlayer.moviePath;
            AssetBundleManager.CopyForObb(Application.streamingAssetsPath +
                                          "/" + enterMoviePlayer.moviePath,
                newPath);

            string hitPath = Application.persistentDataPath + "/SongAcb/hitEffect.acb";
            AssetBundleManager.CopyForObb(Application.streamingAssetsPath +
                                          "/hitEffect.acb", hitPath);
            CriAtom.AddCueSheet("hitEffect", hitPath, string.Empty);
        }

        // The song cue sheet is registered under cueSheetName, which WaitingToNextScene removes
        // before changing scene.
        CriAtom.AddCueSheet(cueSheetName, acbPath, string.Empty);
        var cueSheet = CriAtom.GetCueSheet(cueSheetName);

        var textString = AssetBundleManager.GetBmsText(textMusicNote);

        // Both the chart text and the cue sheet's ACB are required. If either is missing, the
        // session is abandoned.
        if (textMusicNote == null || textString == null || cueSheet.acb == null)
        {
            Debug.LogError("未找到谱面\t" + filenameMusicNote);

            BackToSelectScene();
            return;
        }

        // Each chart line is a tab-separated record whose first field selects its kind. Lines with
        // fewer than two fields are skipped, and kinds not listed here fall through to the effect
        // checks below.
        var lines = textString.Split('\n');
        foreach (var line in lines)
        {
            var param = line.Split('\t');
            if (param.Length < 2)
                continue;
            var mode = param[0];
            if (mode.Equals("BPM"))
            {
                // Parsed with the invariant culture so a decimal point reads the same under any
                // device locale.
                BPM = float.Parse(param[1], System.Globalization.CultureInfo.InvariantCulture);
                BeatTime = 60f / BPM;
                BeatTimeL = (long) (BeatTime * 10000000f);
                Debug.Log("BPM = " + BPM + "\t\tBeatTime = " + BeatTime);
                movieController.AnalyseBmsAddNote(0L);
            }
            else if (mode.Equals("WAV"))
            {
                var noteName = param[1];

                var shortName = param[2];

                CriAtomEx.CueInfo cueInfo = new CriAtomEx.CueInfo();
                cueSheet.acb.GetCueInfo(shortName, out cueInfo);

                // Cues with a non-positive length are ignored, so notes naming them get no sound.
                // The longest cue becomes the BGM. For example, a length of 180000 gives bgmLength
                // 180 and, without song info, a song end at 1,800,000,000 ticks.
                long wwwLength = cueInfo.length;
                if (wwwLength > 0)
                {
                    wavFileNames.Add(noteName, shortName);
                    if (string.IsNullOrEmpty(bgmId) ||
                        wwwLength / 1000L > bgmLength) //To Note Here Means Base of bgm length, better choose song bg music
                    {
                        bgmId = shortName;
                        bgmLength = wwwLength / 1000L;
                    }
                }
            }
            else if (mode.Equals("BeatLine"))
            {
                long insertTime = long.Parse(param[1]) + DisplayAdjustment;
                // Beat lines are spread over tracks 1 to 8 by taking the raw track modulo 8 plus
                // 1, so 8 maps to 1 and 3 maps to 4.
                int track = (int.Parse(param[2])) % 8 + 1;
                long holdTime = insertTime;
                if (param.Length > 4)
                {
                    holdTime = long.Parse(param[4]) + DisplayAdjustment;
                }
                else
                {
                    // Without an explicit end, a beat line lasts SubBeatNumber beats at the
                    // current BeatTimeL, so BPM and SubBeatNumber lines must come first. At 120
                    // BPM with 4 sub-beats, that span is 20,000,000 ticks.
                    holdTime = insertTime + BeatTimeL * SubBeatNumber + DisplayAdjustment;
                }
                noteByTrack[track].Add(new NoteEntitySheath(new BeatLine(
                    insertTime,
                    track,
                    param[3], holdTime, this)));
            }
            else if (mode.Equals("SpeedChange"))
            {
                // Each speed change holds a multiplier that Update, GetDistance and GetSpeedL
                // apply to defaultSpeedL.
                long insertTime = long.Parse(param[1]) + DisplayAdjustment;
                float speedChanger = float.Parse(param[2], System.Globalization.CultureInfo.InvariantCulture);
                speedChangerList.Add(new SpeedChanger(insertTime, speedChanger));
            }
            else if (mode.Equals("BPMChanger"))
            {
                long insertTime = long.Parse(param[1]) + DisplayAdjustment;
                float bpm = float.Parse(param[2], System.Globalization.CultureInfo.InvariantCulture);
                bpmChangerList.Add(new BPMChanger(insertTime, bpm));
            }
            else if (mode.Equals("MusicNote"))
            {
                long insertTime = long.Parse(param[1]);
                string noteName = param[3];
                // Key sounds that name an unregistered cue are dropped here instead of being
                // stored with an empty name.
                if (wavFileNames.ContainsKey(noteName))
                {
                    var musicNote = new MusicNote(insertTime, int.Parse(param[2]), wavFileNames[noteName], this);
                    musicNotes.Add(musicNote);
                }
            }
            else if (mode.Equals("Note"))
            {
                long insertTime = long.Parse(param[1]) + DisplayAdjustment;
                int track = int.Parse(param[2]);
                string noteName = param[3];
                // A note whose sound name is not registered keeps an empty name and is still
                // placed on its track.
                noteName = wavFileNames.ContainsKey(noteName) ? wavFileNames[noteName] : string.Empty;
                Note note = new Note(insertTime, track, noteName, this);
                noteByTrack[track].Add(new NoteEntitySheath(note));
                movieController.AnalyseBmsAddNote(insertTime);
            }
            else if (mode.Equals("LongNote"))
            {
                long insertTime = long.Parse(param[1]) + DisplayAdjustment;
                int track = int.Parse(param[2]);
                string noteName = param[3];
                long holdTime = long.Parse(param[4]) + DisplayAdjustment;
                noteName = wavFileNames.ContainsKey(noteName) ? wavFileNames[noteName] : string.Empty;
                LongNote lnote = new LongNote(insertTime, track, noteName, holdTime, this);
                noteByTrack[track].Add(new NoteEntitySheath(lnote));
                longNote = lnote;
                // Both ends of a long note are passed to the movie controller.
                movieController.AnalyseBmsAddNote(insertTime);
                movieController.AnalyseBmsAddNote(holdTime);
            }
            else if (mode.Equals("LongNoteSub"))
            {
                long insertTime = long.Parse(param[1]) + DisplayAdjustment;
                int track = int.Parse(param[2]);
                string noteName = param[3];
                long pairHoldTime = long.Parse(param[4]) + DisplayAdjustment;
                int subTrack = int.Parse(param[5]);
                noteName = wavFileNames.ContainsKey(noteName) ? wavFileNames[noteName] : string.Empty;
                // Attached to the most recent LongNote line, with its own track, time and paired
                // hold time.
                longNote.AddSub(insertTime, track, noteName, pairHoldTime, subTrack);
                movieController.AnalyseBmsAddNote(insertTime);
            }
            else if (mode.Equals("NoteFactoryPrepare"))
            {
                int regularNoteCount = int.Parse(param[1]);
                int longNoteCount = int.Parse(param[2]);
                int controlPointCount = int.Parse(param[3]);
                // The counts of regular notes, long notes and control points are passed to the
                // note factory as they appear in the chart.
                noteFactory.NoteFactoryPrepare(regularNoteCount, longNoteCount, controlPointCount);
            }
            else if (mode.Equals("SubBeatNumber"))
            {
                SubBeatNumber = int.Parse(param[1]);
            }

            // Visual effect lines are handled only when the second tab field of the first line of
            // the AdvSceneSettingString preference is "0". They are forwarded to the weather
            // controller together with the material or component they drive.
            string aes = PlayerPrefs.GetString("AdvSceneSettingString", "\n");
            string[] settings = aes.Split('\n');
            if (settings[0].Split('\t')[1] == "0")
            {
                if (mode.Equals("ReverseColor"))
                {
                    long insertTime = long.Parse(param[1]);
                    float maxOffset = float.Parse(param[2], System.Globalization.CultureInfo.InvariantCulture);
                    long reverseTime = long.Parse(param[3]);
                    weatherController.AddReverseColor(insertTime, maxOffset, reverseTime, ReverseMat);
                }
                else if (mode.Equals("MoveCamera"))
                {
                    long insertTime = long.Parse(param[1]);
                    string posY = param[2];
                    weatherController.AddMoveCamera(insertTime, posY, ReverseMat);
                }
                else if (mode.Equals("ChangeColor R"))
                {
                    long insertTime = long.Parse(param[1]);
                    string posY = param[2];
                    long reverseTime = long.Parse(param[3]);
                    weatherController.AddChangeColorR(insertTime, posY, reverseTime, glowEffect);
                }
                else if (mode.Equals("ChangeColor B"))
                {
                    long insertTime = long.Parse(param[1]);
                    string posY = param[2];
                    long reverseTime = long.Parse(param[3]);
                    weatherController.AddChangeColorB(insertTime, posY, reverseTime, glowEffect);
                }
                else if (mode.Equals("ChangeColor G"))
                {
                    long insertTime = long.Parse(param[1]);
                    string posY = param[2];
                    long reverseTime = long.Parse(param[3]);
                    weatherController.AddChangeColorG(insertTime, posY, reverseTime, glowEffect);
                }
                else if (mode.Equals("ShowBg"))
                {
                    long insertTime = long.Parse(param[1]);
                    string posY = param[2];
                    long reverseTime = long.Parse(param[3]);
                    weatherController.AddShowBg(insertTime, posY, reverseTime, ShowBg);
                }
            }
        }

        // All three sources are created at runtime with 3D positioning off.
        bgmAudioSourceCri = new GameObject("bgmSourceCri").AddComponent<CriAtomSource>();
        bgmAudioSourceCri.use3dPositioning = false;
        bgmAudioSourceCri.androidUseLowLatencyVoicePool = true;

        audioSourceCri = new GameObject("audioSourceCri").AddComponent<CriAtomSource>();
        audioSourceCri.use3dPositioning = false;
        audioSourceCri.androidUseLowLatencyVoicePool = true;

        hitEffectAudioSourceCri = new GameObject("hitEffectAudioSourceCri").AddComponent<CriAtomSource>();
        hitEffectAudioSourceCri.use3dPositioning = false;
        hitEffectAudioSourceCri.androidUseLowLatencyVoicePool = true;

        // The movie controller shares the same BPM change list object.
        movieController.bpmChangerList = bpmChangerList;

        // The metronome figure stays hidden until EnteringEffect shows it.
        metronomePeopleScript = FindObjectOfType<MetronomePeopleScript>();
        if (metronomePeopleScript)
        {
            metronomePeopleScript.gameObject.SetActive(false);
            metronomePeopleScript.songPlayer = this;
        }

        comboScript.metronomePeopleScript = metronomePeopleScript;

        // Song end in ticks: songInfoCore's length when present, otherwise the BGM cue length
        // found during parsing.
        songOverTime = 10000000f *
                       (songInfoCore != null
                           ? songInfoCore.songLength
                           : bgmLength);

        // Fallback speed when none came from song info. defaultSpeedL keeps this value as the base
        // for speed multipliers, and SpeedF holds the same speed per second.
        SpeedL = SpeedL > 0 ? SpeedL : 0.0005f;
        defaultSpeedL = SpeedL;
        SpeedF = SpeedL * 10000000f;
        Debug.Log("note move length after enter = " + EnterForwardLength);
        // One second of lead-in before chart time zero.
        PlayTicks = -10000000L;
        StartCoroutine(PrepareingToStart());
    }

    /// <summary>
    /// Waits frame by frame until FinishPrepare is true; this class only reads that flag. It then
    /// starts the clock, the weather effects, the entering effect, and the pause button fade-in
    /// five seconds later.
    /// </summary>
    private IEnumerator PrepareingToStart()
    {
        while (!FinishPrepare)
            yield return 0;

        enabled = true;
        start = true;
        weatherController.StartPlay();
        Debug.Log((songInfoCore != null ? songInfoCore.RealName : string.Empty) + " start play");

        StartCoroutine(EnteringEffect());
        StartCoroutine(DimingInPauseButton(5f, 1f));
    }

    void Start()
    {
    }

    /// <summary>
    /// Plays the enter sound, prepares and starts the entering movie, then after 0.45 s hides the
    /// song background, after 0.5 s more destroys the entering renderer and shows the metronome
    /// figure, and after 0.7 s fades the white background out.
    /// </summary>
    private IEnumerator EnteringEffect()
    {
        audioSourceCri.Play("UIG_enterSceneSound");

        enterMoviePlayer.player.Stop();

        if (AssetBundleManager.UseObb())
            enterMoviePlayer.player.SetFile(null,
                Application.persistentDataPath + "/" + enterMoviePlayer.moviePath);
        enterMoviePlayer.player.Prepare();
        Debug.Log("enterMovePlayer.moviePath = " + enterMoviePlayer.moviePath);

        // Waits frame by frame until the movie is Ready. The song clock is already running during
        // this wait.
        while (enterMoviePlayer.player.status != Player.Status.Ready)
            yield return 0;

        enterMoviePlayer.player.Start();
        // Two frames pass after Start before the tint is set on the movie material.
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        enterMoviePlayer.material.SetColor("MidtoneColor", songColor);
        yield return new WaitForSeconds(0.45f);
        selectedSongBgRenderer.enabled = false;

        yield return new WaitForSeconds(0.5f);
        enterMovieRenderer.enabled = false;
        Destroy(enterMovieRenderer.gameObject);

        selectedSongBgRenderer.gameObject.SetActive(false);
        if (metronomePeopleScript)
        {
            metronomePeopleScript.gameObject.SetActive(true);
        }

        yield return new WaitForSeconds(0.7f);

        // The white background fades from opaque to clear over 0.5 s of scaled time and is then
        // disabled.
        float time = 0.5f;


        float timeShift = 0f;
        while (timeShift < time)
        {
            float progress = timeShift / time;
            whiteBgRenderer.color = new Color(1f, 1f, 1f, 1f - progress);
            yield return 0;
            timeShift += Time.deltaTime;
        }


        whiteBgRenderer.enabled = false;
    }

    /// <summary>
    /// After waitTime seconds, raises the pause button's alpha from 0 to 1 over time seconds, then
    /// makes the button clickable. PlayPause stops this coroutine, so a pause during the fade
    /// leaves the button disabled until PlayResume starts a new fade.
    /// </summary>
    private IEnumerator DimingInPauseButton(float waitTime, float time)
    {
        yield return new WaitForSeconds(waitTime);


        float timeShift = 0f;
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

    /// <summary>
    /// Does nothing until start is true. It then runs the per-frame steps in order: clock, song
    /// end, key sounds, speed flag, speed and BPM changes, note entry, touches, and the stall
    /// check.
    /// </summary>
    void Update()
    {
        if (!start)
            return;
        // Uses scaled frame time, so the timeScale of 0 set during a pause also freezes the clock.
        PlayTicks += (long) (Time.deltaTime * 10000000f);


        // StartCoroutine runs WaitingToNextScene up to its first yield immediately, and that part
        // sets songOver, so this branch fires once.
        if (songOverTime < PlayTicks && !songOver)
        {
            StartCoroutine(WaitingToNextScene("SettlementScene", true));
        }

        // Key sounds fire ahead of their time by JudgeGrade.ScriptDelay. Several may fire in one
        // frame, and playI only moves forward.
        while (playI < musicNotes.Count && musicNotes[playI].InsertTime <= PlayTicks + JudgeGrade.ScriptDelay)
        {
            musicNotes[playI++].Knock(PlayTicks);
        }

        // SpeedChanged stays raised through the frame of a change and two more Updates: speedTree
        // goes -2, -1, 0, and when it reaches 1 the flag drops.
        if (SpeedChanged)
        {
            speedTree++;
            SpeedChanged = speedTree > 0 ? false : true;
        }

        // At most one speed change is applied per frame. The multiplier scales defaultSpeedL, so
        // 2.0 on a base of 0.0005 gives 0.001.
        if (speedChangerIndex < speedChangerList.Count)
        {
            SpeedChanger s = speedChangerList[speedChangerIndex];
            if (s.InsertTime <= PlayTicks)
            {
                SpeedL = defaultSpeedL * speedChangerList[speedChangerIndex++].Changer;
                SpeedF = SpeedL * 10000000f;
                Debug.Log("speed change\tSpeedL = " + SpeedL);
                SpeedChanged = true;
                speedTree = -2;
            }
        }

        // At most one BPM change is applied per frame, and BeatTime and BeatTimeL are recomputed
        // as in Awake.
        if (bpmChangerIndex < bpmChangerList.Count)
        {
            BPMChanger b = bpmChangerList[bpmChangerIndex];
            if (b.InsertTime <= PlayTicks)
            {
                BPM = bpmChangerList[bpmChangerIndex++].Bpm;
                BeatTime = 60f / BPM;
                BeatTimeL = (long) (BeatTime * 10000000f);
                Debug.Log("BPM changed " + BPM + "\tBeatTime = " + BeatTime);
            }
        }

        NoteEnterUpdate();
        TouchButtonClass.UpdateTouchs();

        
        KartunPatchV1();
    }

    /// <summary>
    /// Looks at the next unentered entity on each track, keeps those within EnterForwardLength, and
    /// enters only the earliest of them this frame, so a dense passage is spread over several
    /// frames. Beat lines only advance the cursor. Notes and long notes get a script from the note
    /// factory, which is stored on the sheath so touches can knock them.
    /// </summary>
    private void NoteEnterUpdate()
    {
        NoteEntitySheath selectNote = null;
        for (int track = 1; track <= 8; track++)
		{
            if (enterIndex[track] < noteByTrack[track].Count &&
                GetDistance(noteByTrack[track][enterIndex[track]].InsertTime) < EnterForwardLength)
            {
                if (selectNote == null || noteByTrack[track][enterIndex[track]].InsertTime < selectNote.InsertTime)
                    selectNote = noteByTrack[track][enterIndex[track]];
            }
        }

        if (selectNote != null)
        {
            enterIndex[selectNote.Track]++;

            switch (selectNote.Type)
            {
                case NoteEntity.NoteType.BeatLine:
                    break;
                case NoteEntity.NoteType.Note:
                    selectNote.noteEntityScript = noteFactory.EnterNote(selectNote.noteEntity as Note);
                    break;
                case NoteEntity.NoteType.LongNote:
                    selectNote.noteEntityScript = noteFactory.EnterLongNote(selectNote.noteEntity as LongNote);
                    break;
                default:
                    break;
            }
        }
    }

    /// <summary>
    /// A touch on the left half of the screen checks tracks 1 to 4, and the right half checks 5 to
    /// 8. On each track, knockIndex skips entities already knocked. The earliest head among the
    /// four tracks is then knocked at PlayTicks + JudgeCompensate, and if that note has no script
    /// yet the knock does nothing.
    /// </summary>
    public void AddTouch(TouchButtonClass.FingerTouch fingerTouch)
    {
        NoteEntitySheath selectNote = null;
        int firstTrack = fingerTouch.touch.position.x < Screen.currentResolution.width / 2 ? 1 : 5;
        for (int track = firstTrack; track < firstTrack + 4; track++)
        {
            while (knockIndex[track] < noteByTrack[track].Count && noteByTrack[track][knockIndex[track]].Knocked)
                knockIndex[track]++;

            if (knockIndex[track] < noteByTrack[track].Count)
            {
                if (selectNote == null || noteByTrack[track][knockIndex[track]].InsertTime < selectNote.InsertTime)
                    selectNote = noteByTrack[track][knockIndex[track]];
            }
        }

        if (selectNote != null && selectNote.Knock(PlayTicks + JudgeCompensate))
        {
        }
    }

    public void AddButton(int track)
    {
    }

    /// <summary>
    /// Maps judge grades 0 to 4 to animator state names. Any other value yields "Default State".
    /// </summary>
    internal string GetJudgeGradeAnimStateName(int judgeGrade)
    {
        string tempAnimStateName = "Default State";

        switch (judgeGrade)
        {
            case 0:
                tempAnimStateName = "EX State";
                break;
            case 1:
                tempAnimStateName = "Exact State";
                break;
            case 2:
                tempAnimStateName = "Great State";
                break;
            case 3:
                tempAnimStateName = "Right State";
                break;
            case 4:
                tempAnimStateName = "Miss State";
                break;
        }
        return tempAnimStateName;
    }

    /// <summary>
    /// Treats a frame shorter than one eighth of the previous one as the end of a stall and
    /// restarts the playing BGM at the song clock's offset, so the audio lines up with PlayTicks
    /// again. For example, a previous frame of 0.4 s and a current one of 0.016 s, below the 0.05 s
    /// threshold, restart the BGM at (PlayTicks - bgmStartTime) / 10000 milliseconds.
    /// </summary>
    private void KartunPatchV1()
    {
        if (Time.deltaTime < lastDt / 8f)
        {
            if (!string.IsNullOrEmpty(bgmAudioSourceCri.cueName) &&
                bgmAudioSourceCri.status == CriAtomSource.Status.Playing)
            {
                bgmAudioSourceCri.Stop();
                bgmAudioSourceCri.startTime = (int) ((PlayTicks - bgmStartTime) / 10000L);
                bgmAudioSourceCri.Play();
            }

            if (Application.platform != RuntimePlatform.WindowsEditor)
            {
                Debug.Log("卡顿");
            }
        }

        // Stored after the check so each frame is compared with the one before it.
        lastDt = Time.deltaTime;
    }

    /// <summary>
    /// Plays only cue names registered in wavFileNames. The BGM cue plays on its own source from
    /// the start and records bgmStartTime for later resyncs. Every other cue plays on the shared
    /// key-sound source.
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
    /// Hit sounds share one source, and the volume is set just before each play.
    /// </summary>
    public void PlayNoteHitEffectSound(float volume)
    {
        hitEffectAudioSourceCri.volume = volume;
        hitEffectAudioSourceCri.Play("common_note");
    }

    public void PlayLongNoteSubHitEffectSound(float volume)
    {
        // Control points play 0.2 louder than the volume passed in.
        hitEffectAudioSourceCri.volume = volume + 0.2f;
        hitEffectAudioSourceCri.Play("control_points");
    }

    /// <summary>
    /// Integrates scroll speed from PlayTicks to insertTime. Each pending speed change at or before
    /// insertTime closes a segment at the old speed and switches to its multiplier. With no
    /// changes, a speed of 0.0005 and a note 10,000,000 ticks ahead give -170 + 5000 = 4830; a note
    /// in the past gives a value below -170.
    /// </summary>
    public float GetDistance(long insertTime)
    {
        float tempDistance = DeadLine;
        long time = PlayTicks;
        float speedL = SpeedL;
        for (int i = speedChangerIndex; i < speedChangerList.Count; ++i)
        {
            if (insertTime < speedChangerList[i].InsertTime)
                break;
            tempDistance += (speedChangerList[i].InsertTime - time) * speedL;
            time = speedChangerList[i].InsertTime;
            speedL = defaultSpeedL * speedChangerList[i].Changer;
        }
        tempDistance += (insertTime - time) * speedL;
        return tempDistance;
    }

    /// <summary>
    /// Returns the speed that will be in effect at insertTime, scanning only the changes not yet
    /// applied.
    /// </summary>
    public float GetSpeedL(long insertTime)
    {
        float speedL = SpeedL;
        for (int i = speedChangerIndex; i < speedChangerList.Count; ++i)
        {
            if (insertTime < speedChangerList[i].InsertTime)
                break;
            speedL = defaultSpeedL * speedChangerList[i].Changer;
        }
        return speedL;
    }

    /// <summary>
    /// Recomputes ticks per beat at insertTime from the whole BPM change list. 6e8 / BPM equals 60
    /// s times 10,000,000 over BPM, so 120 BPM gives 5,000,000. With no change at or before
    /// insertTime, it returns the current BeatTimeL.
    /// </summary>
    public long GetBeatTimeL(long insertTime)
    {
        long beatTimeL = BeatTimeL;
        int tempBpmChangerIndex = 0;
        while (tempBpmChangerIndex < bpmChangerList.Count && bpmChangerList[tempBpmChangerIndex].InsertTime <= insertTime)
        {
            beatTimeL = (long) (6e8f / bpmChangerList[tempBpmChangerIndex].Bpm);
            ++tempBpmChangerIndex;
        }
        return beatTimeL;
    }

    /// <summary>
    /// Ignored until the pause button is interactive, which also blocks a second pause. Freezes
    /// time, stops every coroutine on this component including the entry and fade-in effects,
    /// pauses key sounds, and stops the BGM, which PlayResume restarts at an offset.
    /// </summary>
    public void PlayPause()
    {
        if (!pauseButton.enabled)
            return;

        enabled = false;
        Time.timeScale = 0;
        StopAllCoroutines();
        start = false;
        pauseButton.enabled = false;
        pauseButtonImage.color = Color.clear;
        pauseBgImage.gameObject.SetActive(true);
        audioSourceCri.Pause(true);
        bgmAudioSourceCri.Stop();
        movieController.Pause();

        if (metronomePeopleScript)
        {
            metronomePeopleScript.Pause();
        }
    }

    /// <summary>
    /// Restarts the clock and resumes key sounds. The BGM restarts at (PlayTicks - bgmStartTime) /
    /// 10000 ms, SpeedChanged is raised as it is after a speed change, and the pause button fades
    /// back in after two seconds.
    /// </summary>
    public void PlayResume()
    {
        enabled = true;

        Time.timeScale = 1f;
        StartCoroutine(DimingInPauseButton(2f, 1f));
        selectedSongBgRenderer.enabled = false;
        selectedSongBgRenderer.color = Color.clear;
        pauseButton.enabled = false;
        pauseButton.image.color = Color.clear;
        pauseBgImage.gameObject.SetActive(false);
        start = true;
        SpeedChanged = true;
        speedTree = -2;
        audioSourceCri.Pause(false);
        bgmAudioSourceCri.startTime = (int) ((PlayTicks - bgmStartTime) / 10000L);
        bgmAudioSourceCri.Play();
        movieController.Resume();

        if (metronomePeopleScript)
        {
            metronomePeopleScript.Resume();
        }
    }

    public void Restart()
    {
        // Reloads the active scene without saving a result or unloading the song asset bundle.
        StartCoroutine(WaitingToNextScene(SceneManager.GetActiveScene().name, false));
    }

    public void BackToSelectScene()
    {
        if (songInfoCore != null)
        {
            // The shared song object is renamed before the select scene loads; no result is saved
            // on this path.
            songInfoCore.gameObject.name = "BackFromSettlement";
        }

        StartCoroutine(WaitingToNextScene("SelectSongScene", false));
    }

    /// <summary>
    /// Shared exit path. It first resets the reverse material and sets timeScale back to 1, since a
    /// pause may have left it at 0. At song end it marks songOver, fades out the pause button and
    /// waits four more seconds. It then fades the song background in over 1.8 s (1 s otherwise),
    /// cleans up, unloads the asset bundle only at song end, removes the cue sheet and loads the
    /// scene.
    /// </summary>
    private IEnumerator WaitingToNextScene(string sceneName, bool isSongOver)
    {
        ReverseMat.SetFloat("_OffsetX", 0);
        ReverseMat.SetFloat("_OffsetY", 0);
        ReverseMat.SetFloat("_RevValue", 0);
        Time.timeScale = 1f;
        if (isSongOver)
        {
            songOver = true;
            Debug.Log("SongOvering songPlayer.PlayTicks = " + PlayTicks);
            pauseButton.enabled = false;
            pauseBgImage.gameObject.SetActive(false);
            if (metronomePeopleScript)
            {
                metronomePeopleScript.SongOver();
            }

            float pauseImageOverTime = 1f;

            float timeShift = 0f;
            while (timeShift < pauseImageOverTime)
            {
                float progress = timeShift / pauseImageOverTime;
                pauseButtonImage.color = new Color(1f, 1f, 1f, 1f - progress);
                // A _RevValue at or above 0.5 fades down with progress, while a lower value snaps
                // to 0.
                if (ReverseMat.GetFloat("_RevValue") < 0.5f)
                {
                    ReverseMat.SetFloat("_RevValue", 0);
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

        float bgTime = isSongOver ? 1.8f : 1;
        // Desaturation is enabled only at the end of an "in" difficulty song, though the
        // saturation value still fades from 1 to 0 in every case.
        colorCorrectionCurves.enabled = songInfoCore != null && songInfoCore.hardMode == "in" && isSongOver;
        // Pause menu buttons are disabled so no further scene change can be started from them
        // during the transition.
        for (int i = 0; i < pauseButtons.Length; i++)
        {
            pauseButtons[i].enabled = false;
        }

        selectedSongBgRenderer.gameObject.SetActive(true);
        selectedSongBgRenderer.enabled = true;
        
        {
            float timeShift = 0f;
            while (timeShift < bgTime)
            {
                float progress = timeShift / bgTime;
                pauseBgImage.color = new Color(1f, 1f, 1f, 1f - progress);
                selectedSongBgRenderer.color = new Color(1f, 1f, 1f, progress);
                colorCorrectionCurves.saturation = 1f - progress;
                yield return 0;
                timeShift += Time.deltaTime;
            }
        }

        pauseBgImage.color = Color.clear;
        selectedSongBgRenderer.color = Color.white;
        colorCorrectionCurves.saturation = 0f;
        // Cleanup runs to completion before the bundle and cue sheet are released.
        yield return StartCoroutine(WaitingClean(2f, isSongOver));
        if (songAssetBundle && isSongOver)
        {
            AssetBundleManager.UnloadAssetBundleAtPath(assetBundlePath);
        }

        CriAtom.RemoveCueSheet(cueSheetName);
        SceneManager.LoadScene(sceneName);
    }

    /// <summary>
    /// Stops Update, saves the sync record when asked and a song is loaded, releases notes and
    /// unused assets, then pads with real time so the step lasts at least leastTime. For example,
    /// 0.5 s of cleanup with a leastTime of 2 adds 1.5 s.
    /// </summary>
    private IEnumerator WaitingClean(float leastTime, bool withSave)
    {
        start = false;
        float startTime = Time.realtimeSinceStartup;

        if (withSave && songInfoCore != null)
        {
            songInfoCore.UpdateSync(comboScript.GetMaxCombo());
            if (songInfoCore.NewRecordThis)
            {
                // The sync number is stored only when UpdateSync reports a new record.
                UserMemory.SaveSyncNumber(songInfoCore.SongId, songInfoCore.SyncNumberThis);
            }
        }

        yield return 0;
        noteFactory.DestoryToExit();
        yield return Resources.UnloadUnusedAssets();

        float remanentTime = leastTime - (Time.realtimeSinceStartup - startTime);
        if (remanentTime > 0)
            yield return new WaitForSeconds(remanentTime);
    }

    /// <summary>
    /// Every movie the entering player dispatches uses enterMovieShader, whatever the movie info or
    /// additive mode.
    /// </summary>
    private Shader ShaderDispatchFunction(MovieInfo movieInfo, bool additiveMode)
    {
        return enterMovieShader;
    }

    /// <summary>
    /// Outside the Windows editor, losing focus or being paused pauses play through PlayPause,
    /// which ignores the call before the pause button is active.
    /// </summary>
    private void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus && Application.platform != RuntimePlatform.WindowsEditor)
        {
            PlayPause();
        }
    }

    private void OnApplicationFocus(bool focusStatus)
    {
        if (!focusStatus && Application.platform != RuntimePlatform.WindowsEditor)
        {
            PlayPause();
        }

        Debug.Log("OnApplicationFocus focusStatus = " + focusStatus);
    }
    

    private void OnApplicationQuit()
    {
        Debug.Log("OnApplicationQuit");
    }
}
