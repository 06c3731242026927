using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using BMSLib;

using Object = UnityEngine.Object;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Diagnostics;
using System.Linq;

using BMSPls = BMSLib.IBMSPlayer;

using Debug = UnityEngine.Debug;

public class UIJ_SongPlayer : MonoBehaviour,IBMSPlayer,TouchButtonClass.ITouchResponse {

    public Material ReverseMat;

    public UIJ_WeatherController weatherController;

    public ColorCorrectionCurves colorCorrectionCurves;

    public UIJ_JudgeMessageScript judgeMessageScript;
    public UIJ_ComboScript comboScript;

    public UIJ_NoteFactory noteFactory;
    internal MetronomePeopleScript metronomePeopleScript;


    internal SongInfoCore songInfoCore;

    string cueSheetName;
    bool start;
    float songOverTime;
    bool songOver;

    Dictionary<string, string> wavFileNames = new Dictionary<string, string>();

    String bgmId;
    long bgmLength;
    long bgmStartTime;
    CriAtomSource bgmAudioSourceCri;
    CriAtomSource audioSourceCri;
    CriAtomSource hitEffectAudioSourceCri;

    int speedTree;

    float defaultSpeedL;
    int speedChangerIndex;
    List<SpeedChanger> speedChangerList = new List<SpeedChanger>();

    int bpmChangerIndex;
    List<BPMChanger> bpmChangerList = new List<BPMChanger>();

    int playI;
    List<MusicNote> musicNotes = new List<MusicNote>();

    List<NoteEntitySheath>[] noteByTrack = new List<NoteEntitySheath>[9];
    int[] enterIndex = new int[9];
    int[] knockIndex = new int[9];
    BMSCommandRegisterImp cmdRegister = new BMSCommandRegisterImp();

    internal float[] TrackX { get; private set; }

    internal float DeadLine { get { return -170f; } }
    private string assetBundlePath;
    AssetBundle songAssetBundle;

    public Button pauseButton;
    private Image pauseButtonImage;
    public Button[] pauseButtons;
    public Image pauseBgImage;
    public Sprite pauseBgPadSprite;
    public GameObject padBg;
    public SpriteRenderer selectedSongBgRenderer;
    public Transform backgroundTrans;
    public SpriteRenderer beatLightRenderer;
    public Transform LeftLedPosition;
    public Transform RightLedPosition;
    public Transform UpLight;
    public Animator CompAnimatoe;
    public SpriteRenderer Bg;
    public Sprite BgSprite;
    public GameObject[] CompObject;
    private SongInfoPackageScript _SongInfoPackageScript;
    public UIJ_EnterScript enterScript;
    private BeatCounter beatCounter;
    public SpriteRenderer BlackBlocker;
    public SpriteRenderer ShowBg;
    public GlowEffect glowEffect;
    private UserSceneSetting _SceneSetting;
    public bool EnterScenePrepared;

    internal long DisplayAdjustment { get; private set; }
    internal long JudgeCompensate { get; private set; }
    public float BPM { get; private set; }
    internal bool MissVibrate { get; private set; }
    internal bool SpeedChanged { get; private set; }
    public HitEffectMode HitEffectSetting { get; private set; }


    private void Awake() {
        Resources.UnloadUnusedAssets();
        Debug.Log("Stopwatch.Frequency = " + Stopwatch.Frequency + "\nSystemInfo.operatingSystem = " + SystemInfo.operatingSystem);
        CriAtomExLatencyEstimator.InitializeModule();
        TrackX = new float[] { 0, -360, -255, -151, -50, 53, 150, 253, 360 };
        string songName = String.Empty;
        string hardMode = String.Empty;
        LongNote ln = null;
        for (int j = 0; j < 9; j++) {
            noteByTrack[j] = new List<NoteEntitySheath>();
        }
        SubBeatNumber = 4;

        songName = "housePlan";        
        songName = "kerberos";

        songName = "colorfuldays";
        hardMode = "hard";

        switch (CameraAdapter.GetRatioTypeWithRegular()) {
            case CameraAdapter.ScreenRatioType.IPad_43:
            Camera.main.fieldOfView = 51.8f;
            Bg.sprite = BgSprite;
            CompObject[0].SetActive(false);
            CompObject[1].SetActive(true);
            selectedSongBgRenderer.transform.localScale = new Vector3(53.6f, 53.6f, 1f);
            backgroundTrans.localScale = new Vector3(3000f, 4350f, 1f);
            padBg.SetActive(true);
            LeftLedPosition.position = new Vector3(-1691f, 3934f, -258f);
            RightLedPosition.position = new Vector3(1644f, 3836f, -258f);
            pauseBgImage.sprite = pauseBgPadSprite;
            pauseBgImage.rectTransform.sizeDelta = new Vector2(960f, 720f);
            break;
            case CameraAdapter.ScreenRatioType.IPhone4_32:
            Camera.main.fieldOfView = 46.7f;
            Bg.sprite = BgSprite;
            CompObject[0].SetActive(false);
            CompObject[1].SetActive(true);
            selectedSongBgRenderer.transform.localScale = new Vector3(47.54f, 47.54f, 1f);
            backgroundTrans.localScale = new Vector3(3300f, 3300f, 1f);
            padBg.SetActive(true);
            LeftLedPosition.position = new Vector3(-1691f, 3934f, -258f);
            RightLedPosition.position = new Vector3(1644f, 3836f, -258f);
            pauseBgImage.sprite = pauseBgPadSprite;
            pauseBgImage.rectTransform.sizeDelta = new Vector2(960f, 720f);
            break;
            case CameraAdapter.ScreenRatioType.IPhoneX_199:
            Camera.main.fieldOfView = 40.8f;
            selectedSongBgRenderer.transform.localScale = new Vector3(50.4f, 50.4f, 1f);
            backgroundTrans.localScale = new Vector3(3080f, 3080f, 1f);
            beatLightRenderer.transform.localScale = new Vector3(46f, 46f, 1f);
            pauseButton.transform.parent.GetComponent<CanvasScaler>().screenMatchMode = CanvasScaler.ScreenMatchMode.Shrink;
            pauseButton.transform.localScale *= 1.6f;
            metronomePeopleScript = FindObjectOfType<MetronomePeopleScript>();
            if (metronomePeopleScript) {
                metronomePeopleScript.GetComponent<RectTransform>().anchoredPosition = new Vector2(-375f, 20f);
            }
            LeftLedPosition.position = new Vector3(-1999f, 3730f, -238f);
            RightLedPosition.position = new Vector3(1859f, 3595f, -222f);
            UpLight.position = new Vector3(132.1f, 3525f, -236f);
            UpLight.localScale = new Vector3(323f, 250f, 1f);
            break;
            case CameraAdapter.ScreenRatioType.MIX_189:
            selectedSongBgRenderer.transform.localScale = new Vector3(45.5f, 45.5f, 1f);
            backgroundTrans.localScale = new Vector3(2843f, 2843f, 1f);
            pauseButton.transform.parent.GetComponent<CanvasScaler>().screenMatchMode = CanvasScaler.ScreenMatchMode.Shrink;
            pauseButton.transform.localScale *= 1.4f;
            LeftLedPosition.position = new Vector3(-1999f, 3730f, -238f);
            RightLedPosition.position = new Vector3(1859f, 3595f, -222f);
            UpLight.position = new Vector3(132.1f, 3525f, -236f);
            UpLight.localScale = new Vector3(323f, 250f, 1f);
            break;
            case CameraAdapter.ScreenRatioType.IPad_20_9:
            selectedSongBgRenderer.transform.localScale = new Vector3(51.6f, 51.6f, 1f);
            backgroundTrans.localScale = new Vector3(3871f, 2530f, 1f);
            LeftLedPosition.position = new Vector3(-2327f, 3730f, -238f);
            RightLedPosition.position = new Vector3(2149f, 3595f, -222f);
            UpLight.position = new Vector3(132.1f, 3525f, -236f);
            UpLight.localScale = new Vector3(323f, 250f, 1f);
            pauseButton.transform.parent.GetComponent<CanvasScaler>().screenMatchMode = CanvasScaler.ScreenMatchMode.Shrink;
            metronomePeopleScript = FindObjectOfType<MetronomePeopleScript>();
            if (metronomePeopleScript) {
                metronomePeopleScript.GetComponent<RectTransform>().anchoredPosition = new Vector2(-375f, 20f);
            }
            break;
            case CameraAdapter.ScreenRatioType.Quan:
            selectedSongBgRenderer.transform.localScale = new Vector3(62.8f, 62.8f, 1f);
            backgroundTrans.localScale = new Vector3(3871f, 2530f, 1f);
            LeftLedPosition.position = new Vector3(-2327f, 3730f, -238f);
            RightLedPosition.position = new Vector3(2149f, 3595f, -222f);
            UpLight.position = new Vector3(132.1f, 3525f, -236f);
            UpLight.localScale = new Vector3(323f, 250f, 1f);
            pauseButton.transform.parent.GetComponent<CanvasScaler>().screenMatchMode = CanvasScaler.ScreenMatchMode.Shrink;
            metronomePeopleScript = FindObjectOfType<MetronomePeopleScript>();
            if (metronomePeopleScript) {
                metronomePeopleScript.GetComponent<RectTransform>().anchoredPosition = new Vector2(-375f, 20f);
            }
            break;
        }

        weatherController.noteFactory = noteFactory;

        #region AdvSettingScript

        pauseButton.enabled = false;
        pauseButtonImage = pauseButton.image;
        pauseButtonImage.color = Color.clear;
        pauseBgImage.gameObject.SetActive(false);

        // 这数据由AdvSettingScript传入
        string advSettingString = PlayerPrefs.GetString("AdvSceneSettingString", "\n");
        string[] advSetting = advSettingString.Split('\n');
        for (
			int i = 0;
			AdvSettingScript.UseSceneSettingOnPlaying && i < advSetting.Length;
			i++) {
            try {
                if (advSetting[i].StartsWith("UIJ_CallBangState")) {
                    _SceneSetting = _SceneSetting ?? new UserSceneSetting();
                    string value = advSetting[i].Split('\t')[1];
                    _SceneSetting.StateSetting = (UIJ_CallBangState)(int.Parse(value));
                } else if (advSetting[i].StartsWith("UIJ_ColorSetting")) {
                    _SceneSetting = _SceneSetting ?? new UserSceneSetting();
                    string value = advSetting[i].Split('\t')[1];
                    _SceneSetting.ColorSetting = (UIJ_ColorSetting)(int.Parse(value));
                }
            } catch (Exception ex) {
                Debug.LogError(ex.Message);
                Debug.LogError(ex.StackTrace);
                _SceneSetting = null;
            }
        }

        HitEffectSetting = HitEffectMode.Auto;
        DisplayAdjustment = -10000;
        JudgeCompensate = -430000;

        SongInfoPackageScript sips = FindObjectOfType<SongInfoPackageScript>();
        if (sips != null) {
            sips.bgRenderer.gameObject.SetActive(false);
            if (sips.songInfoCore != null) {
                songInfoCore = sips.songInfoCore;
                songInfoCore.gameObject = sips.gameObject;
                songName = songInfoCore.bmsCoreName;
                hardMode = songInfoCore.hardMode;
                SpeedL = (float)songInfoCore.SpeedStall / 20000f;
                HitEffectSetting = (HitEffectMode)(PlayerPrefs.GetInt("SoundHelper", 0));
                DisplayAdjustment += PlayerPrefs.GetInt("DisplayAdjustment", 0) * 1000;
                JudgeCompensate += PlayerPrefs.GetInt("JudgeCompensate", 0) * -10000;
                if (!UserMemory.HasPurchaseId(songInfoCore.ProductId)) {
                    Debug.LogWarning("存档中没有购买记录 " + songInfoCore.ProductId);
                    BackToSelectScene();
                    return;
                }
                selectedSongBgRenderer.sprite = songInfoCore.LoadSongBgImmediately();
                BlackBlocker.color = Color.black;
            }
        }


        MissVibrate = PlayerPrefs.GetInt("MissVibrate", 0) != 0;
        
        // 对判定初始化
        JudgeGrade.Reset();
        TouchButtonClass.Reset(this);
        #endregion

        #region 加载音乐数据
        
        cueSheetName = "song_" + songName;

        String cuePath = cueSheetName + ".acb";


		String songResPath = "Song/" + songName + "_ios/";
		String levelResName = songName + "_" + hardMode;
        // 加密
        levelResName += "_encrypt";
		TextAsset ta = (TextAsset)Resources.Load (songResPath + levelResName);


        assetBundlePath = "/Song/song_" + songName + ".assetbundle";
        songAssetBundle = AssetBundleManager.GetAssetBundleAtPath(assetBundlePath);
        if (songAssetBundle) {

        }
        if (AssetBundleManager.UseObb()) {
            String adestFileName = Application.persistentDataPath+ "/SongAcb/" + "UIJ_enterSceneSound.acb";
            AssetBundleManager.CopyForObb(Application.streamingAssetsPath + "/UIJ_enterSceneSound.acb",adestFileName);
            CriAtom.AddCueSheet("UIJ_enterSceneSound", adestFileName, "");

            cuePath = Application.persistentDataPath + "/SongAcb/" + "song_" + songName + ".acb";
            AssetBundleManager.CopyForObb(Application.streamingAssetsPath + "/" + cueSheetName + ".acb", cuePath);

            string hitEffectFileName = Application.persistentDataPath + "/SongAcb/" + "hitEffect.acb";
            AssetBundleManager.CopyForObb(Application.streamingAssetsPath + "/hitEffect.acb", hitEffectFileName);
            CriAtom.AddCueSheet("hitEffect", hitEffectFileName, "");
        }
            
        CriAtom.AddCueSheet(cueSheetName, cuePath, "");
        CriAtomCueSheet cueSheet = CriAtom.GetCueSheet(cueSheetName);

        String songName2 = AssetBundleManager.GetBmsText(ta);
        if (ta == null || songName2 == null || cueSheet.acb == null) {
            Debug.LogError("未找到谱面\t" + levelResName);
            BackToSelectScene();
            return;
        }

        string[] songLines = songName2.Split('\n');//把曲目信息按行分割开来

        List<IBMSCommand> cmdFactorys = CreateCmdFactorys();
        //根据每行命令的名称创建相应的命令
        foreach (IBMSCommand factory in cmdFactorys) {
            IBMSCommand ins = null;
            if (factory.TryCreateDefaultCommand(out ins)) {
                cmdRegister.AddCommand(ins);
            }
        }

        for (int i = 0; i < songLines.Length; i++) {
            String tmpLine = songLines[i];
            string[] splitResult = tmpLine.Split('\t');
            if (splitResult.Length < 2) {
                continue;
            }
            string cmdType = splitResult[0];

            if (cmdType.Equals("BPM", StringComparison.Ordinal)) {
                BPM = float.Parse(splitResult[1], System.Globalization.CultureInfo.InvariantCulture);
                BeatTime = 60.0f / BPM;
                BeatTimeL = (long)(BeatTime * 10000000);
                Debug.Log("BPM = " + BPM + "\t\tBeatTime = " + BeatTime);
            } else if (cmdType.Equals("WAV", StringComparison.Ordinal)) {
                string nameId = splitResult[1];
                string cueId = splitResult[2];
                CriAtomEx.CueInfo cueInfo = new CriAtomEx.CueInfo();
                cueSheet.acb.GetCueInfo(cueId, out cueInfo);
                if (cueInfo.length > 0) {
                    wavFileNames.Add(nameId, cueId);
                    if (String.IsNullOrEmpty(bgmId) || cueInfo.length / 1000 > bgmLength) {
                        bgmId = cueId;
                        bgmLength = cueInfo.length / 1000;
                    }
                }
            } else if (cmdType.Equals("BeatLine")) {
                long insertTime = long.Parse(splitResult[1]) + DisplayAdjustment;
                int track = Int32.Parse(splitResult[2]) % 8 + 1;
                long addTime = insertTime;
                if (splitResult.Length > 4) {
                    addTime = long.Parse(splitResult[4]) + DisplayAdjustment;
                } else {
                    addTime = insertTime + BeatTimeL * SubBeatNumber + DisplayAdjustment;
                }
                BeatLine note = new BeatLine(insertTime, track, splitResult[3], addTime, this);
                noteByTrack[track].Add(new NoteEntitySheath(note));
            } else if (cmdType.Equals("SpeedChange")) {
                long insertTime = long.Parse(splitResult[1]) + DisplayAdjustment;
                float speedChange = float.Parse(splitResult[2], System.Globalization.CultureInfo.InvariantCulture);
                speedChangerList.Add(new SpeedChanger(insertTime, speedChange));
            } else if (cmdType.Equals("BPMChanger")) {
                long insertTime = long.Parse(splitResult[1]) + DisplayAdjustment;
                float bpmTemp = float.Parse(splitResult[2], System.Globalization.CultureInfo.InvariantCulture);
                bpmChangerList.Add(new BPMChanger(insertTime, bpmTemp));
            } else if (cmdType.Equals("MusicNote")) {
                long insertTime = long.Parse(splitResult[1]);
                string nameId = splitResult[3];
                if (wavFileNames.ContainsKey(nameId)) {
                    MusicNote wav = new MusicNote(insertTime, Int32.Parse(splitResult[2]), wavFileNames[nameId], this);
                    musicNotes.Add(wav);
                }
            } else if (cmdType.Equals("Note")) {
                long insertTime = long.Parse(splitResult[1]) + DisplayAdjustment;
                int track = Int32.Parse(splitResult[2]);
                string wavId = splitResult[3];
                wavId = wavFileNames.ContainsKey(wavId) ? wavFileNames[wavId] : string.Empty;
                Note note = new Note(insertTime, track, wavId, this);
                noteByTrack[track].Add(new NoteEntitySheath(note));
            } else if (cmdType.Equals("LongNote")) {
                long insertTime = long.Parse(splitResult[1]) + DisplayAdjustment;
                int track = int.Parse(splitResult[2]);
                string wavId = splitResult[3];
                long endTime = long.Parse(splitResult[4]) + DisplayAdjustment;
                wavId = wavFileNames.ContainsKey(wavId) ? wavFileNames[wavId] : string.Empty;

                LongNote ln0 = new LongNote(insertTime, track, wavId, endTime, this);
                noteByTrack[track].Add(new NoteEntitySheath(ln0));
                ln = ln0;
            } else if (cmdType.Equals("LongNoteSub")) {
                long inseryTime = long.Parse(splitResult[1]) + DisplayAdjustment;
                int track = int.Parse(splitResult[2]);
                string wavId = splitResult[3];
                long endTime = long.Parse(splitResult[4]) + DisplayAdjustment;
                int offset = int.Parse(splitResult[5]);
                wavId = wavFileNames.ContainsKey(wavId) ? wavFileNames[wavId] : string.Empty;
                ln.AddSub(inseryTime, track, wavId, endTime, offset);
            }else if (cmdType.Equals("NoteFactoryPrepare")) {
                int normalNoteNumber = int.Parse(splitResult[1]);
                int longNoteNumber = int.Parse(splitResult[2]);
                int longNoteSubNumber = int.Parse(splitResult[3]);
                int lane = int.Parse(splitResult[3]);
                noteFactory.NoteFactoryPrepare(normalNoteNumber, longNoteNumber, longNoteSubNumber);
            } else if (cmdType.Equals("SubBeatNumber")) {
                SubBeatNumber = int.Parse(splitResult[1]);
            }
            //把所有的命令添加到CommandRegister
            foreach (IBMSCommand factory in cmdFactorys) {
                IBMSCommand ins = null;
                if (factory.TryCreate(splitResult, out ins)) {
                    cmdRegister.AddCommand(ins);
                }
            }
            if (advSetting[0].Split('\t')[1] == "0") {
                if (cmdType.Equals("ReverseColor")) {
                    long insertTime = long.Parse(splitResult[1]);
                    float end = float.Parse(splitResult[2], System.Globalization.CultureInfo.InvariantCulture);
                    long keepSustained = long.Parse(splitResult[3]);
                    weatherController.AddReverseColor(insertTime, end, keepSustained, ReverseMat);
                } else if (cmdType.Equals("MoveCamera")) {
                    long insertTime = long.Parse(splitResult[1]);
                    string color = splitResult[2];
                    weatherController.AddMoveCamera(insertTime, color, ReverseMat);
                } else if (cmdType.Equals("ChangeColor R")) {
                    long insertTime = long.Parse(splitResult[1]);
                    string color = splitResult[2];
                    long entireTime = long.Parse(splitResult[3]);
                    weatherController.AddChangeColorR(insertTime, color, entireTime,glowEffect);
                } else if (cmdType.Equals("ChangeColor B")) {
                    long insertTime = long.Parse(splitResult[1]);
                    string color = splitResult[2];
                    long entireTime = long.Parse(splitResult[3]);
                    weatherController.AddChangeColorB(insertTime, color, entireTime,glowEffect);
                } else if (cmdType.Equals("ChangeColor G")) {
                    long insertTime = long.Parse(splitResult[1]);
                    string color = splitResult[2];
                    long entireTime = long.Parse(splitResult[3]);
                    weatherController.AddChangeColorG(insertTime, color, entireTime, glowEffect);
                } else if (cmdType.Equals("ShowBg")) {
                    long insertTime = long.Parse(splitResult[1]);
                    string color = splitResult[2];
                    long entireTime = long.Parse(splitResult[3]);
                    weatherController.AddShowBg(insertTime, color, entireTime,ShowBg);
                }
            }
        }
        #endregion

        #region 配置播放需要的容器
        GameObject bgmSourceCri = new GameObject("bgmSourceCri");
        bgmAudioSourceCri = bgmSourceCri.AddComponent<CriAtomSource>();
        bgmAudioSourceCri.use3dPositioning = false;
#if UNITY_ANDROID
        bgmAudioSourceCri.androidUseLowLatencyVoicePool = true;
#endif
        GameObject sourceCri = new GameObject("audioSourceCri");
        audioSourceCri = sourceCri.AddComponent<CriAtomSource>();
        audioSourceCri.use3dPositioning = false;
#if UNITY_ANDROID
        audioSourceCri.androidUseLowLatencyVoicePool = true;
#endif
        GameObject hitEffectSourceCri = new GameObject("hitEffectAudioSourceCri");
        hitEffectAudioSourceCri = hitEffectSourceCri.AddComponent<CriAtomSource>();
        hitEffectAudioSourceCri.use3dPositioning = false;
#if UNITY_ANDROID
        hitEffectAudioSourceCri.androidUseLowLatencyVoicePool = true;
#endif

        metronomePeopleScript = FindObjectOfType<MetronomePeopleScript>();
        if (metronomePeopleScript) {
            metronomePeopleScript.gameObject.SetActive(false);
            metronomePeopleScript.songPlayer = this;
        }
        comboScript.metronomePeopleScript = metronomePeopleScript;

        #endregion

        #region 计算速度值，计算最后音符掉落时间的和速度有关的因子

        songOverTime = 10000000f * (songInfoCore != null ? songInfoCore.songLength : bgmLength);
        SpeedL = SpeedL > 0 ? SpeedL : 0.0005f;
        defaultSpeedL = SpeedL;
        SpeedF = SpeedL * 10000000;
        Debug.Log("note move length after enter = " + EnterForwardLength);
        #endregion

        PlayTicks = -40000000;
        StartCoroutine(PrepareingToStart());
    }
    public float SpeedL { get; private set; }
    public float SpeedF { get; private set; }
    public float BeatTime { get; private set; }

    public long BeatTimeL { get; private set; }
    public int SubBeatNumber { get; private set; }

    /// <summary>
    /// 还没有开始播放时值为负数
    /// </summary>
    public long PlayTicks { get; private set; }
    internal bool FinishPrepare { get; set; }

    List<IBMSCommand> CreateCmdFactorys() {
        List<IBMSCommand> result = new List<IBMSCommand>();
        Type[] allTypes = System.Reflection.Assembly.GetExecutingAssembly().GetTypes();
        foreach (Type t in allTypes) {
            if (typeof(IBMSCommand).IsAssignableFrom(t) && t.IsClass) {
                IBMSCommand factory = Activator.CreateInstance(t) as IBMSCommand;
                result.Add(factory);
            }
        }
        return result;
    }

    internal int SoundHelperMode { get; private set; }

    IEnumerator PrepareingToStart() {
        while (!FinishPrepare) {
            yield return 0;
        }
        if (PlaySceneEvent.OnInit != null) {
            PlaySceneEvent.OnInit();
        }
        this.enabled = true;
        start = true;
        weatherController.StartPlay();
        Debug.Log((songInfoCore != null ? songInfoCore.RealName : string.Empty) + " start play");
        beatCounter = new BeatCounter();
        if (PlaySceneEvent.OnBeginPlay != null) {
            PlaySceneEvent.OnBeginPlay(CreatePlayInfo());
        }
        StartCoroutine(enterScript.Entering());
        StartCoroutine(DimingInPauseButton(5f, 1f));
    }

    IEnumerator DimingInPauseButton(float waitTime, float time) {
        yield return new WaitForSeconds(waitTime);
        {
            float timeShift = 0f;
            while (timeShift < time) {
                float progress = timeShift / time;
                pauseButtonImage.color = new Color(1, 1, 1, progress);
                yield return 0;
                timeShift += Time.deltaTime;
            }
        }
        pauseButton.enabled = true;
        pauseButtonImage.color = Color.white;
    }

    void Start() {
    }

    void Update() {
        if (!start) {
            if (Input.touchCount > 1 || Input.GetKeyDown(KeyCode.A)) {
                Debug.Log("auto mock");
            }
            return;
        }
        PlayTicks += (long)(Time.deltaTime * 10000000);
        if (songOverTime < PlayTicks) {
            if (!songOver) {
                StartCoroutine(WaitingToNextScene("SettlementScene", true));
            }
        }

        while (playI < musicNotes.Count && musicNotes[playI].InsertTime <= PlayTicks + JudgeGrade.ScriptDelay) {
            musicNotes[playI].Knock(PlayTicks);
            playI++;
        }

        {
            float f = (PlayTicks % (BeatTimeL * 4)) / (float)(BeatTimeL * 4);
            beatLightRenderer.color = new Color(1, 1, 1, (Mathf.Sin(f * Mathf.PI * 2 + Mathf.PI / 2) + 1) / 2);
        }
        if (SpeedChanged) {

            speedTree++;
            SpeedChanged = speedTree > 0 ? false : true;
        }
        if (speedChangerIndex < speedChangerList.Count) {
            if (speedChangerList[speedChangerIndex].InsertTime <= PlayTicks) {
                SpeedL = defaultSpeedL * speedChangerList[speedChangerIndex++].Changer;
                SpeedF = SpeedL * 10000000;
                Debug.Log("speed change\tSpeedL = " + SpeedL);
                SpeedChanged = true;
                speedTree = -2;
            }
        }
        if (bpmChangerIndex < bpmChangerList.Count) {
            if (bpmChangerList[bpmChangerIndex].InsertTime <= PlayTicks) {
                BPM = bpmChangerList[bpmChangerIndex++].Bpm;
                BeatTime = 60.0f / BPM;
                BeatTimeL = (long)(BeatTime * 10000000);
                Debug.Log("BPM changed " + BPM + "\tBeatTime = " + BeatTime);
            }
        }
        NoteEnterUpdate();
        TouchButtonClass.UpdateTouchs();
        KartunPatchV1();
        if (Input.GetKeyDown(KeyCode.Escape)) {
            PlayPause();
        }
        beatCounter.Tick(Time.deltaTime, BeatTime);

        PlayInfo playInfo = CreatePlayInfo();
        cmdRegister.Tick(playInfo);
        if (PlaySceneEvent.OnPlayTick != null) {
            PlaySceneEvent.OnPlayTick(playInfo);
        }
    }

    private PlayInfo CreatePlayInfo() {
        PlayInfo pi = new PlayInfo();
        pi.FBeatCount = beatCounter.FBeatCount;
        pi.OneBeatTime = BeatTime;
        pi.PlayedTime = PlayTicks / 10000000f;
        pi.StartOneBeatTime = BeatTime;
        pi.DeltaTime = Time.deltaTime;
        pi.Register = cmdRegister;
        pi.BPM = BPM;
        pi.SceneSettings = _SceneSetting;
        return pi;
    }

    internal class NoteEntitySheath {
        internal NoteEntity noteEntity;
        bool isBeatLine;
        internal NoteEntitySheath(NoteEntity noteEntity) {
            this.noteEntity = noteEntity;
            isBeatLine = noteEntity.Type == NoteEntity.NoteType.BeatLine;
        }
        internal long InsertTime { get { return noteEntity.InsertTime; } }

        internal int Track { get { return noteEntity.Track; } }

        internal NoteEntity.NoteType Type { get { return noteEntity.Type; } }

        internal bool Knocked { get { return noteEntity.Knocked; } }

        internal INoteEntityScript noteEntityScript;

        internal bool Knock(long knockTime) {
            if (isBeatLine) {
                return true;
            }
            if (noteEntityScript == null) {
                return false;
            }
            return noteEntityScript.Knock(knockTime);
        }

        internal string ToStringKnock() { return noteEntity.ToStringKnock(); }
    }

    private void NoteEnterUpdate() {
        NoteEntitySheath next = null;
        for (int i = 1; i < 9; i++) {
            if (enterIndex[i] < noteByTrack[i].Count &&
                GetDistance(noteByTrack[i][enterIndex[i]].InsertTime) < EnterForwardLength) {
                if (next == null || noteByTrack[i][enterIndex[i]].InsertTime < next.InsertTime) {
                    next = noteByTrack[i][enterIndex[i]];
                }
            }
        }
        if (next != null) {
            enterIndex[next.Track] += 1;
            switch (next.Type) {
                case NoteEntity.NoteType.Note:
                next.noteEntityScript = noteFactory.EnterNote(next.noteEntity as Note);
                break;
                case NoteEntity.NoteType.LongNote: {
                    next.noteEntityScript = noteFactory.EnterLongNote(next.noteEntity as LongNote);
                    break; }
            }
        }
    }
    public void AddTouch(TouchButtonClass.FingerTouch fingerTouch) {
        NoteEntitySheath noteSheath = null;
        int row = fingerTouch.touch.position.x < Screen.currentResolution.width / 2 ? 1 : 5;
        for (int i = row; i < row + 4; i++) {
            while (knockIndex[i] < noteByTrack[i].Count && noteByTrack[i][knockIndex[i]].Knocked) {
                knockIndex[i]++;
            }
            if (knockIndex[i] < noteByTrack[i].Count) {
                if (noteSheath == null || noteByTrack[i][knockIndex[i]].InsertTime < noteSheath.InsertTime) {
                    noteSheath = noteByTrack[i][knockIndex[i]];
                }
            }
        }
        if (noteSheath != null && noteSheath.Knock(PlayTicks + JudgeCompensate)) {
        }
    }

    public void AddButton(int track) { }

    float lastDt;
    private void KartunPatchV1() {
        if (Time.deltaTime < lastDt / 8) {
            if (!String.IsNullOrEmpty(bgmAudioSourceCri.cueName) && bgmAudioSourceCri.status == CriAtomSource.Status.Playing) {
                bgmAudioSourceCri.Stop();
                bgmAudioSourceCri.startTime = (int)((PlayTicks - bgmStartTime) / 10000);
                bgmAudioSourceCri.Play();
            }
            if (Application.platform != RuntimePlatform.WindowsEditor) {
                Debug.Log("卡顿");
            }
        }
        lastDt = Time.deltaTime;
    }

    internal string GetJudgeGradeAnimStateName(int judgeGrade) {
        string name = "Default State";
        switch (judgeGrade) {
            case 0:
            name = "EX State";
            break;
            case 1:
            name = "Exact State";
            break;
            case 2:
            name = "Great State";
            break;
            case 3:
            name = "Right State";
            break;
            case 4:
            name = "Miss State";
            break;
        }
        return name;
    }
    internal float EnterForwardLength { get { return 8000; } }

    internal Vector3 UIJLongNoteSubEffectAngle { get { return new Vector3(0.000001f * PlayTicks, 0.000008f * PlayTicks, 0); } }

    #region 播放器的功能实现
    public bool PlayWAVById(string wavId) {
        if (wavFileNames.ContainsValue(wavId)) {
            if (wavId == bgmId) {
                bgmStartTime = PlayTicks;
                bgmAudioSourceCri.cueName = wavId;
                bgmAudioSourceCri.startTime = 0;
                bgmAudioSourceCri.Play();
            } else {
                audioSourceCri.Play(wavId);
            }
        }
        return false;
    }

    public void PlayNoteHitEffectSound(float volume) {
        hitEffectAudioSourceCri.volume = volume;
        hitEffectAudioSourceCri.Play("common_note");
    }

    public void PlayLongNoteSubHitEffectSound(float volume) {
        hitEffectAudioSourceCri.volume = volume + 0.2f;
        hitEffectAudioSourceCri.Play("control_points");
    }


    public float GetDistance(long insertTime) {
        float result = DeadLine;
        long startTime = PlayTicks;//计算距离的起始时间
        float speed = SpeedL;//速度总是由当前速度值提供
        for (int i = speedChangerIndex; i < speedChangerList.Count; i++) {
            if (insertTime < speedChangerList[i].InsertTime) {
                break;
            }
            result += (speedChangerList[i].InsertTime - startTime) * speed;
            startTime = speedChangerList[i].InsertTime;
            speed = defaultSpeedL * speedChangerList[i].Changer;
        }
        result += (insertTime - startTime) * speed;
        return result;
    }

    public float GetSpeedL(long insertTime) {
        float result = SpeedL;//速度总是由当前速度值提供
        for (int i = speedChangerIndex; i < speedChangerList.Count; i++) {
            if (insertTime < speedChangerList[i].InsertTime) {
                break;
            }
            result = defaultSpeedL * speedChangerList[i].Changer;
        }
        return result;
    }

    public long GetBeatTimeL(long insertTime) {
        long bt = BeatTimeL;
        int i = 0;
        while (i < bpmChangerList.Count && bpmChangerList[i].InsertTime <= insertTime) {
            bt = (long)(600000000f / bpmChangerList[i].Bpm);
            i++;
        }

        return bt;
    }
    #endregion

#region 游戏结束时调用的方法
    public void PlayPause() {
        if (pauseButton.enabled == false) {
            return;
        }
        this.enabled = false;
        Time.timeScale = 0f;
        StopAllCoroutines();
        start = false;
        pauseButton.enabled = false;
        pauseButtonImage.color = Color.clear;
        pauseBgImage.gameObject.SetActive(true);
        audioSourceCri.Pause(true);
        bgmAudioSourceCri.Stop();
        if (metronomePeopleScript) {
            metronomePeopleScript.Pause();
        }
    }

    public void PlayResume() {
        this.enabled = true;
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
        if (metronomePeopleScript) {
            metronomePeopleScript.Resume();
        }
    }

    public void Restart() {
        StartCoroutine(WaitingToNextScene(SceneManager.GetActiveScene().name, false));
    }

    public void BackToSelectScene() {
        if (songInfoCore != null) {
            songInfoCore.gameObject.name = "BackFromSettlement";
        }
        StartCoroutine(WaitingToNextScene("SelectSongScene", false));
    }

    IEnumerator WaitingToNextScene(String sceneName, bool isSongOver) {
        Time.timeScale = 1;
        if (metronomePeopleScript) {
            metronomePeopleScript.SongOver();
        }
        if (isSongOver) {
            songOver = true;
            Debug.Log("SongOvering songPlayer.PlayTicks = " + PlayTicks);
            pauseButton.enabled = false;
            pauseBgImage.gameObject.SetActive(false);
            float pauseImageOverTime = 1f;
            {
                float timeShift = 0f;
                while (timeShift < pauseImageOverTime) {
                    float progress = timeShift / pauseImageOverTime;
                    pauseButtonImage.color = new Color(1, 1, 1, 1f - progress);
                    yield return 0;
                    timeShift += Time.deltaTime;
                }
            }
            pauseButton.gameObject.SetActive(false);

            yield return new WaitForSeconds(4f);
        }
        float bgTime = isSongOver ? 1.8f : 1f;
        this.colorCorrectionCurves.enabled = songInfoCore != null && songInfoCore.hardMode == "in" && isSongOver;
        


        for (int i = 0; i < pauseButtons.Length; i++) {
            pauseButtons[i].enabled = false;
        }

        selectedSongBgRenderer.gameObject.SetActive(true);
        selectedSongBgRenderer.enabled = true;
        {
            float timeShift = 0f;
            while (timeShift < bgTime) {
                float progress = timeShift / bgTime;
                pauseBgImage.color = new Color(1, 1, 1, 1f - progress);
                selectedSongBgRenderer.color = new Color(1, 1, 1, progress);
                colorCorrectionCurves.saturation = 1 - progress;
                if (ReverseMat.GetFloat("_RevValue") < 0.5f) {
                    ReverseMat.SetFloat("_RevValue", 0);
                    } else {
                    ReverseMat.SetFloat("_RevValue", 1f - progress);
                }
                yield return 0;
                timeShift += Time.deltaTime;
            }
        }
        pauseBgImage.color = Color.clear;
        selectedSongBgRenderer.color = Color.white;
        colorCorrectionCurves.saturation = 0;

        yield return StartCoroutine(WaitingClean(2f, isSongOver));
        PlaySceneEvent.ClearAllEvent();
        if ((songAssetBundle) && isSongOver) {
            AssetBundleManager.UnloadAssetBundleAtPath(assetBundlePath);
        }
        CriAtom.RemoveCueSheet(cueSheetName);

        Application.LoadLevel(sceneName);
    }

    private IEnumerator WaitingClean(float leastTime, bool withSave) {
        start = false;
        float startTime = Time.realtimeSinceStartup;
        if (withSave && songInfoCore != null) {
            songInfoCore.UpdateSync(comboScript.GetMaxCombo());
            if (songInfoCore.NewRecordThis) {
                UserMemory.SaveSyncNumber(songInfoCore.SongId, songInfoCore.SyncNumberThis);
            }
        }
        yield return 0;
        noteFactory.DestoryToExit();

        yield return Resources.UnloadUnusedAssets();

        float remanentTime = leastTime - (Time.realtimeSinceStartup - startTime);
        if (remanentTime > 0f) {
            yield return new WaitForSeconds(remanentTime);
        }
    }
    #endregion

    void OnApplicationPause(bool pauseStatus) {
        if (pauseStatus && Application.platform != RuntimePlatform.WindowsEditor) {
            PlayPause();
        }
    }
    void OnApplicationFocus(bool focusStatus) {
        if (!focusStatus && Application.platform != RuntimePlatform.WindowsEditor) {
            PlayPause();
        }
        Debug.Log("OnApplicationFocus focusStatus = " + focusStatus);
    }
    void OnApplicationQuit() {
        Debug.Log("OnApplicationQuit");
    }
    int changNum = 0;

    internal void ShowComp()
    {
        changNum = UnityEngine.Random.Range(0, 8);
        CompAnimatoe.Play("UIJ_Comp" + changNum);
    }
}
