/*
 * Drives one play session of a rhythm chart. Awake reads the selected song from a
 * SongInfoPackageScript, registers CRI cue sheets, and parses a tab-separated chart text. The
 * chart becomes per-track note lists, timed speed and BPM change lists, background sound triggers
 * and visual effect events. Playback then waits for FinishPrepare. Each Update advances PlayTicks
 * (1e7 per second) from frame time, fires due sounds and speed or BPM changes, spawns notes as
 * their scroll distance comes into range, and polls touches, which AddTouch resolves against the
 * earliest unhit entry on the touched half. Pause, resume, restart and song end all run through
 * coroutines that fade the UI, realign the BGM with PlayTicks and finally load the next scene. The
 * per-track cursors and list indices only move forward, so chart entries must be in ascending time
 * order.
 */
using BMSLib;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.Rendering;
using UnityStandardAssets.ImageEffects;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

public class UII_SongPlayer : MonoBehaviour, IBMSPlayer, TouchButtonClass.ITouchResponse
{
	/// <summary>
	/// Shader material whose _OffsetX, _OffsetY and _RevValue are reset before leaving the scene
	/// and faded at song end; also handed to the weather controller for reverse-color and
	/// camera-move events.
	/// </summary>
	public Material ReverseMat;
	public ColorCorrectionCurves colorCorrectionCurves;
	public UII_JudgeMessageScript judgeMessageScript;
	public UII_JudgeLineScript judgeLineScript;
	public UII_ComboScript comboScript;
	public UII_NoteFactory noteFactory;
	public UII_MovieController movieController;
	public UII_GlowRbgScript glowRbgScript;
	public UII_WeatherController weatherController;

	private MetronomePeopleScript metronomePeopleScript;
	internal SongInfoCore songInfoCore;
	private string cueSheetName;
	private bool start;
	private float songOverTime;
	private bool songOver;

	/// <summary>
	/// Maps chart wave ids to CRI cue names; only cues with a positive length in the song's cue
	/// sheet get an entry.
	/// </summary>
	private Dictionary<string, string> wavFileNames = new Dictionary<string, string>();
	/// <summary>
	/// Cue name of the longest registered cue, which PlayWAVById treats as the backing track;
	/// bgmLength is its length in seconds (CRI milliseconds integer-divided by 1000).
	/// </summary>
	private string bgmId;
	private long bgmLength;
	/// <summary>
	/// PlayTicks value when the backing track was started, used to compute the playback offset on
	/// resume and after stalls.
	/// </summary>
	private long bgmStartTime;

	private List<SpeedChanger> speedChangerList = new List<SpeedChanger>();
	private List<BPMChanger> bpmChangerList = new List<BPMChanger>();
	private List<MusicNote> musicNotes = new List<MusicNote>();
	/// <summary>
	/// Chart entities per track; index 0 stays empty because parsing and input only address tracks
	/// 1–8.
	/// </summary>
	private List<NoteEntitySheath>[] noteByTrack = new List<NoteEntitySheath>[9];
	/// <summary>
	/// Next entry on each track not yet spawned; knockIndex holds the next entry not yet hit. Both
	/// only increase.
	/// </summary>
	private int[] enterIndex = new int[9];
	private int[] knockIndex = new int[9];
	private CriAtomSource bgmAudioSourceCri;
	private CriAtomSource audioSourceCri;
	private CriAtomSource hitEffectAudioSourceCri;
	
	/// <summary>
	/// Keeps SpeedChanged true for a few frames: set to -2 on a change, incremented each Update,
	/// and SpeedChanged clears once it exceeds 0.
	/// </summary>
	private int speedTree;
	private float defaultSpeedL;
	private int speedChangerIndex;
	private int bpmChangerIndex;
	private int playI;
	private string assetBundlePath;
	private AssetBundle songAssetBundle;
	public Button pauseButton;
	private Image pauseButtonImage;
	public Button[] pauseButtons;
	public Image pauseBgImage;
	public Sprite pauseBgPadSprite;
	public SpriteRenderer selectedSongBgRenderer;
	public SpriteRenderer blackBgRenderer;
	public SpriteRenderer ShowBg;
	public GlowEffect glowEffect;

	private float lastDt;

	/// <summary>
	/// X positions for tracks 0–8 set in Awake: tracks 1–4 on the left, 5–8 mirrored on the right.
	/// </summary>
	internal float[] TrackX { get; private set; }

	/// <summary>
	/// Scroll distance at the judge point; GetDistance returns exactly this for an entry whose time
	/// equals PlayTicks.
	/// </summary>
	internal float DeadLine
	{
		get { return -170f; }
	}

	/// <summary>
	/// In ticks of 1e-7 s: the base -10000 is -1 ms, and each DisplayAdjustment pref step adds 1000
	/// ticks (0.1 ms). It is added to the times of visible entities and of speed and BPM changes.
	/// </summary>
	internal long DisplayAdjustment { get; private set; }
	/// <summary>
	/// Added to PlayTicks when a touch is judged; the base of -430000 is -43 ms, and each
	/// JudgeCompensate pref step subtracts 1 ms.
	/// </summary>
	internal long JudgeCompensate { get; private set; }

	public float BPM { get; private set; }
	public float BeatTime { get; private set; }
	public long BeatTimeL { get; private set; }
	public int SubBeatNumber { get; private set; }
	/// <summary>
	/// Playback clock in ticks of 1e-7 s; Awake sets it to -4 s so there is a lead-in before chart
	/// time zero.
	/// </summary>
	public long PlayTicks { get; private set; }

	internal bool FinishPrepare { get; set; }

	internal bool MissVibrate { get; private set; }

	public bool SpeedChanged { get; private set; }
	public float SpeedL { get; private set; }
	public float SpeedF { get; private set; }

	public HitEffectMode HitEffectSetting { get; private set; }

	/// <summary>
	/// An entry spawns once GetDistance of its time falls below this. At the default SpeedL of
	/// 0.0005 that is (7500 + 170) / 0.0005 = 15,340,000 ticks, about 1.53 s ahead.
	/// </summary>
	internal float EnterForwardLength
	{
		get { return 7500; }
	}

	private void Awake()
	{
		Resources.UnloadUnusedAssets();
		UnityEngine.Debug.Log("Stopwatch.Frequency = " + Stopwatch.Frequency + "\nSystemInfo.operatingSystem = " + SystemInfo.operatingSystem);
		TrackX = new float[] { 0, -280, -208, -135, -62, 62, 135, 208, 280 };
		string cueSheetBoy = string.Empty;
		string cueSheetGirl = string.Empty;
		LongNote longNoteTemp = null;
		for (int trackI = 0; trackI < 9; trackI++)
		{
			noteByTrack[trackI] = new List<NoteEntitySheath>();
		}
		SubBeatNumber = 4;

		// Fallback chart names, used only when no SongInfoPackageScript with a songInfoCore is
		// found below.
		cueSheetBoy = "housePlan";
		cueSheetBoy = "kerberos";
		cueSheetBoy = "lalala";
		cueSheetGirl = "hard";
		//setSceneSize
		selectedSongBgRenderer.transform.localScale = new Vector3(134.85f, 134.85f, 1f);

		// Per-aspect layout: background scale, camera FOV on 4:3 and 3:2, pad pause art, and
		// canvas matching and metronome position on wide ratios; other ratios keep the default
		// scale set above.
		switch (CameraAdapter.GetRatioTypeWithRegular())
		{
			case CameraAdapter.ScreenRatioType.IPad_43:
				Camera.main.fieldOfView = 51.8f;
				selectedSongBgRenderer.transform.localScale = new Vector3(178.64f, 178.64f, 1f);
				pauseBgImage.sprite = pauseBgPadSprite;
				pauseBgImage.rectTransform.sizeDelta = new Vector2(960, 720);
				break;
			case CameraAdapter.ScreenRatioType.IPhone4_32:
				Camera.main.fieldOfView = 46.7f;
				selectedSongBgRenderer.transform.localScale = new Vector3(158.45f, 158.45f, 1f);
				pauseBgImage.sprite = pauseBgPadSprite;
				pauseBgImage.rectTransform.sizeDelta = new Vector2(960, 720);
				break;
			case CameraAdapter.ScreenRatioType.MIX_189:
				selectedSongBgRenderer.transform.localScale = new Vector3(151.7f, 151.7f, 1f);
				pauseButton.transform.parent.GetComponent<CanvasScaler>().screenMatchMode = CanvasScaler.ScreenMatchMode.Shrink;
				pauseButton.transform.localScale *= 1.4f;
				break;
			case CameraAdapter.ScreenRatioType.IPhoneX_199:
				selectedSongBgRenderer.transform.localScale = new Vector3(164.26f, 164.26f, 1f);
				pauseButton.transform.parent.GetComponent<CanvasScaler>().screenMatchMode = CanvasScaler.ScreenMatchMode.Shrink;
				pauseButton.transform.localScale *= 1.6f;
				metronomePeopleScript = FindObjectOfType<MetronomePeopleScript>();
				if (metronomePeopleScript)
				{
					metronomePeopleScript.GetComponent<RectTransform>().anchoredPosition = new Vector2(-375f, 20f);
				}
				break;
			case CameraAdapter.ScreenRatioType.IPad_20_9:
				selectedSongBgRenderer.transform.localScale = new Vector3(171.8f, 171.8f, 1f);
				movieController.movieParentTrans.localScale = new Vector3(1.53f, 1.53f, 1f);
				pauseButton.transform.parent.GetComponent<CanvasScaler>().screenMatchMode = CanvasScaler.ScreenMatchMode.Shrink;
				metronomePeopleScript = FindObjectOfType<MetronomePeopleScript>();
				if (metronomePeopleScript)
				{
					metronomePeopleScript.GetComponent<RectTransform>().anchoredPosition = new Vector2(-375f, 20f);
				}
				break;
			case CameraAdapter.ScreenRatioType.Quan:
				selectedSongBgRenderer.transform.localScale = new Vector3(209f, 209f, 1f);
				movieController.movieParentTrans.localScale = new Vector3(1.53f, 1.53f, 1f);
				pauseButton.transform.parent.GetComponent<CanvasScaler>().screenMatchMode = CanvasScaler.ScreenMatchMode.Shrink;
				metronomePeopleScript = FindObjectOfType<MetronomePeopleScript>();
				if (metronomePeopleScript)
				{
					metronomePeopleScript.GetComponent<RectTransform>().anchoredPosition = new Vector2(-375f, 20f);
				}
				break;
		}
		// Pause button starts hidden and disabled; PlayPause does nothing until
		// DimingInPauseButton enables it.
		pauseButton.enabled = false;
		pauseButtonImage = pauseButton.image;
		pauseButtonImage.color = Color.clear;
		pauseBgImage.gameObject.SetActive(false);

		// Stored advanced settings are newline-separated "key\tvalue" lines; they override the
		// glow color index and BGA freeze only while UseSceneSettingOnPlaying is on.
		string advSceneSetting = PlayerPrefs.GetString("AdvSceneSettingString", "\n");
		string[] AdvSettings = advSceneSetting.Split('\n');
		for (int i = 0; AdvSettingScript.UseSceneSettingOnPlaying && i < AdvSettings.Length; i++)
		{
			if (AdvSettings[i].StartsWith("UII_filterRbgSetting"))
			{
				int.TryParse(AdvSettings[i].Split('\t')[1], out glowRbgScript.colorIndex);
			}
			if (AdvSettings[i].StartsWith("UII_pvSetting"))
			{
				movieController.bgaFreeze = AdvSettings[i].Split('\t')[1] == "1";
			}
		}

		// Defaults for play without a song selection; overwritten from SongInfoCore and player
		// prefs below.
		HitEffectSetting = HitEffectMode.Auto;
		DisplayAdjustment = -10000;
		JudgeCompensate = -30000 - 400000;
		SongInfoPackageScript songinfoTemp = FindObjectOfType<SongInfoPackageScript>();
		if (songinfoTemp != null)
		{
			songinfoTemp.bgRenderer.gameObject.SetActive(false);
			if (songinfoTemp.songInfoCore != null)
			{
				songInfoCore = songinfoTemp.songInfoCore;
				songInfoCore.gameObject = songinfoTemp.gameObject;
				cueSheetBoy = songInfoCore.bmsCoreName;
				cueSheetGirl = songInfoCore.hardMode;
				// Scroll speed per tick; for example, SpeedStall 10 gives 0.0005, the same value
				// used later when this is not positive.
				SpeedL = songInfoCore.SpeedStall / 20000f;
				HitEffectSetting = (HitEffectMode)PlayerPrefs.GetInt("SoundHelper", 0);
				DisplayAdjustment += PlayerPrefs.GetInt("DisplayAdjustment", 0) * 1000;
				JudgeCompensate += PlayerPrefs.GetInt("JudgeCompensate", 0) * -10000;

				// Without a recorded purchase, the scene returns to song selection before any
				// chart or audio is loaded.
				if (!UserMemory.HasPurchaseId(songInfoCore.ProductId))
				{
					Debug.LogWarning("存档中没有购买记录 " + songInfoCore.ProductId);
					BackToSelectScene();
					return;
				}
				selectedSongBgRenderer.sprite = songInfoCore.LoadSongBgImmediately();
				blackBgRenderer.color = Color.black;
			}
		}
		// Pref value 0, the default, turns miss vibration on.
		MissVibrate = (PlayerPrefs.GetInt("MissVibrate", 0) == 0) ? true : false;
		JudgeGrade.Reset();

		TouchButtonClass.Reset(this);
		cueSheetName = "song_" + cueSheetBoy;
		string acbFilePath = cueSheetName + ".acb";
		string bmsTextAssetPath = "Song/" + cueSheetBoy + "_ios/";
		string bmsTextName = cueSheetBoy + "_" + cueSheetGirl;
		{
			bmsTextName += "_encrypt";
		}
		// Chart text comes from Resources under Song/<name>_ios/<name>_<difficulty>_encrypt and is
		// turned into text by AssetBundleManager.GetBmsText.
		TextAsset bmsTextAsset = Resources.Load(bmsTextAssetPath + bmsTextName) as TextAsset;
		assetBundlePath = "/Song/song_" + cueSheetBoy + ".assetbundle";
		songAssetBundle = AssetBundleManager.GetAssetBundleAtPath(assetBundlePath);
		// With expansion storage, cue sheet files are copied from streaming assets to
		// persistentDataPath/SongAcb and registered from there, including the shared enter and
		// hit-effect sheets.
		if (AssetBundleManager.UseObb())
		{
			string sourceAcbFilePath = Application.persistentDataPath + "/SongAcb/enterSceneSound.acb";
			AssetBundleManager.CopyForObb(Application.streamingAssetsPath + "/enterSceneSound.acb", sourceAcbFilePath);
			CriAtom.AddCueSheet("enterSceneSound", sourceAcbFilePath, string.Empty);
			acbFilePath = Application.persistentDataPath + "/SongAcb/song_" + cueSheetBoy + ".acb";
			AssetBundleManager.CopyForObb(Application.streamingAssetsPath + "/" + cueSheetName + ".acb", acbFilePath);
			string hitEffectPath = Application.persistentDataPath + "/SongAcb/hitEffect.acb";
			AssetBundleManager.CopyForObb(Application.streamingAssetsPath + "/hitEffect.acb", hitEffectPath);
			CriAtom.AddCueSheet("hitEffect", hitEffectPath, string.Empty);
		}
		CriAtom.AddCueSheet(cueSheetName, acbFilePath, string.Empty);
		CriAtomCueSheet cueSheetTemp = CriAtom.GetCueSheet(cueSheetName);
		string rawBmsText = AssetBundleManager.GetBmsText(bmsTextAsset);
		// Missing chart text or cue sheet data aborts to song selection.
		if (bmsTextAsset == null || rawBmsText == null || cueSheetTemp.acb == null)
		{
			Debug.LogError("未找到谱面\t" + bmsTextName);
			BackToSelectScene();
			return;
		}
		// Each line is "command\tfield\t..."; lines with fewer than two fields are skipped. Times
		// are in ticks; Note, LongNote, BeatLine, SpeedChange and BPMChanger times get
		// DisplayAdjustment, while MusicNote and effect times do not.
		string[] bmsTextLines = rawBmsText.Split('\n');
		foreach (string stringLine in bmsTextLines)
		{
			string[] data = stringLine.Split('\t');
			if (data.Length < 2)
			{
				continue;
			}
			string command = data[0];
			if (command.Equals("BPM"))
			{
				BPM = float.Parse(data[1], System.Globalization.CultureInfo.InvariantCulture);
				// Beat length in seconds and ticks; for example, 120 BPM gives 0.5 s and 5,000,000
				// ticks.
				BeatTime = 60f / BPM;
				BeatTimeL = (long)(BeatTime * 1e7f);
				Debug.Log("BPM = " + BPM + "\t\tBeatTime = " + BeatTime);
			}
			else if (command.Equals("WAV"))
			{
				string waveId = data[1];
				string originalWavName = data[2];
				CriAtomEx.CueInfo cueInfo = new CriAtomEx.CueInfo();
				cueSheetTemp.acb.GetCueInfo(originalWavName, out cueInfo);
				if (cueInfo.length > 0)
				{
					wavFileNames.Add(waveId, originalWavName);
					// The longest cue so far becomes the BGM; on a tie the earlier one stays,
					// because the comparison is strict.
					if (string.IsNullOrEmpty(bgmId) || cueInfo.length / 1000 > bgmLength)
					{
						bgmId = originalWavName;
						bgmLength = cueInfo.length / 1000;
					}
				}
			}
			else if (command.Equals("BeatLine"))
			{
				long insertTime = long.Parse(data[1]) + DisplayAdjustment;
				// Track wraps into 1–8; for example, 0 maps to 1, 7 to 8 and 8 to 1.
				int lineTrack = (int.Parse(data[2]) % 8) + 1;
				long removeTime = insertTime;
				// Without an explicit remove time, the beat line spans SubBeatNumber beats at the
				// BPM parsed so far.
				if (data.Length > 4)
				{
					removeTime = long.Parse(data[4]) + DisplayAdjustment;
				}
				else
				{
					removeTime = insertTime + BeatTimeL * SubBeatNumber + DisplayAdjustment;
				}
				BeatLine beatLine = new BeatLine(insertTime, lineTrack, data[3], removeTime, this);
				noteByTrack[lineTrack].Add(new NoteEntitySheath(beatLine));
			}
			else if (command.Equals("SpeedChange"))
			{
				long insertTime = long.Parse(data[1]) + DisplayAdjustment;
				float speedTemp = float.Parse(data[2], System.Globalization.CultureInfo.InvariantCulture);
				speedChangerList.Add(new SpeedChanger(insertTime, speedTemp));
			}
			else if (command.Equals("BPMChanger"))
			{
				long startTime = long.Parse(data[1]) + DisplayAdjustment;
				float toBpm = float.Parse(data[2], System.Globalization.CultureInfo.InvariantCulture);
				bpmChangerList.Add(new BPMChanger(startTime, toBpm));
			}
			else if (command.Equals("MusicNote"))
			{
				long originalShotTime = long.Parse(data[1]);
				string waveIdTemp = data[3];
				// Wave ids resolve at parse time, so a WAV line must precede any line that uses
				// its id. An unknown id drops a MusicNote, while Note and LongNote keep an empty
				// cue name.
				if (wavFileNames.ContainsKey(waveIdTemp))
				{
					MusicNote musicNote = new MusicNote(originalShotTime, int.Parse(data[2]), wavFileNames[waveIdTemp], this);
					musicNotes.Add(musicNote);
				}
			}
			else if (command.Equals("Note"))
			{
				long insertTime = long.Parse(data[1]) + DisplayAdjustment;
				int noteTrack = int.Parse(data[2]);
				string wavId = data[3];
				wavId = wavFileNames.ContainsKey(wavId) ? wavFileNames[wavId] : string.Empty;
				Note note = new Note(insertTime, noteTrack, wavId, this);
				noteByTrack[noteTrack].Add(new NoteEntitySheath(note));
			}
			else if (command.Equals("LongNote"))
			{
				long insertTime = long.Parse(data[1]) + DisplayAdjustment;
				int noteTrack = int.Parse(data[2]);
				string wavId = data[3];
				long removeTime = long.Parse(data[4]) + DisplayAdjustment;
				wavId = wavFileNames.ContainsKey(wavId) ? wavFileNames[wavId] : string.Empty;
				LongNote longNote = new LongNote(insertTime, noteTrack, wavId, removeTime, this);
				noteByTrack[noteTrack].Add(new NoteEntitySheath(longNote));
				// Remembered so that following LongNoteSub lines attach to this long note.
				longNoteTemp = longNote;
			}
			else if (command.Equals("LongNoteSub"))
			{
				long startTime = long.Parse(data[1]) + DisplayAdjustment;
				int track1 = int.Parse(data[2]);
				string wavId = data[3];
				long endTime = long.Parse(data[4]) + DisplayAdjustment;
				int track2 = int.Parse(data[5]);
				wavId = wavFileNames.ContainsKey(wavId) ? wavFileNames[wavId] : string.Empty;
				// Sub-segments attach to the most recent LongNote in file order, so a LongNoteSub
				// line must come after one.
				longNoteTemp.AddSub(startTime, track1, wavId, endTime, track2);
			}
			else if (command.Equals("NoteFactoryPrepare"))
			{
				int x = int.Parse(data[1]);
				int y = int.Parse(data[2]);
				int z = int.Parse(data[3]);
				int t = int.Parse(data[3]);
				noteFactory.NoteFactoryPrepare(x, y, z, t);
			}
			else if (command.Equals("SubBeatNumber"))
			{
				SubBeatNumber = int.Parse(data[1]);
			}
			// Visual effect commands are parsed only when the second tab field of the first stored
			// advanced-setting line is "0".
			if (AdvSettings[0].Split('\t')[1] == "0")
			{
				if (command.Equals("ReverseColor"))
				{
					long insertTime = long.Parse(data[1]);
					float reverseValue = float.Parse(data[2], System.Globalization.CultureInfo.InvariantCulture);
					long changeTime = long.Parse(data[3]);
					weatherController.AddReverseColor(insertTime, reverseValue, changeTime, ReverseMat);
				}
				else if (command.Equals("MoveCamera"))
				{
					long insertTime = long.Parse(data[1]);
					string direction = data[2];
					weatherController.AddMoveCamera(insertTime, direction, ReverseMat);
				}
				else if (command.Equals("ChangeColor R"))
				{
					long insertTime = long.Parse(data[1]);
					string colorArgbString = data[2];
					long changeTime = long.Parse(data[3]);
					weatherController.AddChangeColorR(insertTime, colorArgbString, changeTime, glowEffect);
				}
				else if (command.Equals("ChangeColor B"))
				{
					long insertTime = long.Parse(data[1]);
					string colorArgbString = data[2];
					long changeTime = long.Parse(data[3]);
					weatherController.AddChangeColorB(insertTime, colorArgbString, changeTime, glowEffect);
				}
				else if (command.Equals("ChangeColor G"))
				{
					long insertTime = long.Parse(data[1]);
					string colorArgbString = data[2];
					long changeTime = long.Parse(data[3]);
					weatherController.AddChangeColorG(insertTime, colorArgbString, changeTime, glowEffect);
				}
				else if (command.Equals("ShowBg"))
				{
					long insertTime = long.Parse(data[1]);
					string picName = data[2];
					long changeTime = long.Parse(data[3]);
					weatherController.AddShowBg(insertTime, picName, changeTime, ShowBg);
				}
			}
		}
		// Separate sources for BGM, other chart sounds and hit effects, each on a new scene object
		// with 2D output and Android low-latency voices.
		bgmAudioSourceCri = new GameObject("bgmSourceCri").AddComponent<CriAtomSource>();
		bgmAudioSourceCri.use3dPositioning = false;
		bgmAudioSourceCri.androidUseLowLatencyVoicePool = true;
		audioSourceCri = new GameObject("audioSourceCri").AddComponent<CriAtomSource>();
		audioSourceCri.use3dPositioning = false;
		audioSourceCri.androidUseLowLatencyVoicePool = true;
		hitEffectAudioSourceCri = new GameObject("hitEffectAudioSourceCri").AddComponent<CriAtomSource>(); ;
		hitEffectAudioSourceCri.use3dPositioning = false;
		hitEffectAudioSourceCri.androidUseLowLatencyVoicePool = true;
	
		metronomePeopleScript = FindObjectOfType<MetronomePeopleScript>();
		if (metronomePeopleScript)
		{
			// The metronome stays hidden until EnteringEffect finishes.
			metronomePeopleScript.gameObject.SetActive(false);
			metronomePeopleScript.songPlayer = this;
		}
		comboScript.metronomePeopleScript = metronomePeopleScript;
		// End time in ticks; the length is taken as seconds times 1e7, so for example 120 s gives
		// 1.2e9 ticks.
		songOverTime = 1e7f * (songInfoCore != null ? songInfoCore.songLength : bgmLength);
		movieController.SetBmsName(cueSheetBoy, (int)(songOverTime / 1e7f));
		SpeedL = SpeedL > 0 ? (SpeedL) : 0.0005f;
		defaultSpeedL = SpeedL;
		SpeedF = SpeedL * 1e7f;
		Debug.Log("note move length after enter = " + EnterForwardLength);
		PlayTicks = -40000000;
		StartCoroutine(PrepareingToStart());
	}

	/// <summary>
	/// Polls each frame until FinishPrepare is true; this class never sets it itself. It then
	/// enables Update processing, starts weather events and the intro fade, and reveals the pause
	/// button after 5 s.
	/// </summary>
	IEnumerator PrepareingToStart()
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
	/// Plays the enter sound and fades the song background out over 2.3 s. It then starts the glow
	/// colors, fades the black overlay over 3 s and finally shows the metronome.
	/// </summary>
	IEnumerator EnteringEffect()
	{
		audioSourceCri.Play("UII_enterSceneSound");
		float time = 2.3f;
		for (float timeShift = 0f; timeShift < time; timeShift += Time.deltaTime)
		{
			float progress = timeShift / time;
			selectedSongBgRenderer.color = new Color(1f, 1f, 1f, 1f - progress);
			yield return 0;
		}
		selectedSongBgRenderer.enabled = false;
		glowRbgScript.StartRgb();
		time = 3f;
		for (float timeShift = 0f; timeShift < time; timeShift += Time.deltaTime)
		{
			float progress = timeShift / time;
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
	/// Waits waitTime seconds, then raises the pause button's alpha from 0 to 1 over time seconds.
	/// Only after that is the button enabled, so PlayPause can act.
	/// </summary>
	IEnumerator DimingInPauseButton(float waitTime, float time)
	{
		yield return new WaitForSeconds(waitTime);
		for (float timeShift = 0f; timeShift < time; timeShift += Time.deltaTime)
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
		if (!start)
		{
			return;
		}
		// The clock follows frame time, not the audio position; KartunPatchV1 realigns the BGM
		// after long frames.
		PlayTicks = PlayTicks + (long)(Time.deltaTime * 1e7f);
		// WaitingToNextScene sets songOver before its first yield, which runs within
		// StartCoroutine, so the ending starts only once.
		if (songOverTime < PlayTicks && !songOver)
		{
			StartCoroutine(WaitingToNextScene("SettlementScene", true));
		}
		// Background sounds fire JudgeGrade.ScriptDelay ticks early, and several can fire in one
		// frame.
		while (playI < musicNotes.Count && musicNotes[playI].InsertTime <= PlayTicks + JudgeGrade.ScriptDelay)
		{
			musicNotes[playI].Knock(PlayTicks);
			playI++;
		}
		// After a change sets speedTree to -2, SpeedChanged stays true for the next two Updates
		// and clears on the third.
		if (SpeedChanged)
		{
			speedTree++;
			SpeedChanged = speedTree > 0 ? false : true;
		}
		// At most one speed change applies per frame; Changer scales the base speed, not the
		// current one.
		if (speedChangerIndex < speedChangerList.Count)
		{
			if (speedChangerList[speedChangerIndex].InsertTime <= PlayTicks)
			{
				SpeedL = defaultSpeedL * speedChangerList[speedChangerIndex++].Changer;
				SpeedF = SpeedL * 1e7f;
				Debug.Log("speed change\tSpeedL = " + SpeedL);
				SpeedChanged = true;
				speedTree = -2;
			}
		}

		// At most one BPM change applies per frame, updating the beat length used by later beat
		// lines and callers.
		if (bpmChangerIndex < bpmChangerList.Count)
		{
			if (bpmChangerList[bpmChangerIndex].InsertTime <= PlayTicks)
			{
				BPM = bpmChangerList[bpmChangerIndex++].Bpm;
				BeatTime = 60f / BPM;
				BeatTimeL = (long)(BeatTime * 1e7f);
				Debug.Log("BPM changed " + BPM + "\tBeatTime = " + BeatTime);
			}
		}
		NoteEnterUpdate();

		TouchButtonClass.UpdateTouchs();

		KartunPatchV1();
	}

	/// <summary>
	/// Picks, across tracks 1–8, the earliest unspawned entry within EnterForwardLength and spawns
	/// only that one. When N entries come into range at once, they take N frames to appear. Note
	/// and LongNote keep the returned script so touches can judge them.
	/// </summary>
	private void NoteEnterUpdate()
	{
		NoteEntitySheath entity = null;
		for (int i = 1; i < 9; i++)
		{
			if (enterIndex[i] < noteByTrack[i].Count
				&& GetDistance(noteByTrack[i][enterIndex[i]].InsertTime) < EnterForwardLength)
			{
				if (entity == null || noteByTrack[i][enterIndex[i]].InsertTime < entity.InsertTime)
				{
					entity = noteByTrack[i][enterIndex[i]];
				}
			}
		}
		if (entity != null)
		{
			enterIndex[entity.Track]++;
			switch (entity.Type)
			{
				case NoteEntity.NoteType.BeatLine:
					noteFactory.EnterBeatLine(entity.noteEntity as BeatLine);
					break;
				case NoteEntity.NoteType.Note:
					entity.noteEntityScript = noteFactory.EnterNote(entity.noteEntity as Note);
					break;
				case NoteEntity.NoteType.LongNote:
					entity.noteEntityScript = noteFactory.EnterLongNote(entity.noteEntity as LongNote);
					break;
			}
		}
	}

	/// <summary>
	/// Judges tracks 1–4 for a touch left of half the screen resolution width, otherwise tracks
	/// 5–8. It skips entries already knocked and knocks the earliest remaining one with the
	/// compensated time.
	/// </summary>
	public void AddTouch(TouchButtonClass.FingerTouch fingerTouch)
	{
		NoteEntitySheath entity = null;
		int trackMinR = fingerTouch.touch.position.x < Screen.currentResolution.width / 2 ? 1 : 5;
		for (int i = trackMinR; i < trackMinR + 4; i++)
		{
			while (knockIndex[i] < noteByTrack[i].Count && noteByTrack[i][knockIndex[i]].Knocked)
			{
				knockIndex[i]++;
			}
			if (knockIndex[i] < noteByTrack[i].Count)
			{
				if (entity == null || noteByTrack[i][knockIndex[i]].InsertTime < entity.InsertTime)
				{
					entity = noteByTrack[i][knockIndex[i]];
				}
			}
		}
		if (entity != null)
		{
			// An unspawned note has no script and returns false; a beat line returns true without
			// judging.
			if (entity.Knock(PlayTicks + JudgeCompensate))
			{

			}
		}
	}

	public void AddButton(int track)
	{
	}

	/// <summary>
	/// Pairs a chart entity with the script created when it spawns; selection code reads its time,
	/// track and type through it.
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

		internal long InsertTime { get { return noteEntity.InsertTime; } }
		internal int Track { get { return noteEntity.Track; } }
		internal NoteEntity.NoteType Type { get { return noteEntity.Type; } }
		internal bool Knocked { get { return noteEntity.Knocked; } }

		/// <summary>
		/// Beat lines always report true; notes not yet spawned report false; otherwise the spawned
		/// script decides.
		/// </summary>
		internal bool Knock(long knockTime)
		{
			if (isBeatLine)
				return true;
			if (noteEntityScript == null)
				return false;
			return noteEntityScript.Knock(knockTime);
		}

		internal string ToStringKnock()
		{
			return noteEntity.ToStringKnock();
		}
	}

	/// <summary>
	/// Triggers when this frame's delta is under 1/8 of the previous one; for example, a previous
	/// 0.4 s frame and a current 0.016 s frame pass, since 0.016 &lt; 0.05. It then restarts the
	/// playing BGM at (PlayTicks - bgmStartTime) / 10000 milliseconds so the audio matches the tick
	/// clock.
	/// </summary>
	private void KartunPatchV1()
	{
		if (Time.deltaTime < lastDt / 8f)
		{
			if (!string.IsNullOrEmpty(bgmAudioSourceCri.cueName) && bgmAudioSourceCri.status == CriAtomSource.Status.Playing)
			{
				bgmAudioSourceCri.Stop();
				bgmAudioSourceCri.startTime = (int)((PlayTicks - bgmStartTime) / 10000);
				bgmAudioSourceCri.Play();
			}
			if (Application.platform != RuntimePlatform.WindowsEditor)
			{
				Debug.Log("卡顿");
			}
		}
		lastDt = Time.deltaTime;
	}

	/// <summary>
	/// Maps judge grades 0–4 to animator state names; any other value gets "Default State".
	/// </summary>
	internal string GetJudgeGradeAnimStateName(int judgeGrade)
	{
		string animStateName = "Default State";
		switch (judgeGrade)
		{
			case 0:
				animStateName = "EX State";
				break;
			case 1:
				animStateName = "Exact State";
				break;
			case 2:
				animStateName = "Great State";
				break;
			case 3:
				animStateName = "Right State";
				break;
			case 4:
				animStateName = "Miss State";
				break;
		}
		return animStateName;
	}

	/// <summary>
	/// Only cue names registered from WAV lines play. The BGM cue restarts the BGM source from 0,
	/// records its start tick and starts the movie at the same tick; other cues share
	/// audioSourceCri.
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
				movieController.PlayBga(PlayTicks);
			}
			else
			{
				audioSourceCri.Play(wavId);
			}
		}
		return false;
	}

	/// <summary>
	/// Hit effects share one source, so the volume is set just before each play.
	/// </summary>
	public void PlayNoteHitEffectSound(float volume)
	{
		hitEffectAudioSourceCri.volume = volume;
		hitEffectAudioSourceCri.Play("common_note");
	}

	/// <summary>
	/// Plays the control-point cue 0.2 louder than the requested volume.
	/// </summary>
	public void PlayLongNoteSubHitEffectSound(float volume)
	{
		hitEffectAudioSourceCri.volume = volume + 0.2f;
		hitEffectAudioSourceCri.Play("control_points");
	}

	/// <summary>
	/// DeadLine plus the time gap times speed, summed piecewise over pending speed changes before
	/// insertTime. With SpeedL 0.0005, an entry 1e7 ticks ahead gives -170 + 5000 = 4830. With a ×2
	/// change at 5e6 ticks, it gives -170 + 2500 + 5000 = 7330.
	/// </summary>
	public float GetDistance(long insertTime)
	{
		float distance = DeadLine;
		long fromTime = PlayTicks;
		float speedLTemp = SpeedL;
		for (int i = speedChangerIndex; i < speedChangerList.Count; i++)
		{
			if (insertTime < speedChangerList[i].InsertTime)
			{
				break;
			}
			distance += ((speedChangerList[i].InsertTime - fromTime) * speedLTemp);
			fromTime = speedChangerList[i].InsertTime;
			speedLTemp = defaultSpeedL * speedChangerList[i].Changer;
		}
		distance += ((insertTime - fromTime) * speedLTemp);
		return distance;
	}

	/// <summary>
	/// Speed in effect at insertTime: the last pending change at or before it, otherwise the
	/// current SpeedL.
	/// </summary>
	public float GetSpeedL(long insertTime)
	{
		float speedLTemp = SpeedL;
		for (int i = speedChangerIndex; i < speedChangerList.Count; i++)
		{
			if (insertTime < speedChangerList[i].InsertTime)
			{
				break;
			}
			speedLTemp = defaultSpeedL * speedChangerList[i].Changer;
		}
		return speedLTemp;
	}

	/// <summary>
	/// Scans every BPM change from the start, and the last one at or before insertTime wins. 6e8 /
	/// Bpm is 60 s in ticks divided by BPM; for example, 150 gives 4,000,000. Before the first
	/// change, the current BeatTimeL is returned.
	/// </summary>
	public long GetBeatTimeL(long insertTime)
	{
		long beatTimeLTemp = BeatTimeL;
		for (int i = 0; i < bpmChangerList.Count; i++)
		{
			if (insertTime < bpmChangerList[i].InsertTime)
			{
				break;
			}
			beatTimeLTemp = (long)(6e8f / bpmChangerList[i].Bpm);
		}
		return beatTimeLTemp;
	}

	/// <summary>
	/// Ignored until the pause button is enabled, which covers the intro and the end of the song.
	/// It freezes the time scale and stops all coroutines, including fades. The BGM is stopped
	/// rather than paused because resume restarts it at an offset.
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
		pauseBgImage.gameObject.SetActive(true);
		audioSourceCri.Pause(true);
		bgmAudioSourceCri.Stop();
		movieController.Pause(PlayTicks);
		glowRbgScript.Pause();
		if (metronomePeopleScript)
		{
			metronomePeopleScript.Pause();
		}
	}

	/// <summary>
	/// The BGM restarts at (PlayTicks - bgmStartTime) / 10000 ms; for example, 3e8 ticks gives
	/// 30000 ms. SpeedChanged is forced on for two Updates, and the pause button fades back after 2
	/// s.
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
		bgmAudioSourceCri.startTime = (int)((PlayTicks - bgmStartTime) / 10000);
		bgmAudioSourceCri.Play();
		movieController.Resume(PlayTicks);
		glowRbgScript.Resume();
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

	/// <summary>
	/// Renames the carried selection object before returning so it is marked as coming back from
	/// play.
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
	/// Shared exit path. It resets the shader and time scale; at song end it marks songOver,
	/// notifies the glow and metronome, fades the button and reverse effect over 1 s and waits 4 s.
	/// Next it crossfades to the song background while desaturating, with grayscale only for the
	/// "in" difficulty at song end. Finally it cleans up, unloads the bundle only at song end,
	/// removes the cue sheet and loads the scene.
	/// </summary>
	IEnumerator WaitingToNextScene(string sceneName, bool isSongOver)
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
			glowRbgScript.SongOver();
			float pauseImageOverTime = 1f;
			for (float timeShift = 0f; timeShift < pauseImageOverTime; timeShift += Time.deltaTime)
			{
				float progress = timeShift / pauseImageOverTime;
				pauseButtonImage.color = new Color(1f, 1f, 1f, 1f - progress);
				// Reverse values below 0.5 snap to 0; others follow 1 - progress.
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
		}
		// The background crossfade takes 1.8 s after song end and 1 s otherwise.
		float bgTime = isSongOver ? 1.8f : 1f;
		colorCorrectionCurves.enabled = songInfoCore != null && songInfoCore.hardMode == "in" && isSongOver;
		for (int i = 0; i < pauseButtons.Length; i++)
		{
			pauseButtons[i].enabled = false;
		}
		selectedSongBgRenderer.gameObject.SetActive(true);
		selectedSongBgRenderer.enabled = true;
		for (float timeShift = 0f; timeShift < bgTime; timeShift += Time.deltaTime)
		{
			float progress = timeShift / bgTime;
			pauseBgImage.color = new Color(1f, 1f, 1f, 1f - progress);
			selectedSongBgRenderer.color = new Color(1f, 1f, 1f, progress);
			colorCorrectionCurves.saturation = 1f - progress;
			yield return 0;
		}
		pauseBgImage.color = Color.clear;
		selectedSongBgRenderer.color = Color.white;
		colorCorrectionCurves.saturation = 0f;
		yield return StartCoroutine(WaitingClean(2f, isSongOver));
		if (songAssetBundle && isSongOver)
		{
			AssetBundleManager.UnloadAssetBundleAtPath(assetBundlePath);
		}
		CriAtom.RemoveCueSheet(cueSheetName);
		SceneManager.LoadScene(sceneName);
	}

	/// <summary>
	/// Stops Update, saves the sync number on a new record when withSave is set, waits a frame,
	/// then destroys notes and unloads assets. It pads the total to leastTime real seconds; for
	/// example, 0.5 s of cleanup waits another 1.5 s.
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

	/// <summary>
	/// Pauses when the app is backgrounded outside the Windows editor; PlayPause ignores this while
	/// the pause button is disabled.
	/// </summary>
	private void OnApplicationPause(bool pauseStatus)
	{
		if (pauseStatus && Application.platform != RuntimePlatform.WindowsEditor)
			PlayPause();
	}

	private void OnApplicationFocus(bool focusStatus)
	{
		// Losing focus pauses in the same way as backgrounding.
		if (!focusStatus && Application.platform != RuntimePlatform.WindowsEditor)
			PlayPause();
		Debug.Log("OnApplicationFocus focusStatus = " + focusStatus);
	}

	private void OnApplicationQuit()
	{
		Debug.Log("OnApplicationQuit");
	}
}
