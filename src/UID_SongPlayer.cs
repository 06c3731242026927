/*
 * Runs one song's gameplay in Unity: it picks the chart and audio from the selected song and
 * player preferences, parses the tab-separated chart lines into per-track note lists, speed and
 * BPM changer lists, background music notes and weather events, then waits until FinishPrepare is
 * set. From then on Update advances PlayTicks, a clock in 100-nanosecond ticks, and uses it to
 * fire background sounds, apply speed and BPM changes, pulse the judge line and spawn notes.
 * Touches come in through AddTouch and are matched against the same per-track lists. Pause,
 * resume, restart and leaving the scene all go through the pause button state and the
 * WaitingToNextScene coroutine.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using System.Diagnostics;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Debug = UnityEngine.Debug;


/// <summary>
/// Acts as the BMS player that note and music note objects call back into for sound and timing, and
/// as the receiver of touch events once TouchButtonClass.Reset has registered it in Awake.
/// </summary>
public class UID_SongPlayer : MonoBehaviour, BMSLib.IBMSPlayer, TouchButtonClass.ITouchResponse {

	public Material ReverseMat;
	public ColorCorrectionCurves colorCorrectionCurves;
	public UID_JudgeMessageScript judgeMessageScript;
	public UID_ComboScript comboScript;
	public UID_NoteFactory noteFactory;
	public UID_WeatherController weatherController;

	public Button pauseButton;
	private Image pauseButtonImage;
	public Button[] pauseButtons;
	public Image pauseBgImage;
	public Sprite pauseBgPadSprite;
	public SpriteRenderer judgeLineLightRenderer;
	public SpriteRenderer selectedSongBgRenderer;
	public SpriteRenderer whiteBgRenderer;
	public Transform cameraGameObject;
	public SpriteRenderer ShowBg;
	public GlowEffect glowEffect;

	private MetronomePeopleScript metronomePeopleScript;

	internal SongInfoCore songInfoCore;
	private string assetBundlePath;
	private AssetBundle songAssetBundle;
	private string cueSheetName;

	bool start;
	float songOverTime;
	bool songOver;

	private string bgmId;
	private long bgmLength;
	private long bgmStartTime;

	Dictionary<string, string> wavFileNames = new Dictionary<string, string>();
	List<BMSLib.SpeedChanger> speedChangerList = new List<BMSLib.SpeedChanger>();
	List<BMSLib.BPMChanger> bpmChangerList = new List<BMSLib.BPMChanger>();
	List<BMSLib.MusicNote> musicNotes = new List<BMSLib.MusicNote>();

	List<NoteEntitySheath>[] noteByTrack = new List<NoteEntitySheath>[9];
	/// <summary>
	/// Wraps a chart note with the script of its spawned on-screen object; noteEntityScript stays
	/// null until NoteEnterUpdate has spawned it.
	/// </summary>
	internal class NoteEntitySheath {
		internal BMSLib.NoteEntity noteEntity;
		bool isBeatLine;
		internal INoteEntityScript noteEntityScript;

		internal NoteEntitySheath (BMSLib.NoteEntity noteEntity) {
			this.noteEntity = noteEntity;
			isBeatLine = noteEntity.Type == BMSLib.NoteEntity.NoteType.BeatLine;
		}

		internal long InsertTime {
			get {
				return noteEntity.InsertTime;
			}
		}

		internal int Track {
			get {
				return noteEntity.Track;
			}
		}

		internal BMSLib.NoteEntity.NoteType Type {
			get {
				return noteEntity.Type;
			}
		}

		internal bool Knocked {
			get {
				return noteEntity.Knocked;
			}
		}

		/// <summary>
		/// A beat line always counts as knocked, and a note whose object has not been spawned yet
		/// refuses the knock, so a touch can only judge notes already on screen.
		/// </summary>
		internal bool Knock (long knockTime) {
			if (isBeatLine) {
				return true;
			} else if (noteEntityScript == null) {
				return false;
			} else {
				return noteEntityScript.Knock (knockTime);
			}
		}

		internal string ToStringKnock () {
			return noteEntity.ToStringKnock ();
		}
	}
	/// <summary>
	/// Per-track index of the next note not yet spawned; it only moves forward, so each track's
	/// list is consumed in the order its lines appear in the chart.
	/// </summary>
	int[] enterIndex = new int[9];
	/// <summary>
	/// Per-track index of the first note not yet knocked, advanced lazily by AddTouch past notes
	/// that are already knocked.
	/// </summary>
	int[] knockIndex = new int[9];

	Color judgeLineDimColor = new Color (1f, 1f, 1f, 0f);

	/// <summary>
	/// X position per track; index 0 is a placeholder, tracks 1 to 4 sit left of centre and 5 to 8
	/// right, matching the screen halves AddTouch uses.
	/// </summary>
	internal float[] TrackX {
		get;
		private set;
	}

	/// <summary>
	/// Distance GetDistance returns for a note whose insert time equals PlayTicks.
	/// </summary>
	internal float DeadLine {
		get {
			return - 170f;
		}
	}
	/// <summary>
	/// Offset in ticks added to the chart's display times; in Awake it is -10000 plus 1000 per step
	/// of the DisplayAdjustment preference, so a preference of 3 gives -7000 ticks.
	/// </summary>
	internal long DisplayAdjustment {
		get;
		private set;
	}
	internal long JudgeCompensate {
		get;
		private set;
	}

	public float BPM {
		get;
		private set;
	}
	public float BeatTime {
		get;
		private set;
	}
	public long BeatTimeL {
		get;
		private set;
	}

	public int SubBeatNumber {
		get;
		private set;
	}

	/// <summary>
	/// Song clock in 100-nanosecond ticks, 10,000,000 per second, advanced only by Update while
	/// start is true.
	/// </summary>
	public long PlayTicks {
		get;
		private set;
	}

	/// <summary>
	/// Set from outside this class; PrepareingToStart polls it each frame and starts play once it
	/// is true.
	/// </summary>
	internal bool FinishPrepare {
		get;
		set;
	}

	internal bool MissVibrate {
		get;
		private set;
	}

	/// <summary>
	/// Stays true for the frame that sets it and the next two Update calls: speedTree goes -2, -1,
	/// 0, and only when it reaches 1 is the flag cleared.
	/// </summary>
	internal bool SpeedChanged {
		get;
		private set;
	}
	/// <summary>
	/// Distance per tick, derived from the song's speed stall divided by 20000; SpeedF is the same
	/// speed per second, so 0.0003 gives 3000.
	/// </summary>
	public float SpeedL {
		get;
		private set;
	}
	public float SpeedF {
		get;
		private set;
	}

	internal HitEffectMode HitEffectSetting {
		get;
		private set;
	}

	private float lastDt;

	/// <summary>
	/// A note is spawned once its distance from GetDistance drops below this value; at SpeedL
	/// 0.0003 that is (8000 + 170) / 0.0003, about 27,233,333 ticks or 2.7 seconds before its time.
	/// </summary>
	internal float EnterForwardLength {
		get {
			return 8000f;
		}
	}

	// Use this for initialization
	void Awake () {
		// Awake does all loading and parsing; every early return leaves start false, so Update
		// stays idle until the scene change begins.
		Resources.UnloadUnusedAssets ();
		Debug.Log ("Stopwatch.Frequency = " + Stopwatch.Frequency + "\nSystemInfo.operatingSystem = " + SystemInfo.operatingSystem);

		// Tracks 1 to 8 are used; index 0 keeps the array aligned with the track numbers in the
		// chart.
		TrackX = new float[] { 0f, -288f, -216f, -143f, -70f, 70f, 143f, 216f, 288f };


		string bmsName = string.Empty, hardMode = string.Empty;
		BMSLib.LongNote lastRootLongNote = null;
		for (int i = 0; i < 9; i++) {
			noteByTrack [i] = new List<NoteEntitySheath> ();
		}
		// Default used unless the chart has a SubBeatNumber line.
		SubBeatNumber = 4;

		bmsName = "jq";
		hardMode = "hard";
		// Adjusts camera, background scale and pause UI per screen ratio; ratios without a case
		// keep the scene's own layout.
		switch (CameraAdapter.GetRatioTypeWithRegular ()) {
		case CameraAdapter.ScreenRatioType.IPad_43:
			Camera.main.fieldOfView = 51.8f;
			selectedSongBgRenderer.transform.localScale = new Vector3 (178.64f, 178.64f, 1);
			pauseBgImage.sprite = pauseBgPadSprite;
			pauseBgImage.rectTransform.sizeDelta = new Vector2 (960, 720);
			break;

		case CameraAdapter.ScreenRatioType.IPhone4_32:
			Camera.main.fieldOfView = 46.7f;
			selectedSongBgRenderer.transform.localScale = new Vector3 (158.45f, 158.45f, 1);

			pauseBgImage.sprite = pauseBgPadSprite;
			pauseBgImage.rectTransform.sizeDelta = new Vector2 (960, 720);
			break;

		case CameraAdapter.ScreenRatioType.MIX_189:
			selectedSongBgRenderer.transform.localScale = new Vector3 (151.7f, 151.7f, 1);
			pauseButton.transform.parent.GetComponent<CanvasScaler> ().screenMatchMode = CanvasScaler.ScreenMatchMode.Shrink;
			pauseButton.transform.localScale = pauseButton.transform.localScale * 1.4f;
			break;

		case CameraAdapter.ScreenRatioType.IPhoneX_199:
			selectedSongBgRenderer.transform.localScale = new Vector3 (164.26f, 164.26f, 1);
			pauseButton.transform.parent.GetComponent<CanvasScaler> ().screenMatchMode = CanvasScaler.ScreenMatchMode.Shrink;
			pauseButton.transform.localScale = pauseButton.transform.localScale * 1.6f;
			metronomePeopleScript = FindObjectOfType<MetronomePeopleScript> ();
			if (metronomePeopleScript) {
				metronomePeopleScript.GetComponent<RectTransform> ().anchoredPosition = new Vector2 (-375, 20);
			}
			break;

		case CameraAdapter.ScreenRatioType.IPad_20_9:
			selectedSongBgRenderer.transform.localScale = new Vector3 (171.8f, 171.8f, 1);
			cameraGameObject.position = new Vector3 (0, -725, -296);
			pauseButton.transform.parent.GetComponent<CanvasScaler> ().screenMatchMode = CanvasScaler.ScreenMatchMode.Shrink;
			metronomePeopleScript = FindObjectOfType<MetronomePeopleScript> ();
			if (metronomePeopleScript) {
				metronomePeopleScript.GetComponent<RectTransform> ().anchoredPosition = new Vector2 (-375, 20);
			}
			break;
		case CameraAdapter.ScreenRatioType.Quan:
			selectedSongBgRenderer.transform.localScale = new Vector3 (209f, 209f, 1);
			cameraGameObject.position = new Vector3 (0, -725, -296);
			pauseButton.transform.parent.GetComponent<CanvasScaler> ().screenMatchMode = CanvasScaler.ScreenMatchMode.Shrink;
			metronomePeopleScript = FindObjectOfType<MetronomePeopleScript> ();
			if (metronomePeopleScript) {
				metronomePeopleScript.GetComponent<RectTransform> ().anchoredPosition = new Vector2 (-375, 20);
			}
			break;
		}

		pauseButton.enabled = false;
		pauseButtonImage = pauseButton.image;
		pauseButtonImage.color = Color.clear;
		pauseBgImage.gameObject.SetActive (false);

		// The stored setting is newline-separated lines of tab-separated fields; the default of a
		// single newline splits into two empty lines.
		string advSceneSettingString = PlayerPrefs.GetString ("AdvSceneSettingString", "\n");
		string[] advSceneSetting = advSceneSettingString.Split ('\n');

		// A line starting with UID_mountainSetting whose second field is 1 hides every mountain
		// controller, checked only when UseSceneSettingOnPlaying is on.
		for (int i = 0; AdvSettingScript.UseSceneSettingOnPlaying && i < advSceneSetting.Length; i++) {
			if (advSceneSetting [i].StartsWith ("UID_mountainSetting") && advSceneSetting [i].Split ('\t') [1] == "1") {
				UID_MountainController[] uid_mcArray = FindObjectsOfType<UID_MountainController>();
				for (int j = 0; j < uid_mcArray.Length; j++) {
					uid_mcArray[j].gameObject.SetActive (false);
				}
			}
		}

		// Without a song package these defaults stay in force and the chart name and difficulty
		// set above are used.
		HitEffectSetting = HitEffectMode.Auto;
		DisplayAdjustment = -10000;
		JudgeCompensate = -430000;
		SongInfoPackageScript songInfoPackageScript = FindObjectOfType<SongInfoPackageScript> ();
		if (songInfoPackageScript != null) {
			songInfoPackageScript.bgRenderer.gameObject.SetActive (false);
			if (songInfoPackageScript.songInfoCore != null) {
				songInfoCore = songInfoPackageScript.songInfoCore;
				songInfoCore.gameObject = songInfoPackageScript.gameObject;
				bmsName = songInfoCore.bmsCoreName;
				hardMode = songInfoCore.hardMode;
				SpeedL = songInfoCore.SpeedStall / 20000f;
				HitEffectSetting = (HitEffectMode)PlayerPrefs.GetInt ("SoundHelper", 0);
				// JudgeCompensate moves 10000 ticks earlier per preference step, so a preference
				// of 2 gives -430000 - 20000 = -450000 ticks.
				DisplayAdjustment += PlayerPrefs.GetInt ("DisplayAdjustment", 0) * 1000;
				JudgeCompensate += PlayerPrefs.GetInt ("JudgeCompensate", 0) * -10000;

				// Without a purchase record the player is sent back to song selection before any
				// chart or audio is loaded.
				if (!UserMemory.HasPurchaseId (songInfoCore.ProductId, false)) {
					Debug.LogWarning ("存档中没有购买记录 " + songInfoCore.ProductId);
					BackToSelectScene ();
					return;
				}

				selectedSongBgRenderer.sprite = songInfoCore.LoadSongBgImmediately ();
				whiteBgRenderer.enabled = true;
				whiteBgRenderer.color = Color.white;
			}
		}

		MissVibrate = PlayerPrefs.GetInt ("MissVibrate", 0) == 0 ? false : true;
		BMSLib.JudgeGrade.Reset ();
		TouchButtonClass.Reset (this);

		// The cue sheet, the chart resource and the asset bundle path are all derived from the
		// same bmsName, so they must share that name.
		cueSheetName = "song_" + bmsName;
		string acbName = cueSheetName + ".acb";
		string bmsPath = "Song/" + bmsName + "_ios/";
		string bmsNameWithHardMode = bmsName + "_" + hardMode;
		bmsNameWithHardMode += "_encrypt";
		TextAsset bms = Resources.Load (bmsPath + bmsNameWithHardMode) as TextAsset;
		assetBundlePath = "/Song/song_" + bmsName + ".assetbundle";
		songAssetBundle = AssetBundleManager.GetAssetBundleAtPath (assetBundlePath);

		// With OBB storage the acb files are copied from streaming assets to persistent data and
		// registered from there; otherwise acbName stays the bare file name.
		if (AssetBundleManager.UseObb ()) {
			string acbPath1 = Application.persistentDataPath + "/SongAcb/enterSceneSound.acb";
			AssetBundleManager.CopyForObb (Application.streamingAssetsPath + "/enterSceneSound.acb", acbPath1);
			CriAtom.AddCueSheet ("enterSceneSound", acbPath1, string.Empty, null);
			acbName = Application.persistentDataPath + "/SongAcb/song_" + bmsName + ".acb";
			AssetBundleManager.CopyForObb (Application.streamingAssetsPath + "/" + cueSheetName + ".acb", acbName);
			string acbPath2 = Application.persistentDataPath + "/SongAcb/hitEffect.acb";
			AssetBundleManager.CopyForObb (Application.streamingAssetsPath + "/hitEffect.acb", acbPath2);
			CriAtom.AddCueSheet ("hitEffect", acbPath2, string.Empty, null);
		}
		CriAtom.AddCueSheet (cueSheetName, acbName, string.Empty, null);
		CriAtomCueSheet cueSheet = CriAtom.GetCueSheet (cueSheetName);

		string bmsText = AssetBundleManager.GetBmsText (bms);
		// A missing chart asset, unreadable chart text or a cue sheet without an acb ends loading
		// and returns to song selection.
		if (bms == null || bmsText == null || cueSheet.acb == null) {
			Debug.LogError ("未找到谱面\t" + bmsNameWithHardMode);
			BackToSelectScene ();
			return;
		}

		string[] lines = bmsText.Split ('\n');

		string[] oneLine;
		string key;
		CriAtomEx.CueInfo cueInfo = default(CriAtomEx.CueInfo);

		// Each line is a key followed by tab-separated fields; lines with fewer than two fields
		// are skipped, and the number of fields each key reads is fixed by its branch.
		foreach (string oneLineOneLine in lines) {
			oneLine = oneLineOneLine.Split ('\t');
			if (oneLine.Length < 2) {
				continue;
			}
			key = oneLine [0];

			// BeatTime is seconds per beat and BeatTimeL the same in ticks: BPM 120 gives 0.5
			// seconds and 5,000,000 ticks.
			if (key.Equals ("BPM")) {
				BPM = float.Parse (oneLine [1], System.Globalization.CultureInfo.InvariantCulture);
				BeatTime = 60f / BPM;
				BeatTimeL = (long)(BeatTime * 1e7f);
				Debug.Log ("BeatTime = " + BeatTime);
			} else if (key.Equals ("SubBeatNumber")) {
				SubBeatNumber = int.Parse (oneLine [1]);
			} else if (key.Equals ("WAV")) {
				string wavNumberString = oneLine [1];
				string wavString = oneLine [2];
				cueSheet.acb.GetCueInfo (wavString, out cueInfo);
				if (cueInfo.length > 0) {
					wavFileNames.Add (wavNumberString, wavString);
					// The longest cue becomes the background music; its length divided by 1000 is
					// later multiplied by 10,000,000 ticks in songOverTime, so it is handled as
					// seconds.
					if (string.IsNullOrEmpty (bgmId) || cueInfo.length / 1000 > bgmLength) {
						bgmId = wavString;
						bgmLength = cueInfo.length / 1000;
					}
				}
			} else if (key.Equals ("NoteFactoryPrepare")) {
				int normalSpeed = int.Parse (oneLine [1]);
				int missNoteNumber = int.Parse (oneLine [2]);
				int longNoteHolderNumber = int.Parse (oneLine [3]);
				int longNoteRingNumber = int.Parse (oneLine [4]);
				noteFactory.NoteFactoryPrepare (normalSpeed, missNoteNumber, longNoteHolderNumber, longNoteRingNumber);
			} else if (key.Equals ("SpeedChange")) {
				// Changer and BPM times get DisplayAdjustment added so they line up with the
				// adjusted note times.
				long insertTime = long.Parse (oneLine [1]) + DisplayAdjustment;
				float speedChanger = float.Parse (oneLine [2], System.Globalization.CultureInfo.InvariantCulture);
				speedChangerList.Add (new BMSLib.SpeedChanger (insertTime, speedChanger));
			} else if (key.Equals ("BPMChanger")) {
				long insertTime = long.Parse (oneLine [1]) + DisplayAdjustment;
				float bpm = float.Parse (oneLine [2], System.Globalization.CultureInfo.InvariantCulture);
				bpmChangerList.Add (new BMSLib.BPMChanger (insertTime, bpm));
			} else if (key.Equals ("MusicNote")) {
				// Music notes keep the raw chart time and are dropped when their wav number was
				// not registered.
				long insertTime = long.Parse (oneLine [1]);
				string wav = oneLine [3];
				if (wavFileNames.ContainsKey (wav)) {
					BMSLib.MusicNote m = new BMSLib.MusicNote (insertTime, int.Parse (oneLine [2]), wavFileNames [wav], this);
					musicNotes.Add (m);
				}
			} else if (key.Equals ("Note")) {
				// An unknown wav number becomes an empty string, so the note is still playable and
				// only its sound is missing.
				long insertTime = long.Parse (oneLine [1]);
				int track = int.Parse (oneLine [2]);
				string wav = oneLine [3];
				wav = wavFileNames.ContainsKey (wav) ? wavFileNames [wav] : string.Empty;
				BMSLib.Note n = new BMSLib.Note (insertTime + DisplayAdjustment, track, wav, this);
				noteByTrack [track].Add (new NoteEntitySheath (n));
			} else if (key.Equals ("LongNote")) {
				// Long note start and end both get DisplayAdjustment; the root is remembered so
				// following LongNoteSub lines can attach to it.
				long insertTime = long.Parse (oneLine [1]) + DisplayAdjustment;
				int track = int.Parse (oneLine [2]);
				string wav = oneLine [3];
				long endTime = long.Parse (oneLine [4]) + DisplayAdjustment;

				wav = wavFileNames.ContainsKey (wav) ? wavFileNames [wav] : string.Empty;
				BMSLib.LongNote ln = new BMSLib.LongNote (insertTime, track, wav, endTime, this);
				noteByTrack [track].Add (new NoteEntitySheath (ln));

				lastRootLongNote = ln;
			} else if (key.Equals ("LongNoteSub")) {
				long insertTime = long.Parse (oneLine [1]) + DisplayAdjustment;
				int track = int.Parse (oneLine [2]);
				string wav = oneLine [3];
				long endTime = long.Parse (oneLine [4]) + DisplayAdjustment;
				int status = int.Parse (oneLine [5]);

				wav = wavFileNames.ContainsKey (wav) ? wavFileNames [wav] : string.Empty;
				lastRootLongNote.AddSub (insertTime, track, wav, endTime, status);
			}

			// Weather lines are handled only when the first advanced scene setting line has 0 as
			// its second field; every other key was already handled above.
			if (advSceneSetting [0].Split ('\t') [1] != "0") {
				continue;
			}

			if (key.Equals ("ReverseColor")) {
				long startTime = long.Parse (oneLine [1]);
				float offsetX = float.Parse (oneLine [2], System.Globalization.CultureInfo.InvariantCulture);
				long endTime = long.Parse (oneLine [3]);
				weatherController.AddReverseColor (startTime, offsetX, endTime, ReverseMat);
			} else if (key.Equals ("MoveCamera")) {
				long tick = long.Parse (oneLine [1]);
				string str = oneLine [2];
				weatherController.AddMoveCamera (tick, str, ReverseMat);
			} else if (key.Equals ("ChangeColor R")) {
				long tick = long.Parse (oneLine [1]);
				string str = oneLine [2];
				long endT = long.Parse (oneLine [3]);
				weatherController.AddChangeColorR (tick, str, endT, glowEffect);
			} else if (key.Equals ("ChangeColor B")) {
				long tick = long.Parse (oneLine [1]);
				string str = oneLine [2];
				long endT = long.Parse (oneLine [3]);
				weatherController.AddChangeColorB (tick, str, endT, glowEffect);
			} else if (key.Equals ("ChangeColor G")) {
				long tick = long.Parse (oneLine [1]);
				string str = oneLine [2];
				long endT = long.Parse (oneLine [3]);
				weatherController.AddChangeColorG (tick, str, endT, glowEffect);
			} else if (key.Equals ("ShowBg")) {
				long tick = long.Parse (oneLine [1]);
				string str = oneLine [2];
				long endT = long.Parse (oneLine [3]);
				weatherController.AddShowBg (tick, str, endT, ShowBg);
			}
		}

		// Three separate sources keep background music, other chart sounds and hit effect sounds
		// from cutting each other off.
		bgmAudioSourceCri = new GameObject ("bgmSourceCri").AddComponent<CriAtomSource> ();
		bgmAudioSourceCri.use3dPositioning = false;
		bgmAudioSourceCri.androidUseLowLatencyVoicePool = true;
		audioSourceCri = new GameObject ("audioSourceCri").AddComponent<CriAtomSource> ();
		audioSourceCri.use3dPositioning = false;
		audioSourceCri.androidUseLowLatencyVoicePool = true;
		hitEffectAudioSourceCri = new GameObject ("hitEffectAudioSourceCri").AddComponent<CriAtomSource> ();
		hitEffectAudioSourceCri.use3dPositioning = false;
		hitEffectAudioSourceCri.androidUseLowLatencyVoicePool = true;

		// The metronome people stay hidden until EnteringEffect finishes and get a reference back
		// to this player.
		metronomePeopleScript = FindObjectOfType<MetronomePeopleScript> ();
		if (metronomePeopleScript) {
			metronomePeopleScript.gameObject.SetActive (false);
			metronomePeopleScript.songPlayer = this;
		}
		comboScript.metronomePeopleScript = metronomePeopleScript;

		// Song end time in ticks, from the song package's length or else the background music
		// length: 120 seconds gives 1,200,000,000 ticks.
		songOverTime = 10000000f * (songInfoCore != null ? songInfoCore.songLength : bgmLength);

		// A missing or zero speed falls back to 0.0003; defaultSpeedL keeps this base for speed
		// changers to multiply.
		SpeedL = SpeedL > 0 ? SpeedL : 0.0003f;
		defaultSpeedL = SpeedL;
		SpeedF = SpeedL * 10000000f;
		Debug.Log ("note move length after enter = " + EnterForwardLength);

		/*
		 * 谱面时间是从note下降的时刻开始算
		 * 也就是从enter updt开始算
		 * 需要前移
		 * */
		PlayTicks = -50000000;

		// PlayTicks has just been set to -50,000,000, five seconds before chart time zero, and
		// stays there until PrepareingToStart sets start.
		StartCoroutine (PrepareingToStart ());
	}

	private CriAtomSource bgmAudioSourceCri;
	private CriAtomSource audioSourceCri;
	private CriAtomSource hitEffectAudioSourceCri;

	private int speedTree;
	private float defaultSpeedL;
	int speedChangerIndex;
	int bpmChangerIndex;
	int musicNoteIndex;

	/// <summary>
	/// 播放准备，当准备好以后进行游戏
	/// </summary>
	private IEnumerator PrepareingToStart () {
		// Yields once per frame until another component sets FinishPrepare.
		while (!FinishPrepare) {
			yield return 0;
		}

		// Enabling the component and setting start together let Update begin advancing PlayTicks.
		enabled = true;
		start = true;
		weatherController.StartPlay ();
		Debug.Log ((songInfoCore != null ? songInfoCore.RealName : string.Empty) + " start play");
		StartCoroutine (EnteringEffect ());
		// The pause button fades in over one second after five seconds and only becomes clickable
		// afterwards, which also blocks PlayPause until then.
		StartCoroutine (DimingInPauseButton (5f, 1f));
	}

	private void Start () {
	}

	private IEnumerator EnteringEffect () {
		// Fades the song background out over 1.1 seconds, waits 0.8 seconds, fades the white layer
		// out over 4 seconds, then shows the metronome people.
		audioSourceCri.Play ("UID_enterSceneSound");

		float time = 1.1f;
		for (float timeShift = 0; timeShift < time; timeShift += Time.deltaTime) {
			float progress = timeShift / time;
			selectedSongBgRenderer.color = new Color (1, 1, 1, 1 - progress);
			yield return 0;
		}
		selectedSongBgRenderer.enabled = false;

		yield return new WaitForSeconds (0.8f);
		time = 4f;
		for (float timeShift = 0; timeShift < time; timeShift += Time.deltaTime) {
			float progress = timeShift / time;
			whiteBgRenderer.color = new Color (1, 1, 1, 1 - progress);
			yield return 0;
		}

		if (metronomePeopleScript) {
			metronomePeopleScript.gameObject.SetActive (true);
		}
		whiteBgRenderer.enabled = false;
	}

	private IEnumerator DimingInPauseButton (float waitTime, float time) {
		// WaitForSeconds uses scaled time, so with timeScale 0 during a pause the wait does not
		// progress.
		yield return new WaitForSeconds (waitTime);
		{
			for (float timeShift = 0; timeShift < time; timeShift += Time.deltaTime) {
				float progress = timeShift / time;
				pauseButtonImage.color = new Color (1f, 1f, 1f, progress);
				yield return 0;
			}
			// Enabling the button last is what PlayPause checks, so pausing is ignored for the
			// whole fade.
			pauseButton.enabled = true;
			pauseButtonImage.color = Color.white;
		}
	}

	/// <summary>
	/// 处理BPM变化器、速度变化器、音符出现
	/// </summary>
	private void Update () {
		// Nothing runs before play starts, while paused or once WaitingClean has cleared start.
		if (!start) {
			return;
		}

		// Time.deltaTime in seconds times 1e7 gives ticks; a 60 fps frame adds about 166,666.
		PlayTicks += (long)(Time.deltaTime * 1e7f);

		// songOver is set inside the coroutine, so the check keeps the end-of-song sequence from
		// being started again on later frames.
		if (songOverTime < PlayTicks && !songOver) {
			StartCoroutine (WaitingToNextScene ("SettlementScene", true));
		}

		// Music notes are fired ScriptDelay ticks ahead of their time; several can fire in one
		// frame, and the index only advances, so they must be in time order.
		for (; musicNoteIndex < musicNotes.Count; musicNoteIndex++) {
			if (musicNotes [musicNoteIndex].InsertTime <= PlayTicks + BMSLib.JudgeGrade.ScriptDelay) {
				musicNotes [musicNoteIndex].Knock (PlayTicks);
			} else {
				break;
			}
		}

		// Runs before this frame's changer check, so a flag set below survives until the next
		// frames count speedTree up.
		if (SpeedChanged) {
			speedTree++;
			SpeedChanged = speedTree > 0 ? false : true;
		}
		// At most one speed changer and one BPM changer are applied per frame.
		if (speedChangerIndex < speedChangerList.Count) {
			if (speedChangerList [speedChangerIndex].InsertTime <= PlayTicks) {
				SpeedL = defaultSpeedL * speedChangerList [speedChangerIndex++].Changer;
				SpeedF = SpeedL * 10000000f;
				Debug.Log ("speed change\tSpeedL = " + SpeedL);
				SpeedChanged = true;
				speedTree = -2;
			}
		}
		if (bpmChangerIndex < bpmChangerList.Count) {
			if (bpmChangerList [bpmChangerIndex].InsertTime <= PlayTicks) {
				BPM = bpmChangerList [bpmChangerIndex++].Bpm;
				BeatTime = 60 / BPM;
				BeatTimeL = (long)(BeatTime * 1e7f);
				Debug.Log ("BPM changed " + BPM + "\tBeatTime = " + BeatTime);
			}
		}

		// p is the position within a four-beat bar from 0 to 1; sin(2πp + π/2) is cos(2πp), so the
		// judge line is full white at the bar start and fully dim halfway through. Negative
		// PlayTicks give a negative remainder, which cos treats the same.
		float p = (float)(PlayTicks % (BeatTimeL * 4)) / (BeatTimeL * 4);

		judgeLineLightRenderer.color = Color.Lerp (judgeLineDimColor, Color.white, (Mathf.Sin (p * Mathf.PI * 2 + Mathf.PI / 2) + 1) / 2);

		// Spawning runs before touch processing so a note entering this frame can already be
		// judged.
		NoteEnterUpdate ();
		TouchButtonClass.UpdateTouchs ();

		KartunPatchV1 ();
	}

	/// <summary>
	/// Spawns at most one note per frame: among tracks 1 to 8 it picks the earliest next note
	/// already within EnterForwardLength, advances that track's enterIndex, and creates a note or
	/// long note object through the factory. Beat lines advance the index without getting a script.
	/// </summary>
	private void NoteEnterUpdate () {
		NoteEntitySheath maxOne = null;
		for (int i = 1; i < 9; i++) {
			if (enterIndex [i] < noteByTrack [i].Count && GetDistance (noteByTrack [i] [enterIndex [i]].InsertTime) < EnterForwardLength) {
				if (maxOne == null || noteByTrack [i] [enterIndex [i]].InsertTime < maxOne.InsertTime) {
					maxOne = noteByTrack [i] [enterIndex [i]];
				}
			}
		}

		if (maxOne != null) {
			enterIndex [maxOne.Track]++;
			if (maxOne.Type == BMSLib.NoteEntity.NoteType.Note) {
				maxOne.noteEntityScript = noteFactory.EnterNote (maxOne.noteEntity as BMSLib.Note);
			} else if (maxOne.Type == BMSLib.NoteEntity.NoteType.LongNote) {
				maxOne.noteEntityScript = noteFactory.EnterLongNote (maxOne.noteEntity as BMSLib.LongNote);
			}
		}
	}

	/// <summary>
	/// The touch's x position picks tracks 1 to 4 on the left half of the screen width or 5 to 8 on
	/// the right; the earliest unknocked note across those four tracks receives the knock at
	/// PlayTicks plus JudgeCompensate.
	/// </summary>
	public void AddTouch (TouchButtonClass.FingerTouch fingerTouch) {
		NoteEntitySheath noteEntity = null;
		int track = fingerTouch.touch.position.x < Screen.currentResolution.width / 2 ? 1 : 5;
		for (int i = track; i < track + 4; i++) {
			// Knocked notes are skipped permanently by moving knockIndex past them.
			while (knockIndex [i] < noteByTrack [i].Count && noteByTrack [i] [knockIndex [i]].Knocked) {
				knockIndex [i]++;
			}
			if (knockIndex [i] < noteByTrack [i].Count) {
				if (noteEntity == null || noteByTrack [i] [knockIndex [i]].InsertTime < noteEntity.InsertTime) {
					noteEntity = noteByTrack [i] [knockIndex [i]];
				}
			}
		}

		if (noteEntity != null && noteEntity.Knock (PlayTicks + JudgeCompensate)) {
		}
	}

	/// <summary>
	/// 播放图像卡顿时bgm产生{0}的修补
	/// </summary>
	private void KartunPatchV1 () {
		// A frame shorter than one eighth of the previous one restarts the background music at the
		// position PlayTicks implies: (PlayTicks - bgmStartTime) / 10000 is milliseconds, so
		// 25,000,000 ticks restarts at 2500 ms.
		if (Time.deltaTime < lastDt / 8) {
			if (!string.IsNullOrEmpty (bgmAudioSourceCri.cueName) && bgmAudioSourceCri.status == CriAtomSource.Status.Playing) {
				bgmAudioSourceCri.Stop ();
				bgmAudioSourceCri.startTime = (int)((PlayTicks - bgmStartTime) / 10000);
				bgmAudioSourceCri.Play ();
			}
			if (Application.platform != RuntimePlatform.WindowsEditor) {
				Debug.Log ("卡顿");
			}
		}
		lastDt = Time.deltaTime;
	}

	/// <summary>
	/// Maps judge grades 0 to 4 to animator state names; any other value gets Default State.
	/// </summary>
	internal string GetJudgeGradeAnimStateName (int judgeGrade) {
		string stateName = "Default State";
		switch (judgeGrade) {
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
		default:
			break;
		}
		return stateName;
	}

	/// <summary>
	/// Only wav names registered from the chart play; the background music cue records PlayTicks as
	/// its start so pause and frame patches can compute its offset. The method returns false in
	/// every case.
	/// </summary>
	public bool PlayWAVById (string wavId) {
		if (wavFileNames.ContainsValue (wavId)) {
			if (wavId.Equals (bgmId, System.StringComparison.Ordinal)) {
				bgmStartTime = PlayTicks;
				bgmAudioSourceCri.cueName = wavId;
				bgmAudioSourceCri.startTime = 0;
				bgmAudioSourceCri.Play ();
			} else {
				audioSourceCri.Play (wavId);
			}
		}
		return false;
	}

	public void PlayNoteHitEffectSound (float volume) {
		hitEffectAudioSourceCri.volume = volume;
		hitEffectAudioSourceCri.Play ("common_note");
	}

	public void PlayLongNoteSubHitEffectSound (float volume) {
		// Long note sub hits play 0.2 louder than the volume passed in.
		hitEffectAudioSourceCri.volume = volume + 0.2f;
		hitEffectAudioSourceCri.Play ("control_points");
	}

	/// <summary>
	/// 根据offsetTicks获得距离 获得叠加的distance
	/// speedL 长度（默认）/ 毫秒
	/// 返回值是总距离 并非相对于currentDistance的距离
	/// SpeedL单位值 保证offset一致
	/// </summary>
	public float GetDistance (long insertTime) {
		// Walks the pending speed changers up to insertTime, adding each segment's ticks times its
		// speed. Example with SpeedL 0.0003, a doubling changer 10,000,000 ticks ahead and a note
		// 20,000,000 ticks ahead: -170 + 3000 + 6000 = 8830.
		float totalDistance = DeadLine;
		long currentTime = PlayTicks;
		float speedL = SpeedL;
		for (int i = speedChangerIndex; i < speedChangerList.Count; i++) {
			if (insertTime < speedChangerList [i].InsertTime) {
				break;
			}
			totalDistance += (speedChangerList [i].InsertTime - currentTime) * speedL;
			currentTime = speedChangerList [i].InsertTime;
			speedL = defaultSpeedL * speedChangerList [i].Changer;
		}
		totalDistance += (insertTime - currentTime) * speedL;
		return totalDistance;
	}

	/// <summary>
	/// 获得未来某时刻的速度
	/// </summary>
	public float GetSpeedL (long insertTime) {
		// A changer whose time equals insertTime already applies; with no pending changer before
		// insertTime the current SpeedL is returned.
		float speedL = SpeedL;
		for (int i = speedChangerIndex; i < speedChangerList.Count; i++) {
			if (insertTime < speedChangerList [i].InsertTime) {
				break;
			}
			speedL = defaultSpeedL * speedChangerList [i].Changer;
		}
		return speedL;
	}

	/// <summary>
	/// 获得未来某时刻的拍子
	/// </summary>
	public long GetBeatTimeL (long insertTime) {
		// Scans every BPM changer from the start of the list, not only pending ones; a changer at
		// exactly insertTime does not yet apply. 6e8 divided by BPM is ticks per beat, the same as
		// BeatTimeL, so 120 gives 5,000,000.
		long beatTimeL = BeatTimeL;
		int i = 0;
		for (; i < bpmChangerList.Count; i++) {
			if (insertTime <= bpmChangerList [i].InsertTime) {
				break;
			}
			beatTimeL = (long)(6e8f / bpmChangerList [i].Bpm);
		}

		return beatTimeL; 
	}

	/// <summary>
	/// Ignored while the pause button is disabled, which covers the intro fade, the fade after
	/// resume and the end of the song.
	/// </summary>
	public void PlayPause () {
		if (!pauseButton.enabled) {
			return;
		}
		start = false;
		// Disabling the component and clearing start freeze PlayTicks; StopAllCoroutines also
		// halts any entering or fade coroutine still running.
		this.enabled = false;

		Time.timeScale = 0;

		StopAllCoroutines ();

		pauseButton.enabled = false;
		pauseButtonImage.color = Color.clear;
		pauseBgImage.gameObject.SetActive (true);

		audioSourceCri.Pause (true);
		// The background music is stopped rather than paused; PlayResume restarts it from the
		// offset computed from PlayTicks.
		bgmAudioSourceCri.Stop ();

		if (metronomePeopleScript) {
			metronomePeopleScript.Pause ();
		}
	}

	/// <summary>
	/// Resets the speed-change window with speedTree -2 as a speed changer does, and restarts
	/// background music at (PlayTicks - bgmStartTime) / 10000 milliseconds.
	/// </summary>
	public void PlayResume () {
		this.enabled = true;

		Time.timeScale = 1;
		StartCoroutine ( DimingInPauseButton (2f, 1f));

		selectedSongBgRenderer.enabled = false;
		selectedSongBgRenderer.color = Color.clear;
		pauseButton.enabled = false;
		pauseButton.image.color = Color.clear;

		pauseBgImage.gameObject.SetActive (false);

		start = true;
		SpeedChanged = true;
		speedTree = -2;

		audioSourceCri.Pause (false);
		bgmAudioSourceCri.startTime = (int)((PlayTicks - bgmStartTime) / 10000);
		bgmAudioSourceCri.Play ();

		if (metronomePeopleScript) {
			metronomePeopleScript.Resume ();
		}
	}

	/// <summary>
	/// Reloads the current scene without saving results or unloading the song asset bundle.
	/// </summary>
	public void Restart () {
		StartCoroutine (WaitingToNextScene (SceneManager.GetActiveScene ().name, false));
	}

	public void BackToSelectScene () {
		if (songInfoCore != null) {
			// Renames the song package object before leaving for song selection.
			songInfoCore.gameObject.name = "BackFromSettlement";
		}
		StartCoroutine (WaitingToNextScene ("SelectSongScene", false));
	}

	/// <summary>
	/// Shared exit path: resets the reverse material, plays the end-of-song fade when isSongOver is
	/// true, fades the song background back in, cleans up and then loads sceneName.
	/// </summary>
	private IEnumerator WaitingToNextScene (string sceneName, bool isSongOver) {
		ReverseMat.SetFloat ("_OffsetX", 0);
		ReverseMat.SetFloat ("_OffsetY", 0);
		ReverseMat.SetFloat ("_RevValue", 0);
		Time.timeScale = 1;

		if (isSongOver) {
			songOver = true;
			Debug.Log ("SongOvering songPlayer.PlayTicks = " + (PlayTicks));

			pauseButton.enabled = false;
			pauseBgImage.gameObject.SetActive (false);

			if (metronomePeopleScript) {
				metronomePeopleScript.SongOver ();
			}

			float pauseImageOverTime = 1f;
			for (float timeShift = 0; timeShift < pauseImageOverTime; timeShift += Time.deltaTime) {
				float progress = timeShift / pauseImageOverTime;
				pauseButton.image.color = new Color (1, 1, 1, 1 - progress);
				// A reverse value under 0.5 is dropped to 0 at once; otherwise it fades down with
				// the progress.
				if (ReverseMat.GetFloat ("_RevValue") < 0.5f) {
					ReverseMat.SetFloat ("_RevValue", 0);
				} else {
					ReverseMat.SetFloat ("_RevValue", 1 - progress);
				}
				yield return 0;
			}
			pauseButton.gameObject.SetActive (false);
			yield return new WaitForSeconds (4f);
		}

		float bgTime = isSongOver ? 1.7f : 1f;
		// The colour curves are enabled only when the song ended normally on difficulty in;
		// saturation then fades from 1 to 0 with the background.
		colorCorrectionCurves.enabled = songInfoCore != null && songInfoCore.hardMode == "in" && isSongOver ? true : false;
		for (int i = 0; i < pauseButtons.Length; i++) {
			pauseButtons[i].enabled = false;
		}
		selectedSongBgRenderer.enabled = true;
		for (float timeShift = 0; timeShift < bgTime; timeShift += Time.deltaTime) {
			float progress = timeShift / bgTime;
			pauseBgImage.color = new Color (1, 1, 1, 1 - progress);
			selectedSongBgRenderer.color = new Color (1, 1, 1, progress);
			colorCorrectionCurves.saturation = 1 - progress;
			yield return 0;
		}
		pauseBgImage.color = Color.clear;
		selectedSongBgRenderer.color = Color.white;
		colorCorrectionCurves.saturation = 0;

		// WaitingClean clears start, so Update stops before the notes are destroyed.
		yield return StartCoroutine (WaitingClean (2, isSongOver));

		// The asset bundle is unloaded only after a finished song; the cue sheet is removed on
		// every exit.
		if (songAssetBundle && isSongOver) {
			AssetBundleManager.UnloadAssetBundleAtPath (assetBundlePath);
		}
		CriAtom.RemoveCueSheet (cueSheetName);
		
		SceneManager.LoadScene (sceneName);
		yield break;
	}

	private IEnumerator WaitingClean (float leastTime, bool withSave) {
		start = false;
		// 防止貼圖重複摧毀造成的資源報錯，且能夠讓游戲結束後稍等再跳轉下一场景，以达到浮謔厣顟B的效果
		float startTime = Time.realtimeSinceStartup;

		// Results are stored only when a finished song came from a song package, and the sync
		// number is saved only when it is a new record.
		if (withSave && songInfoCore != null) {
			songInfoCore.UpdateSync ( comboScript.GetMaxCombo ( ) );
			if ( songInfoCore.NewRecordThis ) {
				UserMemory.SaveSyncNumber ( songInfoCore.SongId, songInfoCore.SyncNumberThis );
			}
		}

		yield return 0;
		noteFactory.DestoryToExit ();
		yield return Resources.UnloadUnusedAssets ();

		// Measured with real time so the wait still runs when timeScale is not 1; the whole clean
		// step lasts at least leastTime seconds.
		float remanentTime = leastTime - (Time.realtimeSinceStartup - startTime);
		if (remanentTime > 0) {
			yield return new WaitForSeconds (remanentTime);
		}
	}

	/// <summary>
	/// Losing focus or going to the background pauses play outside the Windows editor, subject to
	/// the pause button check in PlayPause.
	/// </summary>
	void OnApplicationPause (bool pauseStatus) {
		if (pauseStatus && Application.platform != RuntimePlatform.WindowsEditor) {
			PlayPause ();
		}
	}

	void OnApplicationFocus (bool focusStatus) {
		if (!focusStatus && Application.platform != RuntimePlatform.WindowsEditor) {
			PlayPause ();
		}
		Debug.Log ("OnApplicationFocus focusStatus = " + focusStatus);
	}

	void OnApplicationQuit () {
		Debug.Log ("OnApplicationQuit");
	}

	/// <summary>
	/// Counts calls per track and alternates the result: the first call for a track returns -1, the
	/// second 1, and so on.
	/// </summary>
	internal int UIDFlipByTrackAndNumber (int track) {
		numberByTrack [track]++;
		return numberByTrack [track] % 2 == 0 ? 1 : -1;
	}
	int[] numberByTrack = new int[10];

}
