/*
 * Runs one play session of a rhythm chart: on scene load it fits the layout to the screen ratio,
 * loads the tab-separated chart text and its CRI Atom cue sheet, and splits the chart into
 * per-track note lists, speed and BPM change lists, and timed scene effects. A coroutine waits for
 * the note factories to finish pooling, then sets the start flag so Update advances PlayTicks from
 * scaled frame time. Each frame, Update fires due background sounds, applies due speed or BPM
 * changes, spawns at most one note that has come within range and polls touches, which reach
 * AddTouch. Pause and resume freeze time scale and re-seek the BGM from PlayTicks; song end,
 * restart and back all go through WaitingToNextScene, which fades out, saves on song end, clears
 * pools and the cue sheet and loads the next scene.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using BMSLib;
using System.Diagnostics;

using Debug = UnityEngine.Debug;
using Stopwatch = System.Diagnostics.Stopwatch;
using File = System.IO.File;
using UnityEngine.UI;
using System.IO;
using System.Runtime.InteropServices;
using UnityEngine.SceneManagement;

/// <summary>
/// Scene component that owns the chart data and the play clock; note entities receive this instance
/// at construction and the note factories read its speed, distance and timing members while the
/// song runs.
/// </summary>
public class UIA_SongPlayer : MonoBehaviour, IBMSPlayer, TouchButtonClass.ITouchResponse
{
    public Material ReverseMat;
    public ColorCorrectionCurves colorCorrectionCurves;
    public UIA_JudgeMessageScript judgeMessageScript;
    public UIA_ComboScript comboScript;
    public UIA_CameraMoveScript cameraMoveScript;
    public UIA_BeatLightScript beatLightScript;
    public UIA_TunnelController tunnelController;
    public UIA_NoteFactory noteFactory;
    public UIA_NoteFactory noteFactoryRed;
    public UIA_WeatherController weatherController;
    MetronomePeopleScript metronomePeopleScript;

    //这个东西控制 BMS 解析出来的游玩信息是否加载到了播放器
    internal SongInfoCore songInfoCore;//没被加密的
    /// <summary>
    /// Name under which the song's cue sheet is registered with CriAtom; WaitingToNextScene removes
    /// the same name before loading another scene.
    /// </summary>
    private string cueSheetName;
    /// <summary>
    /// Maps a chart WAV file name to its cue name in the song cue sheet; only cues with a positive
    /// length are added, so chart file names must be unique among those.
    /// </summary>
    private Dictionary<string, string> wavFileNames = new Dictionary<string, string>();

    /// <summary>
    /// Speed changes in chart order; speedChangerIndex marks the first one not yet applied, and
    /// GetDistance and GetSpeedL look ahead from there.
    /// </summary>
    private List<SpeedChanger> speedChangerList = new List<SpeedChanger>();
    private List<BPMChanger> bpmChangerList = new List<BPMChanger>();
    private List<MusicNote> musicNotes = new List<MusicNote>();

    /// <summary>
    /// One list per track index 0..8 holding beat lines, notes and long notes in chart order; only
    /// indices 1..8 are scanned when spawning or touching.
    /// </summary>
    private List<NoteEntitySheath>[] noteByTrack = new List<NoteEntitySheath>[9];
    /// <summary>
    /// Per track, the index of the next entry still to be spawned by NoteEnterUpdate; it only moves
    /// forward.
    /// </summary>
    private int[] enterIndex = new int[9];
    /// <summary>
    /// Per track, the index of the first entry not yet knocked, advanced lazily by AddTouch past
    /// knocked entries.
    /// </summary>
    private int[] knockIndex = new int[9];

    /// <summary>
    /// Horizontal position for each track index; index 0 is a placeholder so tracks 1..8 index
    /// directly.
    /// </summary>
    internal float[] TrackX { get; private set; }

    /// <summary>
    /// Distance value of an entry whose insert time equals PlayTicks; GetDistance starts from here
    /// and adds the travel still to come.
    /// </summary>
    internal float DeadLine { get { return -170f; } }
    /// <summary>
    /// Added to every chart time for beat lines, notes, long notes, speed and BPM changes (not
    /// music notes or tunnel events); starts at -10000 ticks and gains 1000 ticks per unit of the
    /// saved DisplayAdjustment preference.
    /// </summary>
    internal long DisplayAdjustment { get; private set; }
    /// <summary>
    /// Added to PlayTicks when a touch knocks a note; starts at -430000 and each unit of the saved
    /// JudgeCompensate preference subtracts another 10000.
    /// </summary>
    internal long JudgeCompensate { get; private set; }

    private bool start;

    /// <summary>
    /// Tick value at which Update starts the song-over transition: the song length, or the longest
    /// cue length divided by 1000, multiplied by 1e7.
    /// </summary>
    private float songOverTime;
    /// <summary>
    /// Set once the song-over coroutine starts, so Update does not start it again on later frames.
    /// </summary>
    private bool songOver;
    private bool midTrackRedLongNote;

    // BGM 们
    private string bgmId;
    /// <summary>
    /// Length of the chosen BGM cue after the division by 1000 applied when parsing WAV lines.
    /// </summary>
    private long bgmLength;
    /// <summary>
    /// PlayTicks value when the BGM cue was started; subtracting it from PlayTicks gives the BGM's
    /// elapsed play position for re-seeking.
    /// </summary>
    private long bgmStartTime;

    //Audio
    private CriAtomSource bgmAudioSourceCri;
    //在歌侧
    private CriAtomSource audioSourceCri;
    //在按打击音侧
    private CriAtomSource hitEffectAudioSourceCri;

    //实时调控间
    int speedTree;
    /// <summary>
    /// Current tempo; BeatTime and BeatTimeL are always recomputed from it together.
    /// </summary>
    public float BPM { get; private set; }
    public float BeatTime { get; private set; }//秒
    /// <summary>
    /// Length of one beat in ticks: BeatTime times 1e7, so 150 BPM gives 0.4 s and 4,000,000 ticks.
    /// </summary>
    public long BeatTimeL { get; private set; }
    public int SubBeatNumber { get; private set; }
    private float defaultSpeedL;
    /// <summary>
    /// Song clock in ticks of 1e-7 s, advanced from Time.deltaTime so it stops while Time.timeScale
    /// is 0; it starts at -30000000, three seconds before chart time zero.
    /// </summary>
    public long PlayTicks { get; private set; }
    private int speedChangerIndex;
    private int bpmChangerIndex;
    private int playI;

    internal bool FinishPrepare { get; set; }
    internal bool MissVibrate { get; private set; }
    internal bool SpeedChanged { get; private set; }
    public float SpeedL { get; private set; }//每 0.1 微秒移动 speedL 单位的长度
    public float SpeedF { get; private set; }//每 1 秒移动 SpeedF 单位的长度
    internal HitEffectMode HitEffectSetting { get; private set; }
    /// <summary>
    /// Distance at which a note is spawned; with the default SpeedL of 0.0005 a note enters (6000 +
    /// 170) / 0.0005 = 12,340,000 ticks, about 1.23 s, before its insert time.
    /// </summary>
    internal float EnterForwardLength { get { return 6000f; } }

    private string assetBundlePath;
    private AssetBundle songAssetBundle;

    public Transform lensATrans;
    public Button pauseButton;
    Image pauseButtonImage;
    public Button[] pauseButtons;
    public Image pauseBgImage;
    public Sprite pauseBgPadSprite;
    public GameObject padBg;
    public SpriteRenderer selectedSongBgRenderer;
    public SpriteRenderer blackBgRenderer;
    public SpriteRenderer ShowBg;
    public GlowEffect glowEffect;

    /// <summary>
    /// Frame time of the previous Update, compared by KartunPatchV1 to detect a stall.
    /// </summary>
    private float lastDt;

    private void Awake()
    {
        // Frees assets left over from the previous scene before the song's resources are loaded.
        Resources.UnloadUnusedAssets();
        Debug.Log("Stopwatch.Frequency = " + Stopwatch.Frequency + "\nSystemInfo.operatingSystem = " + SystemInfo.operatingSystem);
        // Track index 0 is unused; tracks 1..4 sit left of centre and 5..8 mirror them on the
        // right.
        TrackX = new float[] { 0f, -288f, -216f, -143f, -70f, 70f, 143f, 216f, 288f };
        string name = string.Empty;
        string hardMode = string.Empty;
        LongNote lastLongNote = null;
        NoteEntitySheath lastNse = null;
        for (int i = 0; i < 9; i++)
        {
            noteByTrack[i] = new List<NoteEntitySheath>();
        }

        SubBeatNumber = 4;

        name = "bt";

        name = "trojan";


        name = "blitzKreig";


        hardMode = "easy";

        hardMode = "hard";

        // Per screen ratio, sets camera field of view, background and lens scale, and pause UI
        // sizing; ratios not listed keep the scene's values.
        switch (CameraAdapter.GetRatioTypeWithRegular())
        {
            case CameraAdapter.ScreenRatioType.IPad_43:
                // 4:3的保持原状 可不用修改
                Camera.main.fieldOfView = 51.8f;
                selectedSongBgRenderer.transform.localScale = new Vector3(53.6f, 53.6f, 1f);
                lensATrans.localScale = new Vector3(80, 80, 1);
                padBg.SetActive(true);
                pauseBgImage.sprite = pauseBgPadSprite;
                pauseBgImage.rectTransform.sizeDelta = new Vector2(960f, 720f);
                break;
            case CameraAdapter.ScreenRatioType.IPhone4_32:
                Camera.main.fieldOfView = 46.7f;
                selectedSongBgRenderer.transform.localScale = new Vector3(47.54f, 47.54f, 1f);
                lensATrans.localScale = new Vector3(72, 72, 1);
                padBg.SetActive(true);
                pauseBgImage.sprite = pauseBgPadSprite;
                pauseBgImage.rectTransform.sizeDelta = new Vector2(960f, 720f);
                break;
            case CameraAdapter.ScreenRatioType.MIX_189:
                selectedSongBgRenderer.transform.localScale = new Vector3(45.5f, 45.5f, 1f);
                lensATrans.localScale = new Vector3(60, 60, 1);
                pauseButton.transform.parent.GetComponent<UnityEngine.UI.CanvasScaler>().screenMatchMode = UnityEngine.UI.CanvasScaler.ScreenMatchMode.Shrink;
                pauseButton.transform.localScale = pauseButton.transform.localScale * 1.4f;
                break;
            case CameraAdapter.ScreenRatioType.IPhoneX_199:
                selectedSongBgRenderer.transform.localScale = new Vector3(49.3f, 49.3f, 1f);
                lensATrans.localScale = new Vector3(65, 65, 1);
                pauseButton.transform.parent.GetComponent<UnityEngine.UI.CanvasScaler>().screenMatchMode = UnityEngine.UI.CanvasScaler.ScreenMatchMode.Shrink;
                pauseButton.transform.localScale = pauseButton.transform.localScale * 1.6f;
                metronomePeopleScript = FindObjectOfType<MetronomePeopleScript>();
                if (metronomePeopleScript)
                {
                    metronomePeopleScript.GetComponent<RectTransform>().anchoredPosition = new Vector2(-375f, 20f);
                }
                break;
            case CameraAdapter.ScreenRatioType.IPad_20_9:
                selectedSongBgRenderer.transform.localScale = new Vector3(51.6f, 51.6f, 1f);
                lensATrans.localScale = new Vector3(82, 60, 1);
                pauseButton.transform.parent.GetComponent<UnityEngine.UI.CanvasScaler>().screenMatchMode = UnityEngine.UI.CanvasScaler.ScreenMatchMode.Shrink;
                metronomePeopleScript = FindObjectOfType<MetronomePeopleScript>();
                if (metronomePeopleScript)
                {
                    metronomePeopleScript.GetComponent<RectTransform>().anchoredPosition = new Vector2(-375f, 20f);
                }
                break;
            case CameraAdapter.ScreenRatioType.Quan:
                selectedSongBgRenderer.transform.localScale = new Vector3(62.8f, 62.8f, 1f);
                lensATrans.localScale = new Vector3(82, 60, 1);
                pauseButton.transform.parent.GetComponent<UnityEngine.UI.CanvasScaler>().screenMatchMode = UnityEngine.UI.CanvasScaler.ScreenMatchMode.Shrink;
                metronomePeopleScript = FindObjectOfType<MetronomePeopleScript>();
                if (metronomePeopleScript)
                {
                    metronomePeopleScript.GetComponent<RectTransform>().anchoredPosition = new Vector2(-375f, 20f);
                }
                break;
        }
        // The pause button starts hidden and disabled; DimingInPauseButton enables it later, and
        // PlayPause refuses to act until then.
        pauseButton.enabled = false;
        pauseButtonImage = pauseButton.image;
        pauseButtonImage.color = Color.clear;
        pauseBgImage.gameObject.SetActive(false);
        // Saved advanced scene settings are newline-separated lines whose first tab field is a key
        // and second a value.
        string advScnSettingStr = PlayerPrefs.GetString("AdvSceneSettingString", "\n");
        string[] advScnStrArr = advScnSettingStr.Split('\n');
        // Runs only when AdvSettingScript.UseSceneSettingOnPlaying is set: a tunnel value of "0"
        // turns the tunnel on by default and a camera value of "1" fixes the camera in place.
        for (int i = 0; AdvSettingScript.UseSceneSettingOnPlaying && i < advScnStrArr.Length; i++)
        {
            if (advScnStrArr[i].StartsWith("UIA_tunnelSetting"))
            {
                tunnelController.DefaultTurnOn(advScnStrArr[i].Split('\t')[1] == "0");
                continue;
            }
            if (advScnStrArr[i].StartsWith("UIA_cameraSetting"))
            {
                if (advScnStrArr[i].Split('\t')[1] == "1")
                {
                    cameraMoveScript.SetStand();
                }
                continue;
            }
        }

        // Defaults used when no song info package is present; the package branch below overrides
        // them from PlayerPrefs.
        HitEffectSetting = HitEffectMode.Auto;
        DisplayAdjustment = -10000;//0.01s
        JudgeCompensate = -430000;

        // 数据包数据优先
        SongInfoPackageScript infoPac = FindObjectOfType<SongInfoPackageScript>();
        // A SongInfoPackageScript carried over from the selection scene supplies the chart name,
        // difficulty and speed setting in place of the names set above.
        if (infoPac != null)
        {
            infoPac.bgRenderer.gameObject.SetActive(false);
            if (infoPac.songInfoCore != null)
            {
                
                songInfoCore = infoPac.songInfoCore;
                songInfoCore.gameObject = infoPac.gameObject;
                name = songInfoCore.bmsCoreName;
                hardMode = songInfoCore.hardMode;

                // Speed setting to travel per tick: a SpeedStall of 10 gives 10 / 20000 = 0.0005,
                // SpeedF 5000 units per second; settings below 5 also fix the camera.
                SpeedL = songInfoCore.SpeedStall / 20000f;
				if (songInfoCore.SpeedStall < 5) {
					cameraMoveScript.SetStand ();
				}
                HitEffectSetting = (HitEffectMode)PlayerPrefs.GetInt("SoundHelper", 0);
                DisplayAdjustment += PlayerPrefs.GetInt("DisplayAdjustment", 0) * 1000;
                JudgeCompensate += PlayerPrefs.GetInt("JudgeCompensate", 0) * (-10000);
                // Without a saved purchase record the scene returns to song selection and Awake
                // stops here, before any audio or chart is loaded.
                if (!UserMemory.HasPurchaseId(songInfoCore.ProductId, false))
                {
                    Debug.LogWarning("存档中没有购买记录 " + songInfoCore.ProductId);
                    BackToSelectScene();
                    return;
                }
                selectedSongBgRenderer.sprite = songInfoCore.LoadSongBgImmediately();
                
                blackBgRenderer.color = new Color(0f, 0f, 0f, 1f);
            }
        }

        
		MissVibrate = PlayerPrefs.GetInt("MissVibrate", 0) != 0;

		JudgeGrade.Reset();
		TouchButtonClass.Reset(this);
		

		// The chart text is loaded from Resources as "<name>_<hardMode>_encrypt" under
		// "Song/<name>_ios/", and the audio from the cue sheet "song_<name>".
		cueSheetName = "song_" + name;
		string acbPathFull = cueSheetName + ".acb";
		string assetBundlePath = "Song/" + name + "_ios/";
		string fileName = name + "_" + hardMode;
		fileName += "_encrypt";

		TextAsset i_acb = (TextAsset)Resources.Load(assetBundlePath + fileName);

        this.assetBundlePath = "/Song/song_" + name + ".assetbundle";
        songAssetBundle = AssetBundleManager.GetAssetBundleAtPath(this.assetBundlePath);

        // When AssetBundleManager.UseObb() is true, the entry sound, song and hit effect cue
        // sheets are copied from streaming assets into persistentDataPath/SongAcb and registered
        // from the copies.
        if (AssetBundleManager.UseObb())//修复安卓8.1后不能读取游戏包文件的问题
        {
            string enterCopyPath = Application.persistentDataPath + "/SongAcb/enterSceneSound.acb";
            AssetBundleManager.CopyForObb(Application.streamingAssetsPath + "/enterSceneSound.acb", enterCopyPath);
            CriAtom.AddCueSheet("enterSceneSound", enterCopyPath, string.Empty);
            acbPathFull = Application.persistentDataPath + "/SongAcb/" + "song_" + name + ".acb";
            AssetBundleManager.CopyForObb(Application.streamingAssetsPath + "/" + cueSheetName + ".acb", acbPathFull);
            string hitEffectCopyPath = Application.persistentDataPath + "/SongAcb/hitEffect.acb";
            AssetBundleManager.CopyForObb(Application.streamingAssetsPath + "/hitEffect.acb", hitEffectCopyPath);
            CriAtom.AddCueSheet("hitEffect", hitEffectCopyPath, string.Empty);
        }

        CriAtom.AddCueSheet(cueSheetName, acbPathFull, string.Empty);
        CriAtomCueSheet cs = CriAtom.GetCueSheet(cueSheetName);
        // The chart text is obtained through AssetBundleManager.GetBmsText from the loaded
        // TextAsset.
        string result = AssetBundleManager.GetBmsText(i_acb);

		// A missing chart asset, chart text or cue sheet ACB sends the player back to selection
		// and ends Awake.
		if (i_acb == null || result == null || cs.acb == null) {
			Debug.LogError ("未找到谱面\t" + fileName);
			BackToSelectScene ();
			return;
		}

		midTrackRedLongNote = name == "finalDash" || name == "trojan" || name == "metatron" || name == "nickOfTime" || name == "timeLeap" || name == "loveInfectionStem";
		midTrackRedLongNote = false;

		// Each chart line is tab-separated with a keyword first; lines with fewer than two fields
		// are skipped.
		foreach (string line in result.Split ('\n')) {
			string[] lines = line.Split ('\t');
			if (lines.Length < 2) {
				continue;
			}
			string key = lines [0];
			if (key.Equals ("BPM")) {
				// Floats are parsed with the invariant culture so a decimal point is read the same
				// on every device locale.
				BPM = float.Parse (lines [1], System.Globalization.CultureInfo.InvariantCulture);
				BeatTime = 60f / BPM;
				BeatTimeL = (long)(BeatTime * 1e7f);
				Debug.Log ("BeatTime = " + BeatTime);
			} else if (key.Equals ("SubBeatNumber")) {
				SubBeatNumber = int.Parse (lines [1]);
			} else if (key.Equals ("WAV")) {
				string fileName2 = lines [1];
				string acbKey = lines [2];
				CriAtomEx.CueInfo ci = new CriAtomEx.CueInfo ();
				cs.acb.GetCueInfo (acbKey, out ci);
				if (ci.length > 0) {
					wavFileNames.Add (fileName2, acbKey);
					if (string.IsNullOrEmpty(bgmId) || ci.length / 1000 > bgmLength) {
						bgmId = acbKey;
						bgmLength = ci.length / 1000;
					}
				}
			} else if (key.Equals ("BeatLine")) {
				// Beat line tracks are wrapped into 1..8 by value % 8 + 1, so 0 maps to 1, 7 to 8
				// and 8 back to 1.
				long insertTime = long.Parse (lines [1]) + DisplayAdjustment;
				int track = int.Parse (lines [2]) % 8 + 1;
				long beginTime = insertTime;
				if (lines.Length > 4) {
					beginTime = long.Parse (lines [4]) + DisplayAdjustment;
				} else {
					beginTime = insertTime + BeatTimeL * SubBeatNumber + DisplayAdjustment;
				}
				BeatLine beatLine = new BeatLine (insertTime, track, lines [3], beginTime, this);
				noteByTrack [track].Add (new NoteEntitySheath (beatLine));
			} else if (key.Equals ("SpeedChange")) {
				long insertTime = long.Parse (lines [1]) + DisplayAdjustment;
				float changer = float.Parse (lines [2], System.Globalization.CultureInfo.InvariantCulture);
				speedChangerList.Add (new SpeedChanger (insertTime, changer));
			} else if (key.Equals ("BPMChanger")) {
				long insertTime = long.Parse (lines [1]) + DisplayAdjustment;
				float Bpm = float.Parse (lines [2], System.Globalization.CultureInfo.InvariantCulture);
				bpmChangerList.Add (new BPMChanger (insertTime, Bpm));
			} else if (key.Equals ("MusicNote")) {
				// Music notes keep their raw chart time, without DisplayAdjustment, and are only
				// kept if their file name was declared by an earlier WAV line.
				long insertTime = long.Parse (lines [1]);
				string fileName2 = lines [3];
				if (wavFileNames.ContainsKey (fileName2)) {
					MusicNote mn = new MusicNote (insertTime, int.Parse (lines [2]), wavFileNames [fileName2], this);
					musicNotes.Add (mn);
				}
			} else if (key.Equals ("Note")) {
				// The chart's track number indexes noteByTrack directly, so note tracks must be
				// 0..8; an unknown WAV name gives an empty cue name.
				long insertTime = long.Parse (lines [1]) + DisplayAdjustment;
				int track = int.Parse (lines [2]);
				string WAV = lines [3];
				WAV = wavFileNames.ContainsKey (WAV) ? wavFileNames [WAV] : string.Empty;
				Note noteToAdd = new Note (insertTime, track, WAV, this);
				NoteEntitySheath noteEntityToAdd = new NoteEntitySheath (noteToAdd);
				noteByTrack [track].Add (noteEntityToAdd);
				if (midTrackRedLongNote) {
					noteEntityToAdd.isRedLongNote = 3 < track && track < 6;
				}
			} else if (key.Equals ("LongNote")) {
				long insertTime = long.Parse (lines [1]) + DisplayAdjustment;
				int track = int.Parse (lines [2]);
				string WAV = lines [3];
				long subInsertTime = long.Parse (lines [4]) + DisplayAdjustment;
				WAV = wavFileNames.ContainsKey (WAV) ? wavFileNames [WAV] : string.Empty;
				LongNote ln = new LongNote (insertTime, track, WAV, subInsertTime, this);
				NoteEntitySheath ents = new NoteEntitySheath (ln);
				noteByTrack [track].Add (ents);

				// Remembered so the LongNoteSub lines that follow can be attached to this long
				// note.
				lastLongNote = ln;
				if (midTrackRedLongNote) {
					ents.isRedLongNote = 2 < track && track < 7;
				}
				lastNse = ents;
			} else if (key.Equals ("LongNoteSub")) {
				long insertTime = long.Parse (lines [1]) + DisplayAdjustment;
				int track = int.Parse (lines [2]);
				string WAV = lines [3];
				long subInsertTime = long.Parse (lines [4]) + DisplayAdjustment;
				int subTrack = int.Parse (lines [5]);
				WAV = wavFileNames.ContainsKey (WAV) ? wavFileNames [WAV] : string.Empty;
				lastLongNote.AddSub (insertTime, track, WAV, subInsertTime, subTrack);
				if (midTrackRedLongNote) {
					lastNse.isRedLongNote = (2 < track && track < 7)||(2<subTrack&&subTrack<7)? true : lastNse.isRedLongNote;
				}
			} else if (key.Equals ("NoteFactoryPrepare")) {
				int beatLineNum = int.Parse (lines [1]);
				int normalNoteNum = int.Parse (lines [2]);
				int longNoteNum = int.Parse (lines [3]);
				int subLongNoteNum = int.Parse (lines [4]);
				if (midTrackRedLongNote) {
					beatLineNum /= 2;
					normalNoteNum /= 2;
					longNoteNum /= 2;
					subLongNoteNum /= 2;
					noteFactoryRed.NoteFactoryPrepare (beatLineNum, normalNoteNum, longNoteNum, subLongNoteNum);
				}
				noteFactory.NoteFactoryPrepare (beatLineNum, normalNoteNum, longNoteNum, subLongNoteNum);
			} else if (tunnelController != null && key.Equals("DefaultStartTunnel")) {
				if (!AdvSettingScript.UseSceneSettingOnPlaying)
			    {
			        tunnelController.DefaultTurnOn(bool.Parse(lines[1]));
			    }
			} else if (tunnelController != null && key.Equals ("TunnelSwitch")) {
				long insertTime0 = long.Parse (lines [1]);
				bool turnOn = bool.Parse (lines [2]);
			    if (!AdvSettingScript.UseSceneSettingOnPlaying)
			    {
                    tunnelController.AddWeatherTunnelSwitch(insertTime0, turnOn);
			    }
            } else if (tunnelController != null && key.Equals("TunnelThickness")) {
                long insertTime0 = long.Parse (lines [1]);
				int tranThickness = int.Parse (lines [2]);
				long tranTime = long.Parse (lines [3]);
			    if (!AdvSettingScript.UseSceneSettingOnPlaying)
			    {
                    tunnelController.AddWeatherTunnelThickness(insertTime0, tranThickness, tranTime);
            }
            } else if (tunnelController != null && key.Equals("TunnelRotate")) {
                long insertTime0 = long.Parse (lines [1]);
				long duration = long.Parse (lines [2]);
				float zAngle = float.Parse (lines [3], System.Globalization.CultureInfo.InvariantCulture);
				bool leftUpperOrRight = bool.Parse (lines [4]);
				bool clockWise = bool.Parse (lines [5]);
			    if (!AdvSettingScript.UseSceneSettingOnPlaying)
			    {
                    tunnelController.AddWeatherTunnelRotate(insertTime0, duration, zAngle, leftUpperOrRight, clockWise);
            }
            } else if (tunnelController != null && key.Equals("TunnelSpiralNo")) {
                long insertTime0 = long.Parse (lines [1]);
				int spiralNo = int.Parse (lines [2]);
			    if (!AdvSettingScript.UseSceneSettingOnPlaying)
			    {
                    tunnelController.AddWeatherTunnelSpiralNo(insertTime0, spiralNo);
			    }
            } else if (tunnelController != null && key.Equals("TunnelSpiralAngle")) {
                // Fields after the key are time/angle pairs and the last field is a bool: a
                // 6-field line (key, t1, a1, t2, a2, flag) gives (6 - 2) / 2 = 2 pairs.
                int changeTimes = (lines.Length - 2) / 2;
				long[] changeTimeSet = new long[changeTimes];
				float[] angleSet = new float[changeTimes];
				for (int i = 0; i < changeTimes; i++) {
					changeTimeSet [i] = long.Parse (lines [1 + i * 2]);
					angleSet [i] = float.Parse (lines [2 + i * 2], System.Globalization.CultureInfo.InvariantCulture);
				}
				bool isAllDuration = bool.Parse (lines [lines.Length - 1]);
			    if (!AdvSettingScript.UseSceneSettingOnPlaying)
			    {
                    tunnelController.AddWeatherTunnelSpiralAngle(changeTimeSet, angleSet, isAllDuration);
			    }
			}

            // Visual effect lines are applied only when the second field of the first saved
            // advanced-setting line is "0".
            if (advScnStrArr[0].Split('\t')[1] == "0")
            {
                if (key.Equals("ReverseColor"))
                {
                    var insertTime0 = long.Parse(lines[1]);
                    var opacity = float.Parse(lines[2], System.Globalization.CultureInfo.InvariantCulture);
                    var leftTime = long.Parse(lines[3]);
                    weatherController.AddReverseColor(insertTime0, opacity, leftTime, ReverseMat);
                }
                else if (key.Equals("MoveCamera"))
                {
                    var insertTime0 = long.Parse(lines[1]);
                    var moveing = lines[2];
                    weatherController.AddMoveCamera(insertTime0, moveing, ReverseMat);
                }
                else if (key.Equals("ChangeColor R"))
                {
                    var insertTime0 = long.Parse(lines[1]);
                    var Magnitude = lines[2];
                    var chostTiem = long.Parse(lines[3]);
                    weatherController.AddChangeColorR(insertTime0, Magnitude, chostTiem, glowEffect);
                }
                else if (key.Equals("ChangeColor B"))
                {
                    var insertTime0 = long.Parse(lines[1]);
                    var Magnitude = lines[2];
                    var chostTiem = long.Parse(lines[3]);
                    weatherController.AddChangeColorB(insertTime0, Magnitude, chostTiem, glowEffect);
                }
                else if (key.Equals("ChangeColor G"))
                {
                    var insertTime0 = long.Parse(lines[1]);
                    var Magnitude = lines[2];
                    var chostTiem = long.Parse(lines[3]);
                    weatherController.AddChangeColorG(insertTime0, Magnitude, chostTiem, glowEffect);
                }
                else if (key.Equals("ShowBg"))
                {
                    var insertTime0 = long.Parse(lines[1]);
                    var ShowImage = lines[2];
                    var chostTiem = long.Parse(lines[3]);
                    weatherController.AddShowBg(insertTime0, ShowImage, chostTiem, ShowBg);
                }
            }



        }

        // Three separate non-3D sources, so that the BGM can be stopped and re-seeked on its own
        // while chart sounds and hit sounds keep their own voices.
        bgmAudioSourceCri = new GameObject ("bgmSourceCri").AddComponent<CriAtomSource> ();
		bgmAudioSourceCri.use3dPositioning = false;
		bgmAudioSourceCri.androidUseLowLatencyVoicePool = true;
		audioSourceCri = new GameObject ("audioSourceCri").AddComponent<CriAtomSource> ();
		audioSourceCri.use3dPositioning = false;
		audioSourceCri.androidUseLowLatencyVoicePool = true;
		hitEffectAudioSourceCri = new GameObject ("hitEffectAudioSourceCri").AddComponent<CriAtomSource> ();
		hitEffectAudioSourceCri.use3dPositioning = false;
		hitEffectAudioSourceCri.androidUseLowLatencyVoicePool = true;

        // 先不开始
        metronomePeopleScript = FindObjectOfType<MetronomePeopleScript>();
        if (metronomePeopleScript)
        {
            metronomePeopleScript.gameObject.SetActive(false);
            metronomePeopleScript.songPlayer = this;
        }
        comboScript.metronomePeopleScript = metronomePeopleScript;
		// Song end is measured in ticks: a songLength of 120 gives 1.2e9 ticks.
		songOverTime = 1e7f * (songInfoCore != null ? songInfoCore.songLength : bgmLength);
		// Without a speed setting from the package, 0.0005 is used; defaultSpeedL keeps this base
		// value because speed changers multiply it rather than the current speed.
		SpeedL = SpeedL > 0f ? SpeedL : 0.0005f;
		defaultSpeedL = SpeedL;
		SpeedF = SpeedL * 1e7f;
		PlayTicks = -30000000L;

        StartCoroutine(PrepareingToStart());
	}

    /// <summary>
    /// Waits one frame at a time until the note pools report ready, then sets start so Update
    /// begins advancing PlayTicks; the BGM starts later when its cue is triggered through
    /// PlayWAVById.
    /// </summary>
    IEnumerator PrepareingToStart()
    {
        while (!noteFactory.FinishPrepare || (midTrackRedLongNote && !noteFactoryRed.FinishPrepare))
        {
            yield return 0;
        }
        this.enabled = true;
        start = true;
        weatherController.StartPlay();
        beatLightScript.StartPlay();
        //BGM 在 Update 有播放
        string loger = songInfoCore != null ? songInfoCore.bmsCoreName : string.Empty;
        Debug.Log(loger + " start play");
        StartCoroutine(EnteringEffect());
        // The pause button fades in over 1 s after a 5 s wait, so pausing is not possible in
        // roughly the first 6 seconds.
        StartCoroutine(DimingInPauseButton(5f, 1f));
    }

    void Start()
    {
    }

    /// <summary>
    /// Fades the song background out over 1.7 s, plays the entry sound, fades the black cover out
    /// over 2 s, and only then shows the metronome figure.
    /// </summary>
    IEnumerator EnteringEffect()
    {
        var time = 1.7f;
        float timeShift;
        for (timeShift = 0f; timeShift < time; timeShift += Time.deltaTime)
        {
            var progress = timeShift / time;
            selectedSongBgRenderer.color = new Color(1f, 1f, 1f, 1f-progress);
            yield return 0;
        }
        selectedSongBgRenderer.enabled = false;

        audioSourceCri.Play("UIA_enterSceneSound");
        time = 2f;
        for (timeShift = 0f; timeShift < time; timeShift += Time.deltaTime)
        {
            var progress = timeShift / time;
            blackBgRenderer.color = new Color(0f, 0f, 0f, 1f - progress);
            yield return 0;
        }
        blackBgRenderer.enabled = false;
        if (metronomePeopleScript)
        {
            metronomePeopleScript.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Waits waitTime in scaled time, raises the button alpha from 0 to 1 over time seconds, then
    /// enables the button, which is what allows PlayPause to act.
    /// </summary>
    IEnumerator DimingInPauseButton(float waitTime, float time)
    {
        yield return new WaitForSeconds(waitTime);

        float timeShift;
        for (timeShift = 0f; timeShift < time; timeShift += Time.deltaTime)
        {
            var progress = timeShift / time;
            pauseButtonImage.color = new Color(1f, 1f, 1f, progress);
            yield return 0;
        }
        pauseButton.enabled = true;
        pauseButtonImage.color = Color.white;
    }

	/// <summary>
	/// Nothing runs until PrepareingToStart or PlayResume sets start.
	/// </summary>
	void Update()
	{
		if (!start) {
			return;
		}

		PlayTicks += (long)(Time.deltaTime * 1e7f);
		// Once PlayTicks passes songOverTime the song-over transition starts; songOver keeps it
		// from starting twice.
		if (songOverTime < PlayTicks && !songOver) {
			StartCoroutine (WaitingToNextScene ("SettlementScene", true));
		}

		// Music notes are played in list order as soon as their time is within
		// JudgeGrade.ScriptDelay of PlayTicks, so the list must be in time order.
		while (playI < musicNotes.Count && musicNotes[playI].InsertTime <= PlayTicks + JudgeGrade.ScriptDelay) {
			musicNotes [playI].Knock (PlayTicks);
			playI++;
		}

		//若:速率变化
		if (SpeedChanged) {
			speedTree++;
			SpeedChanged = speedTree > 0 ? false : true;
		}
		//速率变化
		//	变动一定 PlayTicks
		//		速度 差值
		if (speedChangerIndex < speedChangerList.Count) {
			if (speedChangerList [speedChangerIndex].InsertTime <= PlayTicks) {
				SpeedL = defaultSpeedL * speedChangerList [speedChangerIndex++].Changer;
				SpeedF = SpeedL * 1e7f;
				UnityEngine.Debug.Log ("speed change\tSpeedL = " + SpeedL);
				SpeedChanged = true;


				speedTree = -2;
			}
		}
		//bpm 变化 基本无用
		if (bpmChangerIndex < bpmChangerList.Count) {
			if (bpmChangerList [bpmChangerIndex].InsertTime <= PlayTicks) {
				BPM = bpmChangerList [bpmChangerIndex++].Bpm;
				BeatTime = 60f / BPM;
				BeatTimeL = (long)(BeatTime * 1e7f);
				UnityEngine.Debug.Log ("BPM changed " + BPM + "\tBeatTime = " + BeatTime);
			}
		}
		NoteEnterUpdate ();
		TouchButtonClass.UpdateTouchs ();
		KartunPatchV1 ();
	}

	/// <summary>
	/// Among tracks 1..8, finds the next unspawned entry whose distance is under
	/// EnterForwardLength, picks the one with the earliest insert time (the lowest track on a tie)
	/// and spawns only that one, so at most one entry enters per frame.
	/// </summary>
	void NoteEnterUpdate()	//音符 类 号码 转换
	{
		NoteEntitySheath minKnockNote = null;
		for (int track = 1; track < 9; track++) {
			//如果 这个轨道还没到最后一个音符
			//剩余音符的插入时间加在轨道上和小于 EnterForwardLengt
			if (enterIndex [track] < noteByTrack [track].Count
			    && GetDistance (noteByTrack [track] [enterIndex [track]].InsertTime) < EnterForwardLength) {
				if (minKnockNote == null || noteByTrack [track] [enterIndex [track]].InsertTime < minKnockNote.InsertTime) {
					minKnockNote = noteByTrack [track] [enterIndex [track]];
				}
			}
		}
		//若最小需要打击音符
		if (minKnockNote != null) {
			// The index advances before spawning; beat lines keep no script, while notes and long
			// notes store the script returned by the red or normal factory.
			enterIndex [minKnockNote.Track]++;
			switch (minKnockNote.Type) {
			case NoteEntity.NoteType.BeatLine:
				noteFactory.EnterBeatLine (minKnockNote.noteEntity as BeatLine);
				break;
			case NoteEntity.NoteType.Note:
				Note note = minKnockNote.noteEntity as Note;
				minKnockNote.noteEntityScript = minKnockNote.isRedLongNote ? 
					noteFactoryRed.EnterNote (note) : noteFactory.EnterNote (note);
				break;
			case NoteEntity.NoteType.LongNote:
				LongNote longNote = minKnockNote.noteEntity as LongNote;
				minKnockNote.noteEntityScript = minKnockNote.isRedLongNote ? 
					noteFactoryRed.EnterLongNote (longNote) : noteFactory.EnterLongNote (longNote);
				break;
			}
		}
	}

	/// <summary>
	/// A touch on the left half of the screen searches tracks 1..4 and the right half tracks 5..8;
	/// the earliest unknocked entry among them is knocked at PlayTicks plus JudgeCompensate.
	/// </summary>
	public void AddTouch(TouchButtonClass.FingerTouch fingerTouch)
	{
		//寻找距离轨道最短的音符
	    NoteEntitySheath minKnockNote = null;
		int track = fingerTouch.touch.position.x < Screen.currentResolution.width / 2 ? 1 : 5;
		for (int i = track; i < track + 4; i++) {
			// Skips entries already knocked so knockIndex always points at the first open one on
			// each track.
			while (knockIndex [i] < noteByTrack [i].Count && noteByTrack [i] [knockIndex [i]].Knocked) {
				knockIndex [i]++;
			}
			if (knockIndex [i] < noteByTrack [i].Count) {
				if (minKnockNote == null || noteByTrack [i] [knockIndex [i]].InsertTime < minKnockNote.InsertTime) {
					minKnockNote = noteByTrack [i] [knockIndex [i]];
				}
			}
		}
		//若未探测到音符则无效
		if (minKnockNote != null) {
			// If the chosen entry is a beat line its Knock returns true and does nothing else; a
			// note with no spawned script returns false.
			minKnockNote.Knock (PlayTicks + JudgeCompensate);
		}
	}
	//无用模块
	public void AddButton(int track)
	{
	}
	//卡顿补正计划 V1
	//	bgm 同源调整
	private void KartunPatchV1()
	{
		// A frame more than eight times shorter than the previous one marks the end of a stall;
		// e.g. 0.2 s followed by 0.016 s triggers, since 0.016 < 0.025. The BGM is then restarted
		// at the position PlayTicks implies.
		if (Time.deltaTime < lastDt / 8) {//卡顿
			if (!string.IsNullOrEmpty (bgmAudioSourceCri.cueName) && bgmAudioSourceCri.status == CriAtomSource.Status.Playing) {
				bgmAudioSourceCri.Stop ();
				// Dividing ticks by 10000 gives milliseconds: 65,000,000 - 5,000,000 ticks give
				// 6000.
				bgmAudioSourceCri.startTime = (int)((PlayTicks - bgmStartTime) / 10000L);
				bgmAudioSourceCri.Play ();
			}
			if (Application.platform != RuntimePlatform.WindowsEditor) {
				Debug.Log ("卡顿");
			}
		}
		lastDt = Time.deltaTime;
	}

	/// <summary>
	/// Grades 0..4 map to animator state names; any other value gives "Default State".
	/// </summary>
	internal string GetJudgeGradeAnimStateName(int judgeGrade) {
		string key = "Default State";  
		switch (judgeGrade) {
		case 0:  
			key = "EX State";  
			break;  
		case 1:  
			key = "Exact State";  
			break;  
		case 2:  
			key = "Great State";  
			break;  
		case 3:  
			key = "Right State";  
			break;  
		case 4:  
			key = "Miss State";  
			break;  
		default:  
			break;  
		}
		return key;
	}

	/// <summary>
	/// Only cue names present in wavFileNames play; the BGM cue goes to its own source with its
	/// start tick recorded for later re-seeking, and any other cue plays on the chart sound source.
	/// </summary>
	public bool PlayWAVById(string wavId)
	{
		if (wavFileNames.ContainsValue (wavId)) {
            if (wavId == bgmId)
            {
                bgmStartTime = PlayTicks;
                bgmAudioSourceCri.cueName = wavId;
                bgmAudioSourceCri.startTime = 0;
                bgmAudioSourceCri.Play();
            }
            else {
				audioSourceCri.Play (wavId);
			}
		}
		return false;
	}


	// 播放打击音
	public void PlayNoteHitEffectSound(float volume)
	{
		hitEffectAudioSourceCri.volume = volume;
		hitEffectAudioSourceCri.Play ("common_note");
	}

	// 播放长音符节点打击音
	public void PlayLongNoteSubHitEffectSound(float volume)
	{
		// Long note segment hits play 0.2 louder than the volume passed in.
		hitEffectAudioSourceCri.volume = volume + 0.2f;
		hitEffectAudioSourceCri.Play ("control_points");
	}


	// 依 insertTime 求 距离
	public float GetDistance(long insertTime)
	{
		float distance = DeadLine;
		long time = PlayTicks;
		float speedL = SpeedL;
		for (int i = speedChangerIndex; i < speedChangerList.Count; i++) {
			if (insertTime < speedChangerList [i].InsertTime) {
				break;
			}
			distance += (speedChangerList [i].InsertTime - time) * speedL;
			time = speedChangerList [i].InsertTime;
			speedL = defaultSpeedL * speedChangerList [i].Changer;
		}
		distance += (insertTime - time) * speedL;

		return distance;
	}

	// 依 insertTime 求 当前速度
	public float GetSpeedL(long insertTime)
	{
		float speedL = SpeedL;
		for (int i = speedChangerIndex; i < speedChangerList.Count; i++) {
			if (insertTime < speedChangerList [i].InsertTime) {
				break;
			}
			speedL = defaultSpeedL * speedChangerList [i].Changer;
		}

		return speedL;
	}

	// 依 insertTime 求 当前节拍
	public long GetBeatTimeL(long insertTime)
	{
		long beatTimeL = BeatTimeL;
		int i = 0;
		while (i < bpmChangerList.Count) {
			if (insertTime <= bpmChangerList[i].InsertTime) {
				break;
			}
			beatTimeL = (long)(6e8f / bpmChangerList[i].Bpm);
			i++;
		}

		return beatTimeL;
	}

	/// <summary>
	/// Does nothing until the pause button has finished fading in. Time scale 0 freezes PlayTicks
	/// and all fades; the BGM is stopped rather than paused, and PlayResume re-seeks it from
	/// PlayTicks.
	/// </summary>
	public void PlayPause()
    {
        if (!pauseButton.enabled)
		{
			return;
		}

		enabled = false;
        Time.timeScale = 0f;
        StopAllCoroutines();
		start = false;
		pauseButton.enabled = false;
		pauseButtonImage.color = Color.clear;
		pauseBgImage.gameObject.SetActive (true);
		audioSourceCri.Pause (true);
		bgmAudioSourceCri.Stop();
		if (metronomePeopleScript)
		{
			metronomePeopleScript.Pause();
		}
	}

	/// <summary>
	/// Restores time scale before starting the 2 s pause-button fade, flags a speed change for
	/// three frames like a speed changer does, and restarts the BGM at the offset PlayTicks -
	/// bgmStartTime in milliseconds.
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
		pauseBgImage.gameObject.SetActive (false);
		start = true;
		SpeedChanged = true;
		speedTree = -2;
		audioSourceCri.Pause (false);
		bgmAudioSourceCri.startTime = (int)((PlayTicks - bgmStartTime) / 10000L);
		bgmAudioSourceCri.Play ();
		if (metronomePeopleScript)
		{
			metronomePeopleScript.Resume();
		}
	}

	/// <summary>
	/// Reloads the current scene without saving.
	/// </summary>
	public void Restart()
	{
		StartCoroutine (WaitingToNextScene (SceneManager.GetActiveScene().name, false));
	}

	/// <summary>
	/// Renames the carried-over song info object to "BackFromSettlement" before leaving for song
	/// selection without saving.
	/// </summary>
	public void BackToSelectScene()
	{
		if(songInfoCore != null)
		{
			songInfoCore.gameObject.name = "BackFromSettlement";
		}
		StartCoroutine (WaitingToNextScene ("SelectSongScene", false));
	}

	/// <summary>
	/// Resets the reverse-color material and time scale first, since a paused game has time scale 0
	/// and the fade loops below would never advance.
	/// </summary>
	IEnumerator WaitingToNextScene(string sceneName, bool isSongOver)
	{
		ReverseMat.SetFloat("_OffsetX", 0f);
		ReverseMat.SetFloat("_OffsetY", 0f);
		ReverseMat.SetFloat("_RevValue", 0f);
		Time.timeScale = 1f;
		// On song end: fades the pause button out over 1 s, hides it, then waits 4 s before the
		// background fade.
		if (isSongOver)
        {
            songOver = true;
            var time = 1f;
            Debug.Log("SongOvering songPlayer.PlayTicks = " + PlayTicks);
            pauseButton.enabled = false;
            pauseBgImage.gameObject.SetActive(false);
            if (metronomePeopleScript)
            {
                metronomePeopleScript.SongOver();
            }
            float timeShift;
            for (timeShift = 0f; timeShift < time; timeShift += Time.deltaTime)
			{
				float progress = timeShift / time;
				pauseButtonImage.color = new Color(1f, 1f, 1f, 1f-progress);
                if (ReverseMat.GetFloat("_RevValue") < 0.5f)
                {
                    ReverseMat.SetFloat("_RevValue", 0f);
                }
                else
                {
                    ReverseMat.SetFloat("_RevValue", 1f-progress);
                }
                yield return 0;
			}
			pauseButton.gameObject.SetActive(false);
			yield return new WaitForSeconds(4f);
		}
        var timeBg = isSongOver ? 1.7f : 1f;
        // Colour correction is enabled only when a song ends on the "in" difficulty; saturation
        // then fades from 1 to 0 while the song background fades in.
        this.colorCorrectionCurves.enabled = songInfoCore != null && songInfoCore.hardMode == "in" && isSongOver;
        for (int i = 0; i < pauseButtons.Length; i++)
		{
			pauseButtons [i].enabled = false;
		}
        selectedSongBgRenderer.enabled = true;

        for (float timeShift = 0f; timeShift < timeBg; timeShift += Time.deltaTime)
		{
			float progress = timeShift / timeBg;
			pauseBgImage.color = new Color(1f, 1f, 1f, 1f-progress);
            selectedSongBgRenderer.color = new Color(1f, 1f, 1f, progress);
            colorCorrectionCurves.saturation = 1f - progress;
            yield return 0;
		}
		pauseBgImage.color = Color.clear;
        selectedSongBgRenderer.color = Color.white;
        colorCorrectionCurves.saturation = 0f;
        // Waits for cleanup (at least 2 s), unloads the song asset bundle only on song end,
        // removes the song cue sheet and then loads the scene.
        yield return StartCoroutine (WaitingClean (2f, isSongOver));
		if (songAssetBundle && isSongOver) {
			AssetBundleManager.UnloadAssetBundleAtPath(assetBundlePath);
		}
		CriAtom.RemoveCueSheet (cueSheetName);
		SceneManager.LoadScene (sceneName);
	}

	/// <summary>
	/// Stops Update, saves the sync value when withSave is set and it is a new record, waits a
	/// frame, returns both note pools and unloads unused assets; the remaining time up to leastTime
	/// is measured in real time so time scale cannot shorten it.
	/// </summary>
	IEnumerator WaitingClean(float leastTime, bool withSave)
	{
		start = false;
		float startTime = Time.realtimeSinceStartup;

		if (withSave && songInfoCore != null) {
			songInfoCore.UpdateSync (comboScript.GetMaxCombo ());
			if (songInfoCore.NewRecordThis) {
				UserMemory.SaveSyncNumber (songInfoCore.SongId, songInfoCore.SyncNumberThis);
			}
		}

		yield return 0;

		//大角们回家
		noteFactory.DestoryToExit();
		if (midTrackRedLongNote) {
			noteFactoryRed.DestoryToExit ();
		}
		//资源一键卸载
		yield return Resources.UnloadUnusedAssets ();
		float remanentTime = leastTime - (Time.realtimeSinceStartup - startTime);
		if (remanentTime > 0f) {
			yield return new WaitForSeconds (remanentTime);
		}
	}

    /// <summary>
    /// Outside the Windows editor, the app being paused pauses play, subject to PlayPause's button
    /// check.
    /// </summary>
    void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus && Application.platform != RuntimePlatform.WindowsEditor)
        {
            PlayPause();
        }
    }

    void OnApplicationFocus(bool focusStatus)
    {
        // Losing focus also pauses, except in the Windows editor.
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

	/// <summary>
	/// Wraps a chart entry in its track list with the runtime script assigned when the entry is
	/// spawned, and whether it uses the red factory.
	/// </summary>
	internal class NoteEntitySheath 
	{
		internal NoteEntity noteEntity;	// 这个时候就放到池子里去~
		bool isBeatLine;
		internal bool isRedLongNote;
		internal INoteEntityScript noteEntityScript;

		internal NoteEntitySheath(NoteEntity noteEntity)
		{
			this.noteEntity = noteEntity;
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
		/// Beat lines always report a successful knock; a note or long note not yet spawned has no
		/// script and returns false; otherwise its script judges the knock time.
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
}
