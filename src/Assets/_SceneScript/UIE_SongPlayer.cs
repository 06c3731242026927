/*
 * Runs one play session of a rhythm chart. Awake reads the chart text line by line into per-track
 * note lists, speed and BPM change lists and effect schedules. It also registers CRI cue sheets
 * and picks the longest cue as the background track; PrepareingToStart then waits for
 * FinishPrepare before setting start. Each Update advances PlayTicks (1e7 per second, so 100 ns
 * ticks), fires music notes, applies due speed and BPM changes, lets at most one note enter
 * through the note factory and polls touches. Touches arriving through AddTouch knock the earliest
 * unknocked note on the touched half of the lanes. Pause, resume and WaitingToNextScene stop,
 * restart and wind down this loop, reseeking the background audio from bgmStartTime.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Diagnostics;
using BMSLib;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class UIE_SongPlayer : MonoBehaviour, IBMSPlayer, TouchButtonClass.ITouchResponse
{
	public Material ReverseMat;
	public ColorCorrectionCurves colorCorrectionCurves;

	public UIE_JudgeMessageScript judgeMessageScript;
	public UIE_ComboScript comboScript;

	public UIE_NoteFactory noteFactory;
	public UIE_TouchController touchController;

	public UIE_BackgroundPeopleScript backgroundPeopleScript;

	public UIE_WeatherController weatherController;

	private MetronomePeopleScript metronomePeopleScript;

	/// <summary>
	/// Maps a chart wav name to its CRI cue id. Only cues with a positive length are added, so
	/// chart references to other names resolve to an empty cue or are dropped.
	/// </summary>
	private Dictionary<string, string> wavFileNames = new Dictionary<string, string>();

	internal SongInfoCore songInfoCore;
	private string cueSheetName;
	private bool start; //生命周期仅存于准备阶段之后，结束阶段前，切换到暂停画面时变为false

	/// <summary>
	/// 歌曲播放完成的时间点，当前时间超过此则进入结算界面，单位为ticks
	/// </summary>
	private float songOverTime;
	private bool songOver;

	private string bgmId;
	private long bgmLength;
	private long bgmStartTime;
	private CriAtomSource bgmAudioSourceCri;

	private CriAtomSource audioSourceCri;

	private CriAtomSource hitEffectAudioSourceCri;

	/// <summary>
	/// Both change lists are walked forward with speedChangerIndex and bpmChangerIndex, so they
	/// have to be in ascending InsertTime order as read from the chart.
	/// </summary>
	private List<SpeedChanger> speedChangerList = new List<SpeedChanger>();
	private List<BPMChanger> bpmChangerList = new List<BPMChanger>();

	private List<MusicNote> musicNotes = new List<MusicNote>();

	/// <summary>
	/// Counter that keeps SpeedChanged true for a few frames after a change; see Update for the
	/// trace.
	/// </summary>
	private int speedTree;

	private float defaultSpeedL;
	/// <summary>
	/// Index of the next speed change not yet applied. GetDistance and GetSpeedL start scanning
	/// from here, so applied changes are only represented by the current SpeedL.
	/// </summary>
	private int speedChangerIndex;
	private int bpmChangerIndex;

	/// <summary>
	/// 播放进度
	/// </summary>
	private int playI;

	/// <summary>
	/// One list per track index 0 to 8. Note entry and touch handling only scan tracks 1 to 8, and
	/// each list must be in ascending InsertTime order because only the entry at the track's index
	/// is examined.
	/// </summary>
	private List<NoteEntitySheath>[] noteByTrack = new List<NoteEntitySheath>[9];
	/// <summary>
	/// Per-track index of the next note that has not yet been handed to the note factory.
	/// </summary>
	private int[] enterIndex = new int[9];
	/// <summary>
	/// Per-track index of the first note that is not yet knocked. AddTouch advances it past knocked
	/// notes lazily.
	/// </summary>
	private int[] knockIndex = new int[9];

	private string assetBundlePath;
	private AssetBundle songAssetBundle;

	/// <summary>
	/// Descending distance thresholds paired by index with uieFarLockScales. GetUIELookScale1 keeps
	/// the last threshold the distance is below.
	/// </summary>
	private float[] uieFarLockScaleDistances = { 10000, 7000, 5000, 3500, 2200, 1400 };
	private float[] uieFarLockScales = { 80, 110, 120, 140, 175, 220 };
	/// <summary>
	/// 横坐标放大倍数最大值
	/// </summary>
	private float[] trackXscaleMax = { 1, 1, 3, 3, 3, 3, 3, 3, 1 };

	/// <summary>
	/// Screen-space reference values measured once in PrepareingToStart at world y 8700.
	/// GetUIELookScale1 divides by them.
	/// </summary>
	private float uieFarLockWidth;
	private float uieFarLockWidthHalf;

	/// <summary>
	/// 键盘对轨道的影响
	/// </summary>
	internal float[] TrackX { get; private set; }
	/// <summary>
	/// 键盘相关的特效应该位于的横坐标
	/// </summary>
	internal float[] TouchPeopleX { get; private set; }

	private bool useNormalMove;

	public Button pauseButton;
	private Image pauseButtonImage;

	public Button[] pauseButtons;
	public Image pauseBgImage;
	public Sprite pauseBgPadSprite;

	public SpriteRenderer selectedSongBgRenderer;
	public SpriteRenderer whiteBgRenderer;

	public Transform duiLian1;
	public Transform duiLian2;

	public SpriteRenderer ShowBg;

	public GlowEffect glowEffect;

	internal float DeadLine { get { return -170; } }

	internal float EnterForwardLength { get { return 7500; } }

	/// <summary>
	/// 提示音频反馈偏移
	/// </summary>
	internal long DisplayAdjustment { get; private set; }
	/// <summary>
	/// 判定偏移
	/// </summary>
	internal long JudgeCompensate { get; private set; }

	/// <summary>
	/// 歌曲的BPM
	/// </summary>
	public float BPM { get; private set; }
	/// <summary>
	/// 歌曲的拍速，一拍所用的秒数
	/// </summary>
	public float BeatTime { get; private set; }
	public long BeatTimeL { get; private set; }

	/// <summary>
	/// 音符分数的分母
	/// </summary>
	public int SubBeatNumber { get; private set; }
	/// <summary>
	/// 歌曲实际已进行的时间，包括跳过的暂停，开始时为-70000000L，以待seGo
	/// </summary>
	public long PlayTicks { get; private set; }

	internal bool FinishPrepare { get; set; }

	/// <summary>
	/// Miss后是否震动
	/// </summary>
	internal bool MissVibrate { get; private set; }

	/// <summary>
	/// 是否发生了SpeedChange，在下一帧置回为false
	/// </summary>
	public bool SpeedChanged { get; private set; }
	/// <summary>
	/// 渲染速度，单位是 每Tick所移动的距离
	/// </summary>
	public float SpeedL { get; private set; }
	/// <summary>
	/// 渲染速度，单位是 每秒所移动的距离
	/// </summary>
	public float SpeedF { get; private set; }

	public HitEffectMode HitEffectSetting { get; private set; }

	private float lastDt;

	#region 初始化
	//初始化，生成和谱面事件
	void Awake()
	{
		// Awake does all chart loading synchronously. Any early return after BackToSelectScene
		// leaves start false, so Update does nothing while the scene change runs.
		Resources.UnloadUnusedAssets();

		UnityEngine.Debug.Log("Stopwatch.Frequency = " + Stopwatch.Frequency + "\nSystemInfo.operatingSystem = " + SystemInfo.operatingSystem);

		// Lane x positions indexed by track. Index 0 is a placeholder because tracks are numbered
		// 1 to 8: 1 to 4 negative (left), 5 to 8 positive (right).
		TrackX = new float[] { 0, -288, -216, -143, -70, 70, 143, 216, 288 };
		TouchPeopleX = new float[] { 0, -255, -192, -126, -61, 61, 126, 192, 255 };

		string assetName = string.Empty;

		string hardName = string.Empty;

		LongNote lastContinuyLongNote = null;

		for (int track = 0; track < 9; track++)
		{
			noteByTrack[track] = new List<NoteEntitySheath>();
		}

		SubBeatNumber = 4;

		// Defaults used when no SongInfoPackageScript carries a song. They load the sheet at
		// Song/rpg_ios/rpg_hard_encrypt.
		assetName = "rpg";
		hardName = "hard";

		// Per aspect-ratio layout: camera field of view, background scale, pause background sprite
		// and size, pause button scaling and metronome placement. Unknown ratios keep the scene's
		// values.
		switch (CameraAdapter.GetRatioTypeWithRegular())
		{
			case CameraAdapter.ScreenRatioType.IPad_43:
				Camera.main.fieldOfView = 51.8f;
				selectedSongBgRenderer.transform.localScale = Vector3.one * 53.6f;
				pauseBgImage.sprite = pauseBgPadSprite;
				pauseBgImage.rectTransform.sizeDelta = new Vector2(960, 720);
				break;
			case CameraAdapter.ScreenRatioType.IPhone4_32:
				Camera.main.fieldOfView = 46.7f;
				selectedSongBgRenderer.transform.localScale = Vector3.one * 47.54f;
				pauseBgImage.sprite = pauseBgPadSprite;
				pauseBgImage.rectTransform.sizeDelta = new Vector2(960, 720);
				break;
			case CameraAdapter.ScreenRatioType.MIX_189:
				selectedSongBgRenderer.transform.localScale = Vector3.one * 45.5f;
				pauseButton.transform.parent.GetComponent<CanvasScaler>().screenMatchMode = CanvasScaler.ScreenMatchMode.Shrink;
				pauseButton.transform.localScale *= 1.4f;
				break;
			case CameraAdapter.ScreenRatioType.IPhoneX_199:
				selectedSongBgRenderer.transform.localScale = Vector3.one * 49.3f;
				pauseButton.transform.parent.GetComponent<CanvasScaler>().screenMatchMode = CanvasScaler.ScreenMatchMode.Shrink;
				pauseButton.transform.localScale *= 1.6f;
				metronomePeopleScript = FindObjectOfType<MetronomePeopleScript>();
				if (metronomePeopleScript)
				{
					metronomePeopleScript.GetComponent<RectTransform>().anchoredPosition = new Vector2(-375, 20);
				}
				break;
			case CameraAdapter.ScreenRatioType.IPad_20_9:
				selectedSongBgRenderer.transform.localScale = Vector3.one * 51.6f;
				pauseButton.transform.parent.GetComponent<CanvasScaler>().screenMatchMode = CanvasScaler.ScreenMatchMode.Shrink;
				metronomePeopleScript = FindObjectOfType<MetronomePeopleScript>();
				if (metronomePeopleScript)
				{
					metronomePeopleScript.GetComponent<RectTransform>().anchoredPosition = new Vector2(-375, 20);
				}
				break;
			case CameraAdapter.ScreenRatioType.Quan:
				selectedSongBgRenderer.transform.localScale = Vector3.one * 62.8f;
				pauseButton.transform.parent.GetComponent<CanvasScaler>().screenMatchMode = CanvasScaler.ScreenMatchMode.Shrink;
				metronomePeopleScript = FindObjectOfType<MetronomePeopleScript>();
				if (metronomePeopleScript)
				{
					metronomePeopleScript.GetComponent<RectTransform>().anchoredPosition = new Vector2(-375, 20);
				}
				break;
			default:
				break;
		}

		if (CameraAdapter.GetRatioTypeWithRegular() == CameraAdapter.ScreenRatioType.Quan)
		{
			duiLian1.localPosition = new Vector3(-345, 130, 500);
			duiLian1.localScale = new Vector3(30, 30, 1);
			duiLian2.localPosition = new Vector3(345, 130, 500);
			duiLian2.localScale = new Vector3(30, 30, 1);
		}
		else
		{
			duiLian1.localPosition = new Vector3(-111, 130, 500);
			duiLian1.localScale = new Vector3(25, 25, 1);
			duiLian2.localPosition = new Vector3(111, 130, 500);
			duiLian2.localScale = new Vector3(25, 25, 500);
		}
		pauseButton.enabled = false;
		pauseButtonImage = pauseButton.image;
		pauseButtonImage.color = Color.clear;
		pauseBgImage.gameObject.SetActive(false);

		// Scene settings are stored as newline-separated lines of tab-separated key and value.
		// With the default "\n" the loop sees only empty strings and changes nothing. The loop
		// only runs when AdvSettingScript.UseSceneSettingOnPlaying is set.
		string[] parameters_beforeScene = PlayerPrefs.GetString("AdvSceneSettingString", "\n").Split('\n');
		for (int i = 0; AdvSettingScript.UseSceneSettingOnPlaying && i < parameters_beforeScene.Length; i++)
		{
			if (parameters_beforeScene[i].StartsWith("UIE_moveSetting"))
			{
				useNormalMove = parameters_beforeScene[i].Split('\t')[1] == "1";
			}
			else if (parameters_beforeScene[i].StartsWith("UIE_kitchenSetting"))
			{
				backgroundPeopleScript.defaultFire = parameters_beforeScene[i].Split('\t')[1] == "1";
			}
		}

		HitEffectSetting = HitEffectMode.Auto;
		// Both offsets are in ticks: -10000 is one millisecond earlier, and -10000 * 43 is -430000
		// ticks, or 43 ms.
		DisplayAdjustment = -10000 * 1;
		JudgeCompensate = -10000 * 43;

		var songInfoPackageScript = FindObjectOfType<SongInfoPackageScript>();
		if (songInfoPackageScript != null)
		{
			songInfoPackageScript.bgRenderer.gameObject.SetActive(false);
			if (songInfoPackageScript.songInfoCore != null)
			{
				songInfoCore = songInfoPackageScript.songInfoCore;
				songInfoCore.gameObject = songInfoPackageScript.gameObject;

				assetName = songInfoCore.bmsCoreName;
				hardName = songInfoCore.hardMode;

				// Example: a SpeedStall of 6 gives 6 / 20000 = 0.0003 distance units per tick, the
				// same value as the fallback used at the end of Awake.
				SpeedL = songInfoCore.SpeedStall / 20000f;

				HitEffectSetting = (HitEffectMode)PlayerPrefs.GetInt("SoundHelper", 0);
				// The stored DisplayAdjustment is added as value * 1000 ticks, so 5 gives -10000 +
				// 5000 = -5000. JudgeCompensate is subtracted as value * 10000, so 2 gives -430000
				// - 20000 = -450000.
				DisplayAdjustment += PlayerPrefs.GetInt("DisplayAdjustment", 0) * 1000;
				JudgeCompensate += PlayerPrefs.GetInt("JudgeCompensate", 0) * -10000;

				// Without a purchase record the session is abandoned before any audio or chart is
				// loaded.
				if (!UserMemory.HasPurchaseId(songInfoCore.ProductId, false))
				{
					UnityEngine.Debug.LogWarning("存档中没有购买记录 " + songInfoCore.ProductId);
					BackToSelectScene();
					return;
				}

				selectedSongBgRenderer.sprite = songInfoCore.LoadSongBgImmediately();

				whiteBgRenderer.enabled = true;
				whiteBgRenderer.color = Color.white;
			}
		}

		MissVibrate = PlayerPrefs.GetInt("MissVibrate", 0) == 0 ? false : true;

		JudgeGrade.Reset();
		// Registers this object as the receiver of touch callbacks (AddTouch and AddButton)
		// through the ITouchResponse interface.
		TouchButtonClass.Reset(this);
		{
			cueSheetName = "song_" + assetName;
			string acbPath = cueSheetName + ".acb";

			string file = "Song/" + assetName + "_ios/";
			string songName = assetName + "_" + hardName;
			songName += "_encrypt";
			UnityEngine.TextAsset sheet = (TextAsset)Resources.Load(file + songName);

			assetBundlePath = "/Song/song_" + assetName + ".assetbundle";
			songAssetBundle = AssetBundleManager.GetAssetBundleAtPath(assetBundlePath);

			// When the OBB path is in use, the .acb files are copied from streamingAssets to
			// persistentDataPath and registered from there. Otherwise the song sheet is registered
			// by its bare file name.
			if (AssetBundleManager.UseObb())
			{
				var enterSceneAcbPath = Application.persistentDataPath + "/SongAcb/enterSceneSound.acb";
				AssetBundleManager.CopyForObb(Application.streamingAssetsPath + "/enterSceneSound.acb", enterSceneAcbPath);
				CriAtom.AddCueSheet("enterSceneSound", enterSceneAcbPath, string.Empty);

				acbPath = Application.persistentDataPath + "/SongAcb/song_" + assetName + ".acb";
				AssetBundleManager.CopyForObb(Application.streamingAssetsPath + "/" + cueSheetName + ".acb", acbPath);

				var hitEffectAcbPath = Application.persistentDataPath + "/SongAcb/hitEffect.acb";
				AssetBundleManager.CopyForObb(Application.streamingAssetsPath + "/hitEffect.acb", hitEffectAcbPath);
				CriAtom.AddCueSheet("hitEffect", hitEffectAcbPath, string.Empty);
			}

			CriAtom.AddCueSheet(cueSheetName, acbPath, string.Empty);
			var cueSheet = CriAtom.GetCueSheet(cueSheetName);

			string bms = AssetBundleManager.GetBmsText(sheet);

			// Any of the chart asset, its decoded text or the song cue sheet missing sends the
			// player back to song selection.
			if (sheet == null || bms == null || cueSheet.acb == null)
			{
				UnityEngine.Debug.LogError("未找到谱面\t" + songName);
				BackToSelectScene();
				return;
			}

			string[] line;
			string type;
			string wav;
			string wavId;
			CriAtomEx.CueInfo cueInfo = new CriAtomEx.CueInfo();
			// Each chart line is tab-separated with the record type first; lines with fewer than
			// two fields are skipped. Most note and change times get DisplayAdjustment added,
			// while MusicNote, ChiefClimax and the effect records keep their raw times.
			foreach (var lines in bms.Split('\n'))
			{
				line = lines.Split('\t');
				if (line.Length < 2)
				{
					continue;
				}
				type = line[0];

				if (type.Equals("BPM"))
				{
					// Example: BPM 150 gives BeatTime 60 / 150 = 0.4 s and BeatTimeL 4000000
					// ticks.
					BPM = float.Parse(line[1], System.Globalization.CultureInfo.InvariantCulture);
					BeatTime = 60f / BPM;
					BeatTimeL = (long)(BeatTime * 1e7f);
					UnityEngine.Debug.Log("BeatTime = " + BeatTime);
				}
				else if (type.Equals("WAV"))
				{
					wav = line[1];
					wavId = line[2];
					cueSheet.acb.GetCueInfo(wavId, out cueInfo);
					// The cue length is divided by 1000 and later multiplied by 1e7 as seconds for
					// songOverTime. The longest cue becomes bgmId, and ties keep the first one. A
					// wav name repeated in the chart makes Dictionary.Add throw, which ends Awake.
					if (cueInfo.length > 0)
					{
						wavFileNames.Add(wav, wavId);
						//添加时间最长的作为bgm
						if (string.IsNullOrEmpty(bgmId) || cueInfo.length / 1000 > bgmLength)
						{
							bgmId = wavId;
							bgmLength = cueInfo.length / 1000;
						}
					}
				}
				else if (type.Equals("NoteFactoryPrepare"))
				{
					var tapLife = int.Parse(line[1]);
					var holdLife = int.Parse(line[2]);
					var nJudgeCount = int.Parse(line[3]);
					var lJudgeCount = int.Parse(line[4]);
					noteFactory.NoteFactoryPrepare(tapLife, holdLife, nJudgeCount, lJudgeCount);
				}
				else if (type.Equals("SpeedChange"))
				{
					var insertTime = long.Parse(line[1]) + DisplayAdjustment;
					var changer = float.Parse(line[2], System.Globalization.CultureInfo.InvariantCulture);
					speedChangerList.Add(new SpeedChanger(insertTime, changer));
				}
				else if (type.Equals("BPMChanger"))
				{
					var insertTime = long.Parse(line[1]) + DisplayAdjustment;
					var bpm = float.Parse(line[2], System.Globalization.CultureInfo.InvariantCulture);
					bpmChangerList.Add(new BPMChanger(insertTime, bpm));
				}
				else if (type.Equals("MusicNote"))
				{
					// Music notes whose wav name has no registered cue are dropped rather than
					// kept silent.
					long inserTime = long.Parse(line[1]);
					string wavName = line[3];
					if (wavFileNames.ContainsKey(wavName))
					{
						MusicNote musicNote = new MusicNote(inserTime, int.Parse(line[2]), wavFileNames[wavName], this);
						musicNotes.Add(musicNote);
					}
				}
				else if (type.Equals("Note"))
				{
					long time = long.Parse(line[1]) + DisplayAdjustment;
					int track = int.Parse(line[2]);
					string wave = line[3];
					// Notes without a known cue keep an empty wave id but still become playable
					// notes.
					wave = wavFileNames.ContainsKey(wave) ? wavFileNames[wave] : string.Empty;
					BMSLib.Note note = new Note(time, track, wave, this);
					noteByTrack[track].Add(new NoteEntitySheath(note));
				}
				else if (type.Equals("LongNote"))
				{
					long time = long.Parse(line[1]) + DisplayAdjustment;
					int track = int.Parse(line[2]);
					string wave = line[3];
					long subTime = long.Parse(line[4]) + DisplayAdjustment;
					wave = wavFileNames.ContainsKey(wave) ? wavFileNames[wave] : string.Empty;
					var longNote = new BMSLib.LongNote(time, track, wave, subTime, this);

					noteByTrack[track].Add(new NoteEntitySheath(longNote));
					// Remembered so that following LongNoteSub lines attach to it. Each sub line
					// must therefore come after its LongNote in the chart.
					lastContinuyLongNote = longNote;
				}
				else if (type.Equals("LongNoteSub"))
				{
					long time = long.Parse(line[1]) + DisplayAdjustment;
					int track = int.Parse(line[2]);
					string wave = line[3];
					long subTime = long.Parse(line[4]) + DisplayAdjustment;
					int subIndex = int.Parse(line[5]);
					wave = wavFileNames.ContainsKey(wave) ? wavFileNames[wave] : string.Empty;
					lastContinuyLongNote.AddSub(time, track, wave, subTime, subIndex);
				}
				else if (type.Equals("DefaultChiefClimax"))
				{
					var fire = bool.Parse(line[1]);
					// Scene settings, when enabled, override the chart's default and timed fire
					// states.
					if (!AdvSettingScript.UseSceneSettingOnPlaying)
					{
						backgroundPeopleScript.defaultFire = fire;
					}
				}
				else if (type.Equals("ChiefClimax"))
				{
					var insertTime = long.Parse(line[1]);
					var fire = bool.Parse(line[2]);

					if (!AdvSettingScript.UseSceneSettingOnPlaying)
					{
						backgroundPeopleScript.AddFireTime(insertTime, fire);
					}
				}
				else if (type.Equals("SubBeatNumber"))
				{
					SubBeatNumber = int.Parse(line[1]);
				}
				// The effect records below (colour inversion, camera moves, colour channel
				// changes, background display) are scheduled only when the first scene-setting
				// line's value is "0".
				if (parameters_beforeScene[0].Split('\t')[1] == "0")
				{
					if (type.Equals("ReverseColor"))
					{
						var insertTime = long.Parse(line[1]);
						var discoThreshold = float.Parse(line[2], System.Globalization.CultureInfo.InvariantCulture);
						var time = long.Parse(line[3]);
						weatherController.AddReverseColor(insertTime, discoThreshold, time, ReverseMat);
					}
					else if (type.Equals("MoveCamera"))
					{
						var insertTime = long.Parse(line[1]);
						var value = line[2];
						weatherController.AddMoveCamera(insertTime, value, ReverseMat);
					}
					else if (type.Equals("ChangeColor R"))
					{
						var insertTime = long.Parse(line[1]);
						var value = line[2];
						var time = long.Parse(line[3]);
						weatherController.AddChangeColorR(insertTime, value, time, glowEffect);
					}
					else if (type.Equals("ChangeColor B"))
					{
						var insertTime = long.Parse(line[1]);
						var value = line[2];
						var time = long.Parse(line[3]);
						weatherController.AddChangeColorB(insertTime, value, time, glowEffect);
					}
					else if (type.Equals("ChangeColor G"))
					{
						var insertTime = long.Parse(line[1]);
						var value = line[2];
						var time = long.Parse(line[3]);
						weatherController.AddChangeColorG(insertTime, value, time, glowEffect);
					}
					else if (type.Equals("ShowBg"))
					{
						var insertTime = long.Parse(line[1]);
						var value = line[2];
						var time = long.Parse(line[3]);
						weatherController.AddShowBg(insertTime, value, time, ShowBg);
					}
				}
			}

			// Three separate sources: the background track (restarted and seeked on its own),
			// chart key sounds, and hit feedback. Stopping or seeking one does not cut the others.
			bgmAudioSourceCri = new GameObject("bgmSourceCri").AddComponent<CriAtomSource>();
			bgmAudioSourceCri.use3dPositioning = false;
			bgmAudioSourceCri.androidUseLowLatencyVoicePool = true;
			audioSourceCri = new GameObject("audioSourceCri").AddComponent<CriAtomSource>();
			audioSourceCri.use3dPositioning = false;
			audioSourceCri.androidUseLowLatencyVoicePool = true;
			hitEffectAudioSourceCri = new GameObject("hitEffectAudioSourceCri").AddComponent<CriAtomSource>();
			hitEffectAudioSourceCri.use3dPositioning = false;
			hitEffectAudioSourceCri.androidUseLowLatencyVoicePool = true;

			metronomePeopleScript = FindObjectOfType<MetronomePeopleScript>();
			if (metronomePeopleScript)
			{
				metronomePeopleScript.gameObject.SetActive(false);
				metronomePeopleScript.songPlayer = this;
			}
			comboScript.metronomePeopleScript = metronomePeopleScript;
		}

		// songOverTime comes from the song info's length when a song was passed in, otherwise from
		// the longest cue. Both are multiplied by 1e7 as seconds into ticks.
		songOverTime = 1e7f * (songInfoCore != null ? songInfoCore.songLength : bgmLength);
		// A non-positive speed falls back to 0.0003, which gives SpeedF = 3000 units per second.
		SpeedL = SpeedL > 0 ? SpeedL : 0.0003f;

		defaultSpeedL = SpeedL;
		SpeedF = SpeedL * 1e7f;

		UnityEngine.Debug.Log("note move length after enter = " + EnterForwardLength);
		// Play starts 7 seconds (70000000 ticks) before chart time 0, leaving lead-in time before
		// the first notes.
		PlayTicks = -70000000L;

		StartCoroutine(PrepareingToStart());
	}

	IEnumerator PrepareingToStart()
	{
		// Records the screen x of world x 0 and the screen width of 10 world units at y 8700.
		// GetUIELookScale1 compares its own measurements against these.
		uieFarLockWidthHalf = Camera.main.WorldToScreenPoint(new Vector3(0, 8700, 0)).x;
		uieFarLockWidth = Camera.main.WorldToScreenPoint(new Vector3(10, 8700, 0)).x - uieFarLockWidthHalf;
		UnityEngine.Debug.Log("uieFarLockWidthHalf = " + uieFarLockWidthHalf);
		// Polls every frame until FinishPrepare becomes true. Only then is start set, so PlayTicks
		// does not advance before that.
		while (!FinishPrepare)
		{
			yield return 0;
		}
		enabled = true;
		start = true;
		weatherController.StartPlay();
		UnityEngine.Debug.Log((songInfoCore != null ? songInfoCore.RealName : string.Empty) + " start play");
		StartCoroutine(EnteringEffect());
		StartCoroutine(DimingInPauseButton(5, 1));
	}

	void Start()
	{
	}

	/// <summary>
	/// UIE专用的进入特效
	/// </summary>
	/// <returns></returns>
	IEnumerator EnteringEffect()
	{
		// Timed with scaled WaitForSeconds: the song background hides after 1 s, the white cover
		// 0.05 s later, then the enter sound plays and the metronome figure is shown.
		yield return new WaitForSeconds(1f);
		selectedSongBgRenderer.enabled = false;
		yield return new WaitForSeconds(0.05f);
		whiteBgRenderer.enabled = false;
		audioSourceCri.Play("UIE_enterSceneSound");
		if (metronomePeopleScript)
		{
			metronomePeopleScript.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// Fades the pause button alpha from 0 to 1 over time seconds after waitTime seconds. The
	/// button is only enabled at the end, and PlayPause returns early until then.
	/// </summary>
	IEnumerator DimingInPauseButton(float waitTime, float time)
	{
		yield return new WaitForSeconds(waitTime);
		//渐显
		{
			float progress, timeShift = 0;
			while (timeShift < time)
			{
				progress = timeShift / time;
				pauseButtonImage.color = new Color(1, 1, 1, progress);
				yield return 0;
				timeShift += Time.deltaTime;
			}
		}
		pauseButton.enabled = true;
		pauseButtonImage.color = Color.white;
	}
	#endregion

	#region play loop
	//演奏期间更新，主要检查下一个note的时间，是否思打到音符
	void Update()
	{
		// start is false before preparation ends, while paused, and once WaitingClean begins.
		if (!start)
		{
			return;
		}
		// Time.deltaTime is scaled, so frames during a zero time scale add nothing. At 60 fps each
		// frame adds about 166666 ticks.
		PlayTicks += (long)(Time.deltaTime * 1e7f);

		// WaitingToNextScene sets songOver before its first yield, so this check starts the end
		// sequence only once.
		if (songOverTime < PlayTicks && !songOver)
		{
			StartCoroutine(WaitingToNextScene("SettlementScene", true));
		}

		// Music notes are triggered JudgeGrade.ScriptDelay ticks ahead of PlayTicks. Several can
		// fire in one frame.
		while (playI < musicNotes.Count && musicNotes[playI].InsertTime <= PlayTicks + JudgeGrade.ScriptDelay)//musicNotes介入音效
		{
			musicNotes[playI].Knock(PlayTicks);
			playI++;
		}

		// Trace: a change sets speedTree to -2 with the flag true. The next Update raises it to -1
		// (still true), the one after to 0 (still true), and the third to 1 (false). Readers
		// therefore see the flag for three frames.
		if (SpeedChanged)
		{
			speedTree++;
			SpeedChanged = speedTree > 0 ? false : true;
		}

		// At most one speed change and one BPM change are applied per frame. Changers are
		// multiplied against defaultSpeedL, not the current speed, so they do not compound.
		if (speedChangerIndex < speedChangerList.Count)
		{
			if (speedChangerList[speedChangerIndex].InsertTime <= PlayTicks)
			{
				SpeedL = defaultSpeedL * speedChangerList[speedChangerIndex++].Changer;
				SpeedF = SpeedL * 1e7f;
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
				// Same conversion as in Awake. Example: BPM 120 gives BeatTime 0.5 s and BeatTimeL
				// 5000000 ticks.
				BeatTime = 60 / BPM;
				BeatTimeL = (long)(BeatTime * 1e7f);
				UnityEngine.Debug.Log("BPM changed " + BPM + "\tBeatTime = " + BeatTime);
			}
		}

		NoteEnterUpdate();

		TouchButtonClass.UpdateTouchs();

		//手机端卡顿补丁
		KartunPatchV1();
	}

	/// <summary>
	/// Only one note enters per frame: the earliest-timed head among tracks 1 to 8 whose projected
	/// distance is below EnterForwardLength (7500). Other heads that qualify enter on following
	/// frames.
	/// </summary>
	private void NoteEnterUpdate()
	{
		//找出距离最小的note，在距离小于一定值时让note进入, 开启协程进入
		NoteEntitySheath recentlyEnterEntity = null;
		for (int track = 1; track < 9; track++)
		{
			if (enterIndex[track] < noteByTrack[track].Count)
			{
				if (GetDistance(noteByTrack[track][enterIndex[track]].InsertTime) < EnterForwardLength)
				{
					if (recentlyEnterEntity == null || noteByTrack[track][enterIndex[track]].InsertTime < recentlyEnterEntity.InsertTime)
					{
						recentlyEnterEntity = noteByTrack[track][enterIndex[track]];
					}
				}
			}
		}

		if (recentlyEnterEntity != null)
		{
			// The entity returned by the factory is stored on the sheath. Until that happens, a
			// touch on the note knocks nothing.
			enterIndex[recentlyEnterEntity.Track]++;
			switch (recentlyEnterEntity.Type)
			{
				case NoteEntity.NoteType.Note:
					recentlyEnterEntity.noteEntityScript = noteFactory.EnterNote(recentlyEnterEntity.noteEntity as Note);
					break;
				case NoteEntity.NoteType.LongNote:
					recentlyEnterEntity.noteEntityScript = noteFactory.EnterLongNote(recentlyEnterEntity.noteEntity as LongNote);
					break;
				default:
					break;
			}
		}
	}

	public void AddTouch(TouchButtonClass.FingerTouch fingerTouch)
	{
		NoteEntitySheath recentlyEnterEntity = null;
		// A touch left of half the screen resolution width considers tracks 1 to 4, otherwise
		// tracks 5 to 8.
		int firstTrack = fingerTouch.touch.position.x < Screen.currentResolution.width / 2 ? 1 : 5;

		for (int track = firstTrack; track < firstTrack + 4; track++)
		{
			// Skips notes already knocked, for example by judging elsewhere, so the per-track
			// index only ever moves forward.
			while (knockIndex[track] < noteByTrack[track].Count && noteByTrack[track][knockIndex[track]].Knocked)
			{
				knockIndex[track]++;
			}

			if (knockIndex[track] < noteByTrack[track].Count)
			{
				if (recentlyEnterEntity == null
					|| noteByTrack[track][knockIndex[track]].InsertTime < recentlyEnterEntity.InsertTime)
				{
					recentlyEnterEntity = noteByTrack[track][knockIndex[track]];
				}
			}
		}

		if (recentlyEnterEntity != null)
		{
			// The earliest unknocked note across the four lanes is judged at PlayTicks shifted by
			// JudgeCompensate. A negative compensation judges the touch as if it happened earlier.
			if (recentlyEnterEntity.Knock(PlayTicks + JudgeCompensate))
			{
			}
		}
	}

	public void AddButton(int track)
	{
	}

	private void KartunPatchV1()
	{
		// Treats a frame shorter than one eighth of the previous one as the end of a stall; for
		// example, 0.016 s after a 0.4 s frame. The playing background cue is then restarted at
		// (PlayTicks - bgmStartTime) / 10000, the elapsed play time in milliseconds.
		if (Time.deltaTime < lastDt / 8)
		{
			if (!string.IsNullOrEmpty(bgmAudioSourceCri.cueName) && bgmAudioSourceCri.status == CriAtomSource.Status.Playing)
			{
				bgmAudioSourceCri.Stop();
				bgmAudioSourceCri.startTime = (int)((PlayTicks - bgmStartTime) / 10000);
				bgmAudioSourceCri.Play();
			}

			if (Application.platform != RuntimePlatform.WindowsEditor)
			{
				UnityEngine.Debug.Log("卡顿");
			}
		}
		lastDt = Time.deltaTime;
	}
	#endregion

	#region 外部接口

	/// <summary>
	/// Maps a judgement grade to an animator state name; grades not listed map to "Default State".
	/// </summary>
	internal string GetJudgeGradeAnimStateName(JudgeGrade.Grade judgeGrade)
	{
		string str = "Default State";
		switch (judgeGrade)
		{
			case JudgeGrade.Grade.EX: str = "EX State"; break;
			case JudgeGrade.Grade.Excellent: str = "Exact State"; break;
			case JudgeGrade.Grade.Great: str = "Great State"; break;
			case JudgeGrade.Grade.Pass: str = "Right State"; break;
			case JudgeGrade.Grade.Miss: str = "Miss State"; break;
			default:
				break;
		}
		return str;
	}

	/// <summary>
	/// 调整UIE中透视相关的放缩参数
	/// </summary>
	internal float GetUIELookScale1(float dis)
	{
		// The normal-movement scene setting bypasses the perspective correction with a fixed scale
		// of 200.
		if (useNormalMove)
		{
			return 200;
		}
		// Because thresholds descend, the last one the distance is below wins. Example: dis 3000
		// is below 10000, 7000 and 5000 but not 3500, so scale = 120 * 5.4 = 648. At 10000 or more
		// the scale stays 80, not multiplied by 5.4.
		float scale = uieFarLockScales[0];
		for (int i = 0; i < uieFarLockScaleDistances.Length; i++)
		{
			if (dis < uieFarLockScaleDistances[i])
			{
				scale = uieFarLockScales[i] * 5.4f;
			}
		}
		float width1 = Camera.main.WorldToScreenPoint(new Vector3(0, dis, 0)).x;
		float width2 = Camera.main.WorldToScreenPoint(new Vector3(10, dis, 0)).x - width1;
		// Multiplies the base scale by the ratio of the screen x at this distance to the reference
		// at y 8700. It then divides by the ratio of the on-screen width of 10 world units at this
		// distance to the reference width.
		return scale * (width1 / uieFarLockWidthHalf) / (width2 / uieFarLockWidth);
	}

	/// <summary>
	/// 获取轨道横坐标
	/// </summary>
	/// <param name="track"></param>
	/// <param name="dis"></param>
	/// <returns></returns>
	internal float GetScaleX(int track, float dis)
	{
		// The initial 80 is always replaced by one of the branches below.
		float scaleX = 80f;
		if (dis > 0)
		{
			// Lane x widens linearly with distance up to trackXscaleMax at EnterForwardLength.
			// Example: track 3 at dis 3750 gives -143 * (1 + 2 * 0.5) = -286. At or behind the
			// deadline (dis <= 0) the base x is used.
			scaleX = TrackX[track] * (1 + (trackXscaleMax[track] - 1) * (dis / EnterForwardLength));
		}
		else
		{
			scaleX = TrackX[track];
		}
		return scaleX;
	}

	public bool PlayWAVById(string wavId)
	{
		// Cue ids not in wavFileNames are ignored.
		if (wavFileNames.ContainsValue(wavId))
		{
			if (wavId == bgmId)
			{
				// Playing the background cue records the tick it started at. Resume and the stall
				// handler seek from this value.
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
		// Control-point hits are played 0.2 louder than the volume passed in.
		hitEffectAudioSourceCri.volume = volume + 0.2f;
		hitEffectAudioSourceCri.Play("control_points");
	}

	/// <summary>
	/// Sums distance piecewise from PlayTicks to insertTime, switching speed at each pending
	/// changer before insertTime. The sum starts from DeadLine, so a note due now sits at -170.
	/// Example: PlayTicks 0, speed 0.0003, one changer at 1000000 with factor 2, insertTime 2000000
	/// gives -170 + 300 + 600 = 730.
	/// </summary>
	public float GetDistance(long insertTime)
	{
		//speed change故而需要注意中间的speed 变换
		float dis = DeadLine;
		long tempTime = PlayTicks;
		float tempSpeedL = SpeedL;
		//只用检查speedChange的speedChanger
		for (int i = speedChangerIndex; i < speedChangerList.Count; i++)
		{
			if (insertTime < speedChangerList[i].InsertTime)
			{
				break;
			}
			dis += (speedChangerList[i].InsertTime - tempTime) * tempSpeedL;
			tempTime = speedChangerList[i].InsertTime;
			tempSpeedL = defaultSpeedL * speedChangerList[i].Changer;
		}
		dis += (insertTime - tempTime) * tempSpeedL;
		return dis;
	}
	/// <summary>
	/// Speed that will be in effect at insertTime. It uses the same forward scan over pending speed
	/// changers as GetDistance.
	/// </summary>
	public float GetSpeedL(long insertTime)
	{
		float tempSpeedL = SpeedL;
		for (int i = speedChangerIndex; i < speedChangerList.Count; i++)
		{
			if (insertTime < speedChangerList[i].InsertTime)
			{
				break;
			}
			tempSpeedL = defaultSpeedL * speedChangerList[i].Changer;
		}
		return tempSpeedL;
	}
	/// <summary>
	/// Scans all BPM changers from the start, including ones already applied. Each converts to
	/// ticks per beat as 6e8 / bpm, so 120 BPM gives 5000000.
	/// </summary>
	public long GetBeatTimeL(long insertTime)
	{
		long beatTimeL = BeatTimeL;
		int i = 0;
		while (i < bpmChangerList.Count && bpmChangerList[i].InsertTime <= insertTime)
		{
			beatTimeL = (long)(6e8f / bpmChangerList[i].Bpm);
			i++;
		}
		return beatTimeL;
	}

	/// <summary>
	/// Only works while the pause button is enabled. That excludes the lead-in fade, the end
	/// sequence and an already paused state, so a second call from the focus and pause callbacks
	/// does nothing.
	/// </summary>
	public void PlayPause()
	{
		if (!pauseButton.enabled)
		{
			return;
		}
		enabled = false;
		// Zero time scale freezes WaitForSeconds and scaled fades. StopAllCoroutines also cancels
		// any pending entry effect or button fade.
		Time.timeScale = 0;
		StopAllCoroutines();
		start = false;
		pauseButton.enabled = false;
		pauseButtonImage.color = Color.clear;
		pauseBgImage.gameObject.SetActive(true);
		//演奏暂停
		audioSourceCri.Pause(true);
		// The background cue is stopped rather than paused. PlayResume restarts it at the offset
		// computed from bgmStartTime.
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
		// Pausing is blocked again for the 2 s delay plus the 1 s fade after resuming.
		StartCoroutine(DimingInPauseButton(2, 1));
		selectedSongBgRenderer.enabled = false;
		selectedSongBgRenderer.color = Color.clear;
		pauseButton.enabled = false;
		pauseButton.image.color = Color.clear;
		pauseBgImage.gameObject.SetActive(false);
		start = true;

		// Raising SpeedChanged the same way a speed change does keeps it true for the next three
		// frames.
		SpeedChanged = true;
		speedTree = -2;

		audioSourceCri.Pause(false);
		// PlayTicks did not advance while paused, so PlayTicks - bgmStartTime is the background
		// track's play position. Divided by 10000 it becomes milliseconds.
		bgmAudioSourceCri.startTime = (int)((PlayTicks - bgmStartTime) / 10000);
		bgmAudioSourceCri.Play();
		if (metronomePeopleScript)
		{
			metronomePeopleScript.Resume();
		}
	}

	public void Restart()
	{
		StartCoroutine(WaitingToNextScene(SceneManager.GetActiveScene().name, false));
	}

	public void BackToSelectScene()
	{
		if (songInfoCore != null)
		{
			// Renames the carried song object before returning to song selection; the name is not
			// read in this class.
			songInfoCore.gameObject.name = "BackFromSettlement";
		}

		StartCoroutine(WaitingToNextScene("SelectSongScene", false));
	}

	#endregion

	#region 等待清理场景
	IEnumerator WaitingToNextScene(string sceneName, bool isSongOver)
	{
		// Resets the inversion material values before leaving, since the material asset is shared.
		// Setting time scale to 1 lets WaitForSeconds run even when leaving from the pause screen.
		ReverseMat.SetFloat("_OffsetX", 0);
		ReverseMat.SetFloat("_OffsetY", 0);
		ReverseMat.SetFloat("_RevValue", 0);
		Time.timeScale = 1;
		// The song-over path fades the pause button out over 1 s. It snaps the inversion to 0 if
		// it is below 0.5, otherwise fades it down, then waits 4 s before the shared background
		// fade.
		if (isSongOver)
		{
			songOver = true;
			UnityEngine.Debug.Log("SongOvering songPlayer.PlayTicks = " + PlayTicks);
			pauseButton.enabled = false;
			pauseBgImage.gameObject.SetActive(false);
			if (metronomePeopleScript)
			{
				metronomePeopleScript.SongOver();
			}
			float pauseImageOverTime = 1;
			//暂停图消失-渐消
			{
				float progress, timeShift = 0;
				while (timeShift < pauseImageOverTime)
				{
					progress = timeShift / pauseImageOverTime;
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
			}
			pauseButton.gameObject.SetActive(false);
			yield return new WaitForSeconds(4);
		}

		// The background fade lasts 1.7 s after a finished song and 1 s otherwise. Colour
		// correction, which drains saturation to 0, is enabled only for a finished song in hard
		// mode "in".
		float bgTime2 = isSongOver ? 1.7f : 1;
		colorCorrectionCurves.enabled = songInfoCore != null && songInfoCore.hardMode == "in" && isSongOver;
		for (int i = 0; i < pauseButtons.Length; i++)
		{
			pauseButtons[i].enabled = false;
		}
		selectedSongBgRenderer.enabled = true;
		//暂停背景渐显，
		{
			float progress, timeShift = 0;
			while (timeShift < bgTime2)
			{
				progress = timeShift / bgTime2;
				pauseBgImage.color = new Color(1, 1, 1, 1 - progress);
				selectedSongBgRenderer.color = new Color(1, 1, 1, progress);
				colorCorrectionCurves.saturation = 1 - progress;
				yield return 0;
				timeShift += Time.deltaTime;
			}
		}
		pauseBgImage.color = Color.clear;
		selectedSongBgRenderer.color = Color.white;
		colorCorrectionCurves.saturation = 0;

		// Results are saved and cleanup runs before the song bundle and cue sheet are released and
		// the scene is loaded.
		yield return StartCoroutine(WaitingClean(2, isSongOver));

		// The song asset bundle is unloaded only after a finished song. A restart or return to
		// selection keeps it loaded.
		if (songAssetBundle && isSongOver)
		{
			AssetBundleManager.UnloadAssetBundleAtPath(assetBundlePath);
		}

		CriAtom.RemoveCueSheet(cueSheetName);
		SceneManager.LoadScene(sceneName);
	}

	/// <summary>
	/// Guarantees at least leastTime seconds of real time. Example: if saving and unloading take
	/// 0.5 s, it waits another 1.5 s. Scores are saved only when withSave is set and a song was
	/// passed in.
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

	#endregion

	#region application
	//应用暂停时执行 OnApplicationFocus(false) → OnApplicationPause(true)
	void OnApplicationPause(bool pauseStatus)
	{
		// Outside the Windows editor, losing focus or being paused by the system pauses play.
		// Whichever callback comes second returns early inside PlayPause.
		if (pauseStatus && Application.platform != RuntimePlatform.WindowsEditor)
		{
			PlayPause();
		}
	}

	//应用恢复执行 OnApplicationPause(false) → OnApplicationFocus(true)
	void OnApplicationFocus(bool focusStatus)
	{
		if (!focusStatus && Application.platform != RuntimePlatform.WindowsEditor)
		{
			PlayPause();
		}
		UnityEngine.Debug.Log("OnApplicationFocus focusStatus = " + focusStatus);
	}

	void OnApplicationQuit()//应用退出
	{
		UnityEngine.Debug.Log("OnApplicationQuit");
	}
	#endregion

	/// <summary>
	/// Wraps a chart note with the entity object the factory creates for it once the note enters.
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
		/// Beat lines always count as knocked. A note not yet entered returns false without
		/// judging. Otherwise the entity script does the judgement.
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
