/*
 * Runs one chart-playing session: on Awake it lays out the scene for the screen's aspect ratio,
 * reads player settings, registers the song's audio cue sheets, and parses a tab-separated chart
 * text into per-track note lists, timed speed and BPM changes, background sound events and visual
 * effect events. Once FinishPrepare is set from outside, Update advances a tick clock (PlayTicks,
 * in TimeSpan ticks) and uses it to fire sound events, apply pending speed and BPM changes, spawn
 * notes that come within EnterForwardLength of the judge line, and poll touches. AddTouch judges a
 * touch against the earliest unknocked note on that half of the lanes, shifted by JudgeCompensate.
 * Pause, resume, restart and song end all share the same clock, audio sources and scene-transition
 * coroutine, which saves the result, frees resources and loads the next scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Diagnostics;
using System;
using System.Linq;
using BMSLib;
using Debug = UnityEngine.Debug;

public class UIC_SongPlayer : MonoBehaviour, IBMSPlayer, TouchButtonClass.ITouchResponse
{
	public Material ReverseMat;
	public ColorCorrectionCurves colorCorrectionCurves;
	public UIC_JudgeMessageScript judgeMessageScript;
	public UIC_ComboScript comboScript;
	public UIC_NoteFactory noteFactory;
	public UIC_CurtainController curtainController;
	public UIC_WeatherController weatherController;
	private MetronomePeopleScript metronomePeopleScript;

	internal SongInfoCore songInfoCore;
	/// <summary>
	/// Maps the chart's WAV tag to its cue name; only cues with a positive length in the cue sheet
	/// get an entry, so note tags that are missing here fall back to an empty cue name.
	/// </summary>
	private Dictionary<string, string> wavFileNames = new Dictionary<string, string>();
	/// <summary>
	/// Speed and BPM changer lists, like the note lists, are walked with forward-only cursors, so
	/// they rely on the chart listing events in ascending time.
	/// </summary>
	private List<SpeedChanger> speedChangerList = new List<SpeedChanger>();
	private List<BPMChanger> bpmChangerList = new List<BPMChanger>();
	private List<MusicNote> musicNotes = new List<MusicNote>();
	/// <summary>
	/// One list per track index 0..8, filled in chart order; the enter and touch scans only look at
	/// tracks 1..8.
	/// </summary>
	private List<NoteEntitySheath>[] noteByTrack = new List<NoteEntitySheath>[9];
	/// <summary>
	/// Per-track cursor to the next note that has not yet been spawned by NoteEnterUpdate.
	/// </summary>
	private int[] enterIndex = new int[9];
	/// <summary>
	/// Per-track cursor to the first note that is not yet knocked; AddTouch moves it past knocked
	/// notes before each judgement.
	/// </summary>
	private int[] knockIndex = new int[9];
	private string cueSheetName;
	private bool start;
	private float songOverTime;
	private bool songOver;
	private string bgmId;
	private long bgmLength;
	/// <summary>
	/// PlayTicks value at the moment the BGM cue was started, used to work out the playback offset
	/// in milliseconds when the BGM is restarted.
	/// </summary>
	private long bgmStartTime;
	private CriAtomSource bgmAudioSourceCri;
	private CriAtomSource audioSourceCri;
	private CriAtomSource hitEffectAudioSourceCri;
	/// <summary>
	/// Countdown that keeps SpeedChanged raised for a few frames after a speed change or a resume;
	/// see Update.
	/// </summary>
	private int speedTree;
	/// <summary>
	/// Base scroll speed in distance units per tick, which each speed changer's factor multiplies.
	/// </summary>
	private float defaultSpeedL;
	private int speedChangerIndex;
	private int bpmChangerIndex;
	/// <summary>
	/// Cursor into musicNotes for the next sound event to fire.
	/// </summary>
	private int playI;
	private string assetBundlePath;
	private AssetBundle songAssetBundle;

	// Unity 提供给编辑器配置使用的变量
	public Transform trackRainbowTrans;
	public Button pauseButton;
	private Image pauseButtonImage;
	public Button[] pauseButtons;
	public Image pauseBgImage;
	public Sprite pauseBgPadSprite;
	public GameObject padBgGameObject;
	public GameObject padBgDownGameObject;
	public SpriteRenderer selectedSongBgRenderer;
	public SpriteRenderer whiteBgRenderer;
	public GameObject curtain;
	public GameObject combo;
	public SpriteRenderer ShowBg;
	public GlowEffect glowEffect;
	private float lastDt;

	/// <summary>
	/// 轨道 0 空，1-8 轨道在 x 轴的具体位置
	/// </summary>
	internal float[] TrackX { get; private set; }
	/// <summary>
	/// 玩家判定线
	/// </summary>
	internal float DeadLine { get { return -170; } }
	/// <summary>
	/// Offset in ticks added to every Note, LongNote, speed-change and BPM-change time while
	/// parsing.
	/// </summary>
	internal long DisplayAdjustment { get; private set; }
	//提前判定
	internal long JudgeCompensate { get; private set; }


	/// <summary>
	/// 当前 BPM，辅助变速是显示需求
	/// </summary>
	public float BPM { get; private set; }
	public float BeatTime { get; private set; }
	public long BeatTimeL { get; private set; }
	public int SubBeatNumber { get; private set; }
	public long PlayTicks { get; private set; }

	/// <summary>
	/// Set from outside; PrepareingToStart polls it every frame and starts play only once it
	/// becomes true.
	/// </summary>
	internal bool FinishPrepare { get; set; }
	/// <summary>
	/// miss 是否震动
	/// </summary>
	internal bool MissVibrate { get; private set; }
	/// <summary>
	/// bms变速
	/// </summary>
	public bool SpeedChanged { get; private set; }
	public float SpeedL { get; private set; }
	public float SpeedF { get; private set; }
	/// <summary>
	/// Scroll-speed setting; SpeedL is this divided by 20000, so the default 8 gives 0.0004
	/// distance units per tick.
	/// </summary>
	internal int SpeedStall { get; private set; }
	public HitEffectMode HitEffectSetting { get; private set; }

	/// <summary>
	/// 进入范围
	/// </summary>
	internal float EnterForwardLength { get { return 8000; } }




	private void Awake()
	{
		// Frees assets left unused by the previous scene before this scene loads its own.
		Resources.UnloadUnusedAssets();
		Debug.Log("Stopwatch.Frequency = " + Stopwatch.Frequency + "\nSystemInfo.operatingSystem = " + SystemInfo.operatingSystem);
		// Lanes 1-4 lie left of centre and lanes 5-8 right of it, which matches AddTouch splitting
		// the screen at half width.
		TrackX = new float[9] { 0, -288, -216, -143, -70, 70, 143, 216, 288 };
		string songId = string.Empty;
		string diffiId = string.Empty;
		LongNote lastLongNote = null;

		for (int i = 0; i < 9; i++)
		{
			noteByTrack[i] = new List<NoteEntitySheath>();
		}

		// Default used unless the chart contains a SubBeatNumber line.
		SubBeatNumber = 4;

		songId = "pinklemon";
		diffiId = "hard";

		// Adjusts camera field of view, background scale and UI placement for each known screen
		// ratio; any other ratio keeps the scene's own layout.
		switch (CameraAdapter.GetRatioTypeWithRegular())
		{
			case CameraAdapter.ScreenRatioType.IPad_43:
				Camera.main.fieldOfView = 43.2f;
				selectedSongBgRenderer.transform.localScale = new Vector3(145.6f, 145.6f, 1f);
				padBgGameObject.SetActive(true);
				pauseBgImage.sprite = pauseBgPadSprite;
				pauseBgImage.rectTransform.sizeDelta = new Vector2(960f, 720f);
				break;
			case CameraAdapter.ScreenRatioType.IPhone4_32:
				Camera.main.fieldOfView = 38.7f;
				selectedSongBgRenderer.transform.localScale = new Vector3(128.9f, 128.9f, 1f);
				trackRainbowTrans.localPosition = new Vector3(0f, -772f, 8600f);
				trackRainbowTrans.localScale = new Vector3(1480f, 1200f, 1f);
				padBgGameObject.SetActive(true);
				padBgGameObject.transform.localPosition = new Vector3(0f, -25f, 1000f);
				padBgDownGameObject.SetActive(false);
				pauseBgImage.sprite = pauseBgPadSprite;
				pauseBgImage.rectTransform.sizeDelta = new Vector2(960f, 720f);
				break;
			case CameraAdapter.ScreenRatioType.MIX_189:
				selectedSongBgRenderer.transform.localScale = new Vector3(123.6f, 123.6f, 1f);
				pauseButton.transform.parent.GetComponent<CanvasScaler>().screenMatchMode = CanvasScaler.ScreenMatchMode.Shrink;
				pauseButton.transform.localScale = pauseButton.transform.localScale * 1.4f;
				break;
			case CameraAdapter.ScreenRatioType.IPhoneX_199:
				selectedSongBgRenderer.transform.localScale = new Vector3(133.8f, 133.8f, 1f);
				pauseButton.transform.parent.GetComponent<CanvasScaler>().screenMatchMode = CanvasScaler.ScreenMatchMode.Shrink;
				pauseButton.transform.localScale = pauseButton.transform.localScale * 1.6f;
				metronomePeopleScript = FindObjectOfType<MetronomePeopleScript>();
				if (metronomePeopleScript)
				{
					metronomePeopleScript.GetComponent<RectTransform>().anchoredPosition = new Vector2(-375f, 20f);
				}
				break;
			case CameraAdapter.ScreenRatioType.IPad_20_9:
				Camera.main.fieldOfView = 25.1f;
				selectedSongBgRenderer.transform.localScale = new Vector3(105.2f, 105.2f, 1f);
				curtain.transform.localPosition = new Vector3(0f, -1497f, 0f);
				curtain.transform.localScale = new Vector3(1.17f, 1.02f, 1f);
				combo.transform.localPosition = new Vector3(0f, 625.4f, 3666f);
				combo.transform.localScale = new Vector3(100f, 100f, 1f);
				pauseButton.transform.parent.GetComponent<CanvasScaler>().screenMatchMode = CanvasScaler.ScreenMatchMode.Shrink;
				metronomePeopleScript = FindObjectOfType<MetronomePeopleScript>();
				if (metronomePeopleScript)
				{
					metronomePeopleScript.GetComponent<RectTransform>().anchoredPosition = new Vector2(-375f, 20f);
				}
				break;
			case CameraAdapter.ScreenRatioType.Quan:
				Camera.main.fieldOfView = 25.1f;
				selectedSongBgRenderer.transform.localScale = new Vector3(128f, 128f, 1f);
				curtain.transform.localPosition = new Vector3(0f, -1497f, 0f);
				curtain.transform.localScale = new Vector3(1.17f, 1.02f, 1f);
				combo.transform.localPosition = new Vector3(0f, 625.4f, 3666f);
				combo.transform.localScale = new Vector3(100f, 100f, 1f);
				pauseButton.transform.parent.GetComponent<CanvasScaler>().screenMatchMode = CanvasScaler.ScreenMatchMode.Shrink;
				metronomePeopleScript = FindObjectOfType<MetronomePeopleScript>();
				if (metronomePeopleScript)
				{
					metronomePeopleScript.GetComponent<RectTransform>().anchoredPosition = new Vector2(-375f, 20f);
				}
				break;
		}

		// Hides and disables the pause button; DimingInPauseButton fades it in and re-enables it
		// after play starts.
		pauseButton.enabled = false;
		pauseButtonImage = pauseButton.image;
		pauseButtonImage.color = Color.clear;
		pauseBgImage.gameObject.SetActive(false);

		// Saved scene settings are newline-separated entries, each a key and a value split by a
		// tab; they are applied only when AdvSettingScript.UseSceneSettingOnPlaying is true.
		var advSettingStrings = PlayerPrefs.GetString("AdvSceneSettingString", "\n").Split('\n');
		for (var i = 0; AdvSettingScript.UseSceneSettingOnPlaying && i < advSettingStrings.Length; i++)
		{
			var setting = advSettingStrings[i];
			if (setting.StartsWith("UIC_curtainSetting"))
			{
				// A value of "0" selects the noon curtain; "1" or any other value gives night.
				var str = setting.Split('\t')[1];
				var curtain = "night";
				switch (str)
				{
					case "0":
						curtain = "noon";
						break;
					case "1":
						curtain = "night";
						break;
				}
				curtainController.DefaultCurtain(curtain);
			}
			else if (setting.StartsWith("UIC_animalSetting"))
			{
				var str = setting.Split('\t')[1];
				if (str == "1")
				{
					var oceanWaveController = FindObjectOfType<UIC_OceanWaveController>();
					oceanWaveController.noAnimals = true;
				}
			}
		}

		// Defaults used when no song info package is present; a package replaces them with the
		// song's and the player's saved values.
		HitEffectSetting = HitEffectMode.Auto;
		SpeedStall = 8;
		// -10000 ticks is -1 ms.
		DisplayAdjustment = -10000;
		// -430000 ticks is -43 ms; saved values are added on top, e.g. a saved 5 gives -430000 + 5
		// × -10000 = -480000 ticks, or -48 ms.
		JudgeCompensate = -430000;
		SongInfoPackageScript songInfoPackage = FindObjectOfType<SongInfoPackageScript>();
		if (songInfoPackage != null) {
			songInfoPackage.bgRenderer.gameObject.SetActive(false);
			if (songInfoPackage.songInfoCore != null)
			{
				songInfoCore = songInfoPackage.songInfoCore;
				songInfoCore.gameObject = songInfoPackage.gameObject;
				songId = songInfoCore.bmsCoreName;
				diffiId = songInfoCore.hardMode;
				SpeedStall = songInfoCore.SpeedStall;
				HitEffectSetting = (HitEffectMode)PlayerPrefs.GetInt("SoundHelper", 0);
				// Each saved step is 1000 ticks; a saved 20 gives -10000 + 20000 = 10000 ticks, or
				// +1 ms.
				DisplayAdjustment += PlayerPrefs.GetInt("DisplayAdjustment", 0) * 1000;	//单位 100 微秒
				JudgeCompensate += PlayerPrefs.GetInt("JudgeCompensate", 0) * -10000;	//单位 1 毫秒

				// Leaves for the song select scene at once when the save holds no purchase record
				// for this product; the rest of Awake does not run.
				if (!UserMemory.HasPurchaseId(songInfoCore.ProductId, false))
				{
					Debug.LogWarning("存档中没有购买记录 " + songInfoCore.ProductId);
					BackToSelectScene();
					return;
				}

				selectedSongBgRenderer.sprite = songInfoCore.LoadSongBgImmediately();
				whiteBgRenderer.enabled = true;
				whiteBgRenderer.color = Color.white;
			}
		}

		// Any nonzero saved value turns vibration on a miss on.
		MissVibrate = PlayerPrefs.GetInt("MissVibrate", 0) != 0;

		JudgeGrade.Reset();
		TouchButtonClass.Reset(this);

		// The cue sheet name is reused later in the Awake call that adds it and in
		// WaitingToNextScene, which removes it before the scene changes.
		cueSheetName = "song_" + songId;
		string songAcbName = cueSheetName + ".acb";

		//谱面路径
		string bmsPath = "Song/" + songId + "_ios/";

		//谱面名字
		string bmsAssetName = songId + "_" + diffiId;

		bmsAssetName += "_encrypt";

		// The chart is loaded as a text asset and passed to AssetBundleManager.GetBmsText to get
		// the readable chart text.
		TextAsset bms = (TextAsset)Resources.Load(bmsPath + bmsAssetName);

		assetBundlePath = "/Song/song_" + songId + ".assetbundle";
		songAssetBundle = AssetBundleManager.GetAssetBundleAtPath(assetBundlePath);

		// In the OBB case, each acb file is first copied from streaming assets to persistent data,
		// and the song cue sheet is then registered from the persistent-data path instead of the
		// plain file name.
		if (AssetBundleManager.UseObb())
		{
			string streamingAssetsSongAcbPath = Application.streamingAssetsPath + "/enterSceneSound.acb";
			string persistentDataSongAcbPath = Application.persistentDataPath + "/SongAcb/" + "enterSceneSound.acb";
			AssetBundleManager.CopyForObb(streamingAssetsSongAcbPath, persistentDataSongAcbPath);
			CriAtom.AddCueSheet("enterSceneSound", persistentDataSongAcbPath, string.Empty);

			songAcbName = Application.persistentDataPath + "/SongAcb/song_" + songId + ".acb";

			streamingAssetsSongAcbPath = Application.streamingAssetsPath + "/" + cueSheetName + ".acb";
			persistentDataSongAcbPath = Application.persistentDataPath + "/SongAcb/song_" + songId + ".acb";
			AssetBundleManager.CopyForObb(streamingAssetsSongAcbPath, persistentDataSongAcbPath);

			streamingAssetsSongAcbPath = Application.streamingAssetsPath + "/" + "hitEffect.acb";
			persistentDataSongAcbPath = Application.persistentDataPath + "/SongAcb/" + "hitEffect.acb";
			AssetBundleManager.CopyForObb(streamingAssetsSongAcbPath, persistentDataSongAcbPath);
			CriAtom.AddCueSheet("hitEffect", persistentDataSongAcbPath, string.Empty);
		}

		// The song cue sheet is added in both cases; cs.acb is needed below to look up cue lengths
		// for WAV lines.
		CriAtom.AddCueSheet(cueSheetName, songAcbName, string.Empty);
		CriAtomCueSheet cs = CriAtom.GetCueSheet(cueSheetName);

		string bmsText = AssetBundleManager.GetBmsText(bms);

		// A missing chart, unreadable chart text or missing acb sends the player back to song
		// select, and parsing is skipped.
		if (bms == null || bmsText == null || cs.acb == null)
		{
			Debug.LogError("未找到谱面\t" + bmsAssetName);
			BackToSelectScene();
			return;
		}
		



		// Each chart line is tab-separated, with the command name first; lines with fewer than two
		// fields are skipped.
		foreach (string s in bmsText.Split('\n'))
		{


			string[] bmsAction = s.Split('\t');
			// Guards against blank lines and lines holding only a command name.
			if (bmsAction.Length < 2)
			{
				continue;
			}

			string action = bmsAction[0];
			if (action.Equals("BPM"))
			{
				// InvariantCulture keeps '.' as the decimal separator whatever the device locale.
				BPM = float.Parse(bmsAction[1], System.Globalization.CultureInfo.InvariantCulture);
				BeatTime = 60.0f / BPM;
				// For example, BPM 120 gives BeatTime 0.5 s and BeatTimeL 5,000,000 ticks.
				BeatTimeL = (long)(BeatTime * TimeSpan.TicksPerSecond);
				Debug.Log("BeatTime = " + BeatTime);
			}
			else if (action.Equals("SubBeatNumber"))//假的节拍线
			{
				SubBeatNumber = int.Parse(bmsAction[1]);
			}
			else if (curtainController != null && action.Equals("DefaultCurtainUIC"))
			{
				string curtainShow = bmsAction[1];
				if (!AdvSettingScript.UseSceneSettingOnPlaying)
				{
					curtainController.DefaultCurtain(curtainShow);
				}
			}
			else if (action.Equals("WAV"))
			{
				string wavTag = bmsAction[1];
				string wavF = bmsAction[2];

				CriAtomEx.CueInfo ci = new CriAtomEx.CueInfo();
				cs.acb.GetCueInfo(wavF, out ci);

				// The longest cue found so far becomes the BGM; a cue of zero length is never
				// registered.
				if (ci.length > 0)
				{
					wavFileNames.Add(wavTag, wavF);
					// ci.length is divided by 1000 so that bgmLength is in the seconds that
					// songOverTime later multiplies by TicksPerSecond.
					if (string.IsNullOrEmpty(bgmId) || ci.length / 1000 > bgmLength)
					{
						bgmId = wavF;
						bgmLength = ci.length / 1000;
					}
				}
			}
			else if (action.Equals("SpeedChange"))
			{
				// The chart time gets DisplayAdjustment added, the same as notes, so scrolling
				// speed changes stay in step with the notes they affect.
				long insertTime = long.Parse(bmsAction[1]) + DisplayAdjustment;
				float speedChanger = float.Parse(bmsAction[2], System.Globalization.CultureInfo.InvariantCulture);
				speedChangerList.Add(new SpeedChanger(insertTime, speedChanger));
			}
			else if (action.Equals("BPMChanger"))
			{
				long insertTime = long.Parse(bmsAction[1]) + DisplayAdjustment;
				float bpm = float.Parse(bmsAction[2], System.Globalization.CultureInfo.InvariantCulture);
				bpmChangerList.Add(new BPMChanger(insertTime, bpm));
			}
			else if (action.Equals("MusicNote"))
			{
				// Unlike notes and changers, sound-event times are not shifted by
				// DisplayAdjustment; events whose tag has no registered cue are dropped.
				long insertTime = long.Parse(bmsAction[1]);
				string wavTag = bmsAction[3];
				if (wavFileNames.ContainsKey(wavTag))
				{
					// The third field is passed to MusicNote as an integer, and the cue name is
					// looked up from the tag.
					MusicNote musicNote = new MusicNote(insertTime, int.Parse(bmsAction[2]), wavFileNames[wavTag], this);
					musicNotes.Add(musicNote);
				}
			}
			else if (action.Equals("Note"))
			{
				long insertTime = long.Parse(bmsAction[1]) + DisplayAdjustment;
				int track = int.Parse(bmsAction[2]);
				string wavTag = bmsAction[3];
				wavTag = wavFileNames.ContainsKey(wavTag) ? wavFileNames[wavTag] : string.Empty;
				Note note = new Note(insertTime, track, wavTag, this);
				// Track must lie in 0..8, the bounds of noteByTrack.
				noteByTrack[track].Add(new NoteEntitySheath(note));
			}
			else if (action.Equals("LongNote"))
			{
				long insertTime = long.Parse(bmsAction[1]) + DisplayAdjustment;
				int track = int.Parse(bmsAction[2]);
				string wavTag = bmsAction[3];
				long endTime = long.Parse(bmsAction[4]) + DisplayAdjustment;

				wavTag = wavFileNames.ContainsKey(wavTag) ? wavFileNames[wavTag] : string.Empty;
				LongNote longNote = new LongNote(insertTime, track, wavTag, endTime, this);
				noteByTrack[track].Add(new NoteEntitySheath(longNote));
				// Remembered so that the LongNoteSub lines that follow attach to this long note.
				lastLongNote = longNote;
			}
			else if (action.Equals("LongNoteSub"))
			{
				long insertTime = long.Parse(bmsAction[1]) + DisplayAdjustment;
				int track = int.Parse(bmsAction[2]);
				string wavTag = bmsAction[3];
				long endTime = long.Parse(bmsAction[4]) + DisplayAdjustment;
				int hap = int.Parse(bmsAction[5]);
				wavTag = wavFileNames.ContainsKey(wavTag) ? wavFileNames[wavTag] : string.Empty;

				// Sub points are added to the most recent LongNote line, so they must come after
				// it in the chart.
				lastLongNote.AddSub(insertTime, track, wavTag, endTime, hap);
			}
			else if (action.Equals("NoteFactoryPrepare"))
			{
				// The three counts from the chart are passed to the note factory for its
				// preparation step.
				int[] count = new int[3];
				count[0] = int.Parse(bmsAction[1]);
				count[1] = int.Parse(bmsAction[2]);
				count[2] = int.Parse(bmsAction[3]);
				noteFactory.NoteFactoryPrepare(count[0], count[1], count[2]);
			}
			else if (curtainController != null && action.Equals("CurtainUIC"))
			{
				long insertTime = long.Parse(bmsAction[1]);
				string curtainShow = bmsAction[2];
				if (!AdvSettingScript.UseSceneSettingOnPlaying)
				{
					curtainController.AddCurtainUIC(insertTime, curtainShow);
				}
			}

			// Visual effect events are registered only when the value of the first saved
			// scene-setting entry is "0"; their times are not shifted by DisplayAdjustment.
			if (advSettingStrings[0].Split('\t')[1] == "0")
			{
				//反色
				if (action.Equals("ReverseColor"))
				{
					long insertTime = long.Parse(bmsAction[1]);
					float Value = float.Parse(bmsAction[2], System.Globalization.CultureInfo.InvariantCulture);
					long alltime = long.Parse(bmsAction[3]);
					weatherController.AddReverseColor(insertTime, Value, alltime, ReverseMat);
				}
				//移镜
				else if (action.Equals("MoveCamera"))
				{
					long insertTime = long.Parse(bmsAction[1]);
					string MCON = bmsAction[2];
					weatherController.AddMoveCamera(insertTime, MCON, ReverseMat);
				}
				//颜色变化
				else if (action.Equals("ChangeColor R"))
				{
					long insertTime = long.Parse(bmsAction[1]);
					string RGB = bmsAction[2];
					long alltime = long.Parse(bmsAction[3]);
					weatherController.AddChangeColorR(insertTime, RGB, alltime, glowEffect);
				}
				//颜色变化蓝B
				else if (action.Equals("ChangeColor B"))
				{
					long insertTime = long.Parse(bmsAction[1]);
					string RGB = bmsAction[2];
					long alltime = long.Parse(bmsAction[3]);
					weatherController.AddChangeColorB(insertTime, RGB, alltime, glowEffect);
				}
				//颜色变化绿G
				else if (action.Equals("ChangeColor G"))
				{
					long insertTime = long.Parse(bmsAction[1]);
					string RGB = bmsAction[2];
					long alltime = long.Parse(bmsAction[3]);
					weatherController.AddChangeColorG(insertTime, RGB, alltime, glowEffect);
				}
				//前景
				else if (action.Equals("ShowBg"))
				{
					long insertTime = long.Parse(bmsAction[1]);
					string OnOff = bmsAction[2];
					long alltime = long.Parse(bmsAction[3]);
					weatherController.AddShowBg(insertTime, OnOff, alltime, ShowBg);
				}
			}
		}

		// Three separate sources keep BGM, other chart sounds and hit-effect sounds independent,
		// so pausing or restarting one does not cut the others.
		bgmAudioSourceCri = new GameObject("bgmSourceCri").AddComponent<CriAtomSource>();
		bgmAudioSourceCri.use3dPositioning = false;
		bgmAudioSourceCri.androidUseLowLatencyVoicePool = true;
		audioSourceCri = new GameObject("audioSourceCri").AddComponent<CriAtomSource>();
		audioSourceCri.use3dPositioning = false;
		audioSourceCri.androidUseLowLatencyVoicePool = true;
		hitEffectAudioSourceCri = new GameObject("hitEffectAudioSourceCri").AddComponent<CriAtomSource>();
		hitEffectAudioSourceCri.use3dPositioning = false;
		hitEffectAudioSourceCri.androidUseLowLatencyVoicePool = true;

		// The metronome figure is hidden until EnteringEffect finishes fading the backgrounds, and
		// it is given this player as its reference.
		metronomePeopleScript = FindObjectOfType<MetronomePeopleScript>();
		if (metronomePeopleScript)
		{
			metronomePeopleScript.gameObject.SetActive(false);
			metronomePeopleScript.songPlayer = this;
		}
		comboScript.metronomePeopleScript = metronomePeopleScript;
		// Song length in seconds comes from the song info when present, otherwise from the BGM cue
		// length.
		songOverTime = TimeSpan.TicksPerSecond * (songInfoCore != null ? songInfoCore.songLength : bgmLength);


		// With SpeedStall 8, SpeedL is 0.0004 units per tick and SpeedF is 0.0004 × 10,000,000 =
		// 4000 units per second.
		SpeedL = SpeedStall / 20000.0f;
		defaultSpeedL = SpeedL;
		SpeedF = SpeedL * TimeSpan.TicksPerSecond;

		Debug.Log("note move length after enter = " + EnterForwardLength);

		// The clock starts 5 s (50,000,000 ticks) before chart time zero, which gives notes and
		// the entry effect a lead-in.
		PlayTicks = -50000000;

		StartCoroutine(PrepareingToStart());
	}

	/// <summary>
	/// Waits one frame at a time until FinishPrepare is set, then starts the clock, the weather
	/// timeline, the entry fade, and the pause button fade-in after 5 s.
	/// </summary>
	private IEnumerator PrepareingToStart()
	{
		while (!FinishPrepare)
		{
			yield return 0;
		}
		enabled = true;
		start = true;
		weatherController.StartPlay();
		Debug.Log((songInfoCore != null ? songInfoCore.RealName : string.Empty) + " start play");
		StartCoroutine(EnteringEffect());

		StartCoroutine(DimingInPauseButton(5f, 1f));
	}

	private void Start()
	{

	}

	/// <summary>
	/// Plays the entry sound, fades the song background out over 1.7 s and then the white
	/// background over 2 s, and only then shows the metronome figure.
	/// </summary>
	private IEnumerator EnteringEffect()
	{
		audioSourceCri.Play("UIC_enterSceneSound");
		float time = 1.7f;
		for (float timeShift = 0; timeShift < time; timeShift += Time.deltaTime)
		{
			float progress = timeShift / time;
			selectedSongBgRenderer.color = new Color(1f, 1f, 1f, 1f - progress);
			yield return 0;
		}
		// Disabled once fully faded; WaitingToNextScene enables it again for the exit fade.
		selectedSongBgRenderer.enabled = false;

		time = 2f;
		for (float timeShift = 0; timeShift < time; timeShift += Time.deltaTime)
		{
			float progress = timeShift / time;
			whiteBgRenderer.color = new Color(1f, 1f, 1f, 1f - progress);
			yield return 0;
		}
		if (metronomePeopleScript)
		{
			metronomePeopleScript.gameObject.SetActive(true);
		}
		whiteBgRenderer.enabled = false;
	}

	/// <summary>
	/// Waits waitTime seconds, fades the pause button image in over time seconds, and only then
	/// enables the button, which PlayPause checks.
	/// </summary>
	private IEnumerator DimingInPauseButton(float waitTime, float time)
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

	/// <summary>
	/// Does nothing until start is true; pause and the exit cleanup set it false again to freeze
	/// the clock.
	/// </summary>
	private void Update()
	{
		if (!start)
		{
			return;
		}

		// The clock follows Time.deltaTime, so it freezes when timeScale is 0 during a pause.
		PlayTicks += (long)(Time.deltaTime * TimeSpan.TicksPerSecond);

		//时间结束自动进入下一场景
		if (songOverTime < PlayTicks && !songOver)
		{
			StartCoroutine(WaitingToNextScene("SettlementScene", true));
		}

		// Sound events fire ScriptDelay ticks ahead of their time, and several can fire in one
		// frame when the frame is long.
		while (playI < musicNotes.Count && musicNotes[playI].InsertTime <= PlayTicks + BMSLib.JudgeGrade.ScriptDelay)
		{
			musicNotes[playI].Knock(PlayTicks);
			playI++;
		}

		// After a change sets speedTree to -2, the flag stays true for the rest of that frame and
		// the next two Updates (-1, then 0) and clears on the third, when speedTree reaches 1.
		if (SpeedChanged)
		{
			speedTree++;
			SpeedChanged = speedTree > 0 ? false : true;
		}
		// At most one speed changer and one BPM changer are applied per frame; a changer whose
		// time has passed sets SpeedL from the base speed times its factor, not from the current
		// SpeedL.
		if (speedChangerIndex < speedChangerList.Count)
		{
			if (speedChangerList[speedChangerIndex].InsertTime <= PlayTicks)
			{
				// For example, factor 1.5 with base 0.0004 gives SpeedL 0.0006 and SpeedF 6000.
				SpeedL = defaultSpeedL * speedChangerList[speedChangerIndex++].Changer;
				SpeedF = SpeedL * TimeSpan.TicksPerSecond;
				Debug.Log("speed change\tSpeedL = " + SpeedL);
				SpeedChanged = true;
				speedTree = -2;
			}
		}
		// BPM changes update BPM, BeatTime and BeatTimeL the same way the chart's BPM line does.
		if (bpmChangerIndex < bpmChangerList.Count)
		{
			if (bpmChangerList[bpmChangerIndex].InsertTime <= PlayTicks)
			{
				BPM = bpmChangerList[bpmChangerIndex++].Bpm;
				BeatTime = 60.0f / BPM;
				BeatTimeL = (long)(BeatTime * TimeSpan.TicksPerSecond);
				Debug.Log("BPM changed " + BPM + "\tBeatTime = " + BeatTime);
			}
		}

		// Notes are spawned before touches are judged, so a note that enters this frame already
		// has a script and can be knocked.
		NoteEnterUpdate();

		//判定
		TouchButtonClass.UpdateTouchs();

		// Runs last so that lastDt holds this frame's delta for the next frame's comparison.
		KartunPatchV1();
	}

	/// <summary>
	/// Spawns at most one note per frame: among the next unspawned note of each track 1..8 that is
	/// already within EnterForwardLength, it picks the one with the earliest time.
	/// </summary>
	private void NoteEnterUpdate()
	{
		NoteEntitySheath minEnterTimeNote = null;
		// At the default speed, a note enters when GetDistance is below 8000, that is, when
		// insertTime - PlayTicks < (8000 + 170) / 0.0004 = 20,425,000 ticks, about 2.04 s ahead.
		for (int i = 1; i < 9; i++)
		{
			if (enterIndex[i] < noteByTrack[i].Count && GetDistance(noteByTrack[i][enterIndex[i]].InsertTime) < EnterForwardLength)
			{
				if (minEnterTimeNote == null)
				{
					minEnterTimeNote = noteByTrack[i][enterIndex[i]];
				}
				else if (noteByTrack[i][enterIndex[i]].InsertTime < minEnterTimeNote.InsertTime)
				{
					minEnterTimeNote = noteByTrack[i][enterIndex[i]];
				}
			}
		}
		// Advancing only that note's track cursor leaves notes on other tracks for later frames;
		// types other than Note and LongNote are consumed without a script.
		if (minEnterTimeNote != null)
		{
			// The cursor moves even if the factory call that follows fails, so a note is never
			// offered twice.
			enterIndex[minEnterTimeNote.Track]++;
			switch (minEnterTimeNote.Type)
			{
				case NoteEntity.NoteType.Note:
					minEnterTimeNote.noteEntityScript = noteFactory.EnterNote(minEnterTimeNote.noteEntity as Note);
					break;
				case NoteEntity.NoteType.LongNote:
					minEnterTimeNote.noteEntityScript = noteFactory.EnterLongNote(minEnterTimeNote.noteEntity as LongNote);
					break;
			}
		 } 
	}

	/// <summary>
	/// 点击判定
	/// </summary>
	public void AddTouch(TouchButtonClass.FingerTouch fingerTouch)
	{
		// A touch left of half the screen width is judged on tracks 1-4 and any other touch on
		// tracks 5-8; the earliest-timed unknocked note among those four is knocked.
		NoteEntitySheath minInsertTimeNote = null;
		int startTrack = (fingerTouch.touch.position.x < Screen.currentResolution.width / 2) ? 1 : 5;
		for (int i = startTrack; i < startTrack + 4; i++)
		{
			// Moves each track's cursor past notes already knocked, so repeated touches move on to
			// the next note.
			while (knockIndex[i] < noteByTrack[i].Count && noteByTrack[i][knockIndex[i]].Knocked)
			{
				knockIndex[i]++;
			}
			if (knockIndex[i] < noteByTrack[i].Count)
			{
				if (minInsertTimeNote == null)
				{
					minInsertTimeNote = noteByTrack[i][knockIndex[i]];
				}
				else if (noteByTrack[i][knockIndex[i]].InsertTime < minInsertTimeNote.InsertTime)
				{
					minInsertTimeNote = noteByTrack[i][knockIndex[i]];
				}
			}
		}
		if (minInsertTimeNote != null)
		{
			// The judge time is the clock plus JudgeCompensate; with the default -430000 a touch
			// is judged as if 43 ms earlier. A note without a spawned script returns false from
			// Knock.
			minInsertTimeNote.Knock(PlayTicks + JudgeCompensate);
		}
	}

	/// <summary>
	/// After a stall, when this frame's delta is under one-eighth of the last one (e.g. 0.02 s
	/// after 0.2 s), a playing BGM is restarted at the offset that matches the clock, to resync
	/// audio; the first frame never triggers because lastDt starts at 0.
	/// </summary>
	private void KartunPatchV1()    //卡顿处理
	{
		if (Time.deltaTime < (lastDt / 8f))
		{
			if (!string.IsNullOrEmpty(bgmAudioSourceCri.cueName) &&
				bgmAudioSourceCri.status == CriAtomSource.Status.Playing)
			{
				bgmAudioSourceCri.Stop();
				// Ticks divided by 10000 give milliseconds, the unit startTime is set in.
				var resTime = (PlayTicks - bgmStartTime) / 10000;
				bgmAudioSourceCri.startTime = (int)resTime;
				bgmAudioSourceCri.Play();
			}
			if (Application.platform != RuntimePlatform.WindowsEditor)
				Debug.Log("卡顿");
		}
		lastDt = Time.deltaTime;

	}

	/// <summary>
	/// Maps grades 0-4 to animator state names; any other grade gets "Default State".
	/// </summary>
	internal string GetJudgeGradeAnimStateName(int judgeGrade)
	{
		string judgeGradeAnimStateName = "Default State";
		switch (judgeGrade)
		{
			case 0:
				judgeGradeAnimStateName = "EX State";
				break;
			case 1:
				judgeGradeAnimStateName = "Exact State";
				break;
			case 2:
				judgeGradeAnimStateName = "Great State";
				break;
			case 3:
				judgeGradeAnimStateName = "Right State";
				break;
			case 4:
				judgeGradeAnimStateName = "Miss State";
				break;
		}
		return judgeGradeAnimStateName;
	}

	/// <summary>
	/// Plays only cues registered from WAV lines; the BGM cue goes to the BGM source with its start
	/// tick recorded for later resyncs, and all others go to the shared sound source.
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

	public void PlayNoteHitEffectSound(float volume)
	{
		hitEffectAudioSourceCri.volume = volume;
		hitEffectAudioSourceCri.Play("common_note");
	}

	/// <summary>
	/// Long-note sub points play 0.2 louder than the volume passed in.
	/// </summary>
	public void PlayLongNoteSubHitEffectSound(float volume)
	{
		hitEffectAudioSourceCri.volume = volume + 0.2f;
		hitEffectAudioSourceCri.Play("control_points");
	}

	/// <summary>
	/// 求目标位置
	/// SpeedChanger 变速变位移例子
	///		正常的变速 之后 x = (speed/x)t
	///		变速后 增加e倍的速度之后 x = e * (speed/x)t
	/// </summary>
	public float GetDistance(long insertTime)
	{
		// Returns where a note at insertTime should be drawn: DeadLine plus the distance covered
		// from now to insertTime, summing each stretch at the speed in force across pending speed
		// changers. With SpeedL 0.0004, a factor-2 changer 1,000,000 ticks ahead and base 0.0004,
		// a note 3,000,000 ticks ahead gives -170 + 1e6 × 0.0004 + 2e6 × 0.0008 = 1830.
		float distance = DeadLine;
		long prevTime = PlayTicks;
		float speed = SpeedL;
		for (int i = speedChangerIndex; i < speedChangerList.Count; i++)
		{
			if (insertTime < speedChangerList[i].InsertTime)
			{
				break;
			}
			// Only changers not yet applied are walked; applied ones are already reflected in
			// SpeedL and PlayTicks.
			distance += (speedChangerList[i].InsertTime - prevTime) * speed;
			prevTime = speedChangerList[i].InsertTime;
			speed = defaultSpeedL * speedChangerList[i].Changer;
		}
		distance += (insertTime - prevTime) * speed;
		return distance;
	}

	/// <summary>
	/// Returns the speed that will be in force at insertTime: the factor of the last pending
	/// changer at or before it, times the base speed, or the current SpeedL if none.
	/// </summary>
	public float GetSpeedL(long insertTime)
	{
		float speed = SpeedL;
		for (int i = speedChangerIndex; i < speedChangerList.Count; i++)
		{
			if (insertTime < speedChangerList[i].InsertTime)
			{
				break;
			}
			speed = defaultSpeedL * speedChangerList[i].Changer;
		}
		return speed;
	}

	/// <summary>
	/// Scans every BPM changer from the start, not just pending ones, and keeps the last at or
	/// before insertTime; 120 BPM gives 600,000,000 / 120 = 5,000,000 ticks per beat.
	/// </summary>
	public long GetBeatTimeL(long insertTime)
	{
		long beatTimeL = BeatTimeL;
		for (int i = 0; i < bpmChangerList.Count && insertTime >= bpmChangerList[i].InsertTime; i++)
		{
			beatTimeL = (long)(TimeSpan.TicksPerMinute / bpmChangerList[i].Bpm);
		}
		return beatTimeL;
	}

	/// <summary>
	/// 暂停
	/// </summary>
	public void PlayPause()
	{
		// Ignored while the pause button is disabled, i.e. during the fade-ins and after the song
		// ends, which also covers the focus and app-pause callbacks.
		if (!pauseButton.enabled)
		{
			return;
		}
		enabled = false;
		Time.timeScale = 0f;

		// Stops every coroutine on this component, including any fade still running.
		StopAllCoroutines();
		start = false;
		pauseButton.enabled = false;
		pauseButtonImage.color = Color.clear;
		pauseBgImage.gameObject.SetActive(true);

		audioSourceCri.Pause(true);
		// The BGM is stopped rather than paused; PlayResume restarts it at the offset matching the
		// clock.
		bgmAudioSourceCri.Stop();
		if (metronomePeopleScript)
		{
			metronomePeopleScript.Pause();
		}
	}

	/// <summary>
	/// 恢复
	/// </summary>
	public void PlayResume()
	{
		// The pause button comes back after 2 s plus a 1 s fade, so a second pause cannot come
		// right after resuming.
		enabled = true;
		Time.timeScale = 1f;


		StartCoroutine(DimingInPauseButton(2.0f, 1f));

		selectedSongBgRenderer.enabled = false;
		selectedSongBgRenderer.color = Color.clear;
		pauseButton.enabled = false;
		pauseButton.image.color = Color.clear;
		pauseBgImage.gameObject.SetActive(false);

		start = true;
		// Raises SpeedChanged with the same countdown as a speed change, so the same few-frame
		// window follows a resume.
		SpeedChanged = true;
		speedTree = -2;
		audioSourceCri.Pause(false);
		// For example, 30 s of clock since the BGM started is 300,000,000 ticks, giving 30000 ms.
		int resTime = (int)((PlayTicks - bgmStartTime) / 10000);

		bgmAudioSourceCri.startTime = resTime;
		bgmAudioSourceCri.Play();
		if (metronomePeopleScript)
		{
			metronomePeopleScript.Resume();
		}
	}

	/// <summary>
	/// 重新开始
	/// </summary>
	public void Restart()
	{
		// Reloads the current scene without saving the result and without unloading the song asset
		// bundle.
		StartCoroutine(WaitingToNextScene(SceneManager.GetActiveScene().name, false));
	}

	/// <summary>
	/// Leaves without saving; the song info object is renamed before the transition starts.
	/// </summary>
	public void BackToSelectScene()
	{
		if (songInfoCore != null)
		{
			songInfoCore.gameObject.name = "BackFromSettlement";
		}
		StartCoroutine(WaitingToNextScene("SelectSongScene", false));
	}

	/// <summary>
	/// 带转场的切换场景
	/// </summary>
	/// <param name="sceneName">Scene name.</param>
	/// <param name="isSongOver">歌结束之后会等待一段时间</param>
	private IEnumerator WaitingToNextScene(string sceneName, bool isSongOver)
	{
		// Resets the reverse-colour material first, since the material is shared and keeps its
		// values across scenes.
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

			float pauseImageOverTime = 1.0f;
			for (float timeShift = 0; timeShift < pauseImageOverTime; timeShift += Time.deltaTime)
			{
				float progress = timeShift / pauseImageOverTime;
				pauseButtonImage.color = new Color(1f, 1f, 1f, 1f - progress);

				// Once the reverse value is below 0.5 it snaps to 0; otherwise it fades with the
				// pause button.
				if (ReverseMat.GetFloat("_RevValue") < 0.5)
				{
					ReverseMat.SetFloat("_RevValue", 0);
				}
				else
				{
					ReverseMat.SetFloat("_RevValue", 1.0f - progress);
				}
				yield return 0;
			}

			pauseButton.gameObject.SetActive(false);
			yield return new WaitForSeconds(4);
		}
		// The background fade takes 1.7 s after the song ends and 1.0 s for restart or back.
		float bgTime = isSongOver ? 1.7f : 1.0f;

		// Colour correction is enabled only when the song has ended and the difficulty is "in";
		// the loop then fades its saturation from 1 to 0.
		colorCorrectionCurves.enabled = (songInfoCore != null && songInfoCore.hardMode == "in" && isSongOver);

		for (int i = 0; i < pauseButtons.Length; i++)
		{
			pauseButtons[i].enabled = false;
		}
		selectedSongBgRenderer.enabled = true;
		for (float timeShift = 0; timeShift < bgTime; timeShift += Time.deltaTime)
		{
			float progress = timeShift / bgTime;
			pauseBgImage.color = new Color(1f, 1f, 1f, 1f - progress);

			selectedSongBgRenderer.color = new Color(1f, 1f, 1f, progress);
			colorCorrectionCurves.saturation = 1.0f - progress;
			yield return 0;
		}
		pauseBgImage.color = Color.clear;
		selectedSongBgRenderer.color = Color.white;
		colorCorrectionCurves.saturation = 0f;


		// Cleanup runs while the faded background hides the scene, and the scene loads only after
		// it finishes.
		yield return StartCoroutine(WaitingClean(2f, isSongOver));

		// The song asset bundle is unloaded only after the song ends; a restart or back keeps it
		// loaded.
		if (songAssetBundle && isSongOver)
		{
			AssetBundleManager.UnloadAssetBundleAtPath(assetBundlePath);
		}
		CriAtom.RemoveCueSheet(cueSheetName);


		SceneManager.LoadScene(sceneName);
	}

	/// <summary>
	/// 保存成绩，卸载资源并至少等待 leastTime 秒
	/// </summary>
	/// <param name="leastTime">Least time.</param>
	private IEnumerator WaitingClean(float leastTime, bool withSave)
	{
		// Stops Update first, then saves the sync number only when the song ended and it is a new
		// record, destroys spawned notes, unloads unused assets, and pads the wait up to leastTime
		// by real time; if cleanup took 0.5 s, it waits 1.5 s more.
		start = false;
		float startTime = Time.realtimeSinceStartup;
		if (withSave && songInfoCore!=null)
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

	private void OnApplicationPause(bool pauseStatus)
	{
		// Outside the Windows editor, the app going to the background pauses play; PlayPause
		// itself ignores the call when the button is disabled.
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

	/// <summary>
	/// Wraps a chart note with the script spawned for it; beat lines count as knocked without a
	/// script, and a note not yet spawned cannot be knocked.
	/// </summary>
	internal class NoteEntitySheath
	{
		internal NoteEntity noteEntity;
		private bool isBeatLine;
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
		/// Returns true for beat lines, false when no script has been spawned yet, and otherwise
		/// the spawned script's own result.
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
