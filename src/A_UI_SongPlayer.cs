/*
 * Runs one play session of a chart. Awake picks the song from an optional SongInfoPackageScript,
 * loads a tab-separated chart text and a CRI cue sheet, fills per-track note lists and changer
 * lists, and creates audio sources. A coroutine waits for FinishPrepare and then sets the start
 * flag that gates Update. Update advances PlayTicks, in 100 ns units, by frame time. It fires
 * music notes, applies speed and BPM changers, spawns notes whose scroll distance is in range and
 * polls input. Input goes to AddTouch and AddButton. Pause, resume and the scene-change coroutines
 * share the start flag, save results and remove the cue sheet.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

using BMSLib;

/// <summary>
/// UI谱师测试界面功能实现类
/// </summary>
public class UI0_SongPlayer : MonoBehaviour, IBMSPlayer, TouchButtonClass.ITouchResponse
{
    public ColorCorrectionCurves colorCorrectionCurves;
    public UI0_JudgeMessageScript judgeMessageScript;
    public UI0_PanelEffectScript paneleffectScript;
    public UI0_ComboScript comboScript;
    public UI0_BeatLightScript beatLightScript;
    public UI0_NoteFactory noteFactory;

    /// <summary>
    /// Stays null when no package object with song info is found. Awake then uses its fallback
    /// names, and later steps branch on this null.
    /// </summary>
    internal SongInfoCore songInfoCore;

    /// <summary>
    /// Registered with CriAtom in Awake and removed in WaitingToNextScene just before the next
    /// scene loads.
    /// </summary>
    string cueSheetName;
    /// <summary>
    /// Gates all of Update's work. It is set once preparation finishes or play resumes, and cleared
    /// by PlayPause and WaitingClean.
    /// </summary>
    bool start = false;
    /// <summary>
    /// End-of-song time in ticks, compared directly against PlayTicks.
    /// </summary>
    float songOverTime = 0f;
    /// <summary>
    /// Set when the end-of-song coroutine starts, so Update launches it only once.
    /// </summary>
    bool songOver = false;

    //BGMにあたるWAV
    string bgmId = null;
    long bgmLength;
    /// <summary>
    /// PlayTicks value when the BGM cue was started. Subtracting it from PlayTicks and dividing by
    /// 10000 gives the millisecond seek position used to resync or resume the BGM.
    /// </summary>
    long bgmStartTime;
    /// <summary>
    /// The BGM plays on its own source so it can be stopped and re-seeked. Other key sounds share
    /// audioSourceCri, and judge sounds use the hit-effect source.
    /// </summary>
    CriAtomSource bgmAudioSourceCri;
    CriAtomSource audioSourceCri;
    CriAtomSource hitEffectAudioSourceCri;


    /// <summary>
    /// Maps chart WAV ids to cue names. Only cues whose length in the cue sheet is positive are
    /// added.
    /// </summary>
    Dictionary<string, string> wavFileNames = new Dictionary<string, string>();
    /// <summary>
    /// Changer and music-note lists are consumed front to back through running indices, so the
    /// chart must list them in time order.
    /// </summary>
    List<SpeedChanger> speedChangerList = new List<SpeedChanger>();
    List<BPMChanger> bpmChangerList = new List<BPMChanger>();
    List<BMSLib.MusicNote> musicNotes = new List<BMSLib.MusicNote>();

    /// <summary>
    /// One list per track, index 0 to 8. Chart track numbers index it directly, so a track outside
    /// that range throws while parsing.
    /// </summary>
    List<NoteEntitySheath>[] noteByTrack = new List<NoteEntitySheath>[9];
    /// <summary>
    /// noteByTrackの各トラックからの進入したノーツ
    /// </summary>
    int[] enterIndex = new int[9];
    /// <summary>
    /// noteByTrackの各トラックでの打たれたノーツ
    /// </summary>
    int[] knockIndex = new int[9];
    
    /// <summary>
    /// Counts frames after a speed change or resume, where it is set to -2. SpeedChanged then stays
    /// true for the rest of that frame and the next two frames, and turns false on the third.
    /// </summary>
    int speedTree = 0;
    /// <summary>
    /// Base speed that every speed changer multiplies. Changers therefore replace the speed rather
    /// than compound it.
    /// </summary>
    float defaultSpeedL;
    int speedChangerIndex = 0;
    int bpmChangerIndex = 0;
    /// <summary>
    /// Index of the next music note to trigger.
    /// </summary>
    int playI = 0;

    string assetBundlePath;
    AssetBundle songAssetBundle;

    public Button pauseButton;
    /// <summary>
    /// Cached image of the pause button. Its alpha drives the fade-ins and fade-outs.
    /// </summary>
    Image pauseButtonImage;
    public Button[] pauseButtons;
    public Image pauseBgImage;
    public Sprite pauseBgPadSprite;
    public GameObject padBg;
    public SpriteRenderer selectedSongBgRenderer;

    /// <summary>
    /// 左右判定ラインのX
    /// </summary>
    internal float[] TrackX
    {
        // Horizontal positions per track. Entries 0, 1 and 8 are zero; tracks 2 to 7 hold the
        // lanes.
        get;
        private set;
    }
    /// <summary>
    /// どの時間内のノートにタッチイベントを割り当てるか
    /// </summary>
    internal float DeadLine
    {
        get
        {
            // Starting offset of GetDistance. A note whose time equals PlayTicks is at distance
            // -170.
            return -170;
        }
    }
    /// <summary>
    /// 表示調整
    /// </summary>
    internal long DisplayAdjustment
    {
        // Tick offset added to chart times of notes and changers, but not music notes. The base is
        // -10000 ticks (-1 ms), and each PlayerPrefs step adds 1000 ticks (0.1 ms).
        get;
        private set;
    }
    /// <summary>
    /// 判定調整
    /// </summary>
    internal long JudgeCompensate
    {
        // Added to PlayTicks whenever a note is knocked. The base is -430000 ticks (-43 ms), and
        // each PlayerPrefs step subtracts a further 10000 ticks (1 ms).
        get;
        private set;
    }
    /// <summary>
    /// 現在の速度[unit/s]
    /// </summary>
    public float SpeedL
    {
        // Scroll distance per tick. SpeedF is the same speed per second, that is SpeedL times 1e7.
        get;
        private set;
    }
    public float SpeedF
    {
        get;
        private set;
    }
    /// <summary>
    /// BPM
    /// </summary>
    public float BPM
    {
        get;
        private set;
    }
    public float BeatTime
    {
        get;
        private set;
    }
    /// <summary>
    /// BPM从Changerから読む
    /// </summary>
    public long BeatTimeL
    {
        // Length of one beat in ticks. For example, BPM 120 gives 0.5 s, which is 5,000,000 ticks.
        get;
        private set;
    }
    /// <summary>
    /// 分拍の番号
    /// </summary>
    public int SubBeatNumber
    {
        get;
        private set;
    }
    /// <summary>
    /// SongPlayerはStartした时点の演奏经過时间
    /// 100ns = 0.1μs = 0.0001ms * 10
    /// </summary>
    public long PlayTicks
    {
        // Starts at -20,000,000 ticks, so play begins two seconds before chart time zero.
        get;
        private set;
    }
    /// <summary>
    /// ResourcesLoadのfinish
    /// </summary>
    internal bool FinishPrepare
    {
        get;
        // Set from outside this class. PrepareingToStart polls it every frame before play can
        // begin.
        set;
    }
    /// <summary>
    /// Miss指示表示bool
    /// </summary>
    internal bool MissVibrate
    {
        get;
        private set;
    }
    /// <summary>
    /// Speedが変わる
    /// </summary>
    internal bool SpeedChanged
    {
        get;
        private set;
    }

    /// <summary>
    /// 判定効果音のモードを書き換え
    /// </summary>
    internal HitEffectMode HitEffectSetting
    {
        // Auto unless a package is present, in which case it is read from the "SoundHelper"
        // preference.
        get;
        private set;
    }

    internal float EnterForwardLength
    {
        get
        {
            // Distance from DeadLine within which NoteEnterUpdate spawns a note.
            return 6000f;
        }
    }

    void Awake()
    {
        QualitySettings.vSyncCount = UserMemory.PlayVsync ? 1 : 0;
        TrackX = new float[] { 0f, 0f, -103.3f, -62f, -20.6f, 20.6f, 62f, 103.3f, 0f };
        // Fallback song and difficulty names, used only when no package supplies them.
        string bmsCoreName = "ql",
            hardMode = "hard";
        for (int i = 0; i < 9; i++)
        {
            noteByTrack[i] = new List<NoteEntitySheath>();
        }

        //コンポーネントを設定する
        pauseButton.enabled = false;
        pauseButtonImage = pauseButton.image;
        pauseButtonImage.color = Color.clear;
        pauseBgImage.gameObject.SetActive(false);

        //SoundHelper
        HitEffectSetting = HitEffectMode.Auto;
        DisplayAdjustment = -10000L;
        JudgeCompensate = -430000L;

        //譜面情報をしてください
        SongInfoPackageScript sps = FindObjectOfType<SongInfoPackageScript>();
        #region packageがなければ自分でIntro
        if (sps != null)
        {
            //初期情報
            sps.bgRenderer.gameObject.SetActive(false);
            if (sps.songInfoCore != null)
            {
                songInfoCore = sps.songInfoCore;
                songInfoCore.gameObject = sps.gameObject;

                bmsCoreName = songInfoCore.bmsCoreName;
                hardMode = songInfoCore.hardMode;
                SpeedL = songInfoCore.SpeedStall / 20000f;
                HitEffectSetting = (HitEffectMode)PlayerPrefs.GetInt("SoundHelper", 0);
                DisplayAdjustment += PlayerPrefs.GetInt("DisplayAdjustment", 0) * 1000;
                JudgeCompensate += PlayerPrefs.GetInt("JudgeCompensate", 0) * -10000;
                // Without a purchase record the player leaves for song select. The early return
                // skips all loading below.
                if (!UserMemory.HasPurchaseId(songInfoCore.ProductId, false))
                {
                    Debug.LogWarning("存档中没有购买记录 " + songInfoCore.ProductId);
                    BackToSelectScene();
                    return;
                }
                selectedSongBgRenderer.sprite = songInfoCore.LoadSongBgImmediately();
            }
        }
        #endregion
        TouchButtonClass.Reset(this);
        BMSLib.JudgeGrade.Reset();

        //4ボタンモード
        if (UserMemory.ButtonNumber == 4)
        {
            TrackX = new float[] { 0f, 0f, -93f, -93f, -31f, 31f, 93f, 93f, 0f };
            noteFactory.notePrefab = noteFactory.note4TPrefab;
            noteFactory.longNotePrefab = noteFactory.longNote4TPrefab;
            noteFactory.longNoteSubPrefab = noteFactory.longNoteSub4TPrefab;
            // The copy order matters. Slot 4 takes slot 3's sprite before slot 3 is overwritten
            // with slot 2's, and slot 5 takes slot 6's before slot 6 takes slot 7's. Reversing
            // either pair would duplicate the wrong sprite.
            noteFactory.noteSprites[4] = noteFactory.noteSprites[3];
            noteFactory.noteSprites[3] = noteFactory.noteSprites[2];
            noteFactory.noteSprites[5] = noteFactory.noteSprites[6];
            noteFactory.noteSprites[6] = noteFactory.noteSprites[7];
            noteFactory.longNoteHeadSprites[4] = noteFactory.longNoteHeadSprites[3];
            noteFactory.longNoteHeadSprites[3] = noteFactory.longNoteHeadSprites[2];
            noteFactory.longNoteHeadSprites[5] = noteFactory.longNoteHeadSprites[6];
            noteFactory.longNoteHeadSprites[6] = noteFactory.longNoteHeadSprites[7];
            noteFactory.longNoteLoopSprites[4] = noteFactory.longNoteLoopSprites[3];
            noteFactory.longNoteLoopSprites[3] = noteFactory.longNoteLoopSprites[2];
            noteFactory.longNoteLoopSprites[5] = noteFactory.longNoteLoopSprites[6];
            noteFactory.longNoteLoopSprites[6] = noteFactory.longNoteLoopSprites[7];
        }

        //譜面のルーツ
        cueSheetName = "song_" + bmsCoreName;
        string bmsFileName = cueSheetName + ".acb";
        string bmsDataPath = "Song/" + bmsCoreName + "_ios/";
        string bmsName = bmsCoreName + "_" + hardMode;
        bmsName += "_encrypt";
        TextAsset bmsData = (TextAsset)Resources.Load(bmsDataPath + bmsName);
        assetBundlePath = "/Song/song_" + bmsCoreName + ".assetbundle";
        songAssetBundle = AssetBundleManager.GetAssetBundleAtPath(assetBundlePath);

        // With OBB packaging the cue files are copied from streaming assets into persistent data,
        // and the cue sheet is registered from the copied path instead.
        if (AssetBundleManager.UseObb())
        {
            string fp_enter = Application.persistentDataPath + "/SongAcb/enterSceneSound.acb";
            AssetBundleManager.CopyForObb(Application.streamingAssetsPath + "/enterSceneSound.acb", fp_enter);
            CriAtom.AddCueSheet("enterSceneSound", fp_enter, string.Empty);

            bmsFileName = Application.persistentDataPath + "/SongAcb/song_" + bmsCoreName + ".acb";
            AssetBundleManager.CopyForObb(Application.streamingAssetsPath + "/" + cueSheetName + ".acb", bmsFileName);
        }
        CriAtom.AddCueSheet(cueSheetName, bmsFileName, string.Empty);
        CriAtomCueSheet cueSheet = CriAtom.GetCueSheet(cueSheetName);

        //譜面情報(txt)
        string bmsDataText = AssetBundleManager.GetBmsText(bmsData);
        // A missing chart asset, chart text or ACB sends the player back to song select before any
        // parsing.
        if (bmsData == null || bmsDataText == null || cueSheet.acb == null)
        {
            Debug.LogError("未找到谱面\t" + bmsName);
            BackToSelectScene();
            return;
        }
#region 解析譜面情報(bms.txt)
        // Lines are split on newlines and fields on tabs. Lines with fewer than two fields are
        // skipped. Each keyword then reads its own fixed fields, so a short line for a known
        // keyword throws.
        foreach (string s in bmsDataText.Split('\n'))
        {
            string[] ss = s.Split('\t');
            if (ss.Length < 2)
            {
                continue;
            }

            string keyword = ss[0];
            if (keyword.Equals("BPM"))
            {
                // Invariant culture keeps "150.5" parsing the same under locales that use a
                // decimal comma.
                BPM = float.Parse(ss[1], CultureInfo.InvariantCulture);
                BeatTime = 60f / BPM;
                BeatTimeL = (long)(BeatTime * 1e7f);
                Debug.Log("BeatTime = " + BeatTime);
            }
            else if (keyword.Equals("WAV"))
            {
                string wavName = ss[1],
                    wavFileName = ss[2];
                CriAtomEx.CueInfo cueInfo = new CriAtomEx.CueInfo();
                cueSheet.acb.GetCueInfo(wavFileName, out cueInfo);
                // Only cues that exist with positive length are registered. The longest one
                // becomes the BGM; on equal length the first stays.
                if (cueInfo.length > 0)
                {
                    wavFileNames.Add(wavName, wavFileName);
                    if (string.IsNullOrEmpty(bgmId) || cueInfo.length / 1000 > bgmLength)
                    {
                        bgmId = wavFileName;
                        bgmLength = cueInfo.length / 1000;
                    }
                }
            }
            else if (keyword.Equals("SpeedChange"))
            {
                long insertTime = long.Parse(ss[1]) + DisplayAdjustment;
                float changer = float.Parse(ss[2], CultureInfo.InvariantCulture);
                speedChangerList.Add(new SpeedChanger(insertTime, changer));
            }
            else if (keyword.Equals("BPMChanger"))
            {
                long insertTime = long.Parse(ss[1]) + DisplayAdjustment;
                float changer = float.Parse(ss[2], CultureInfo.InvariantCulture);
                bpmChangerList.Add(new BPMChanger(insertTime, changer));
            }
            else if (keyword.Equals("MusicNote"))
            {
                // Music-note times are not shifted by DisplayAdjustment, unlike notes and
                // changers.
                long insertTime = long.Parse(ss[1]);
                string wavName = ss[3];
                // Music notes that refer to an unregistered WAV id are dropped.
                if (wavFileNames.ContainsKey(wavName))
                {
                    BMSLib.MusicNote sound = new BMSLib.MusicNote(insertTime, int.Parse(ss[2]),
                        wavFileNames[wavName], this);
                    musicNotes.Add(sound);
                }
            }
            else if (keyword.Equals("Note"))
            {
                long insertTime = long.Parse(ss[1]) + DisplayAdjustment;
                int track = int.Parse(ss[2]);
                if (UserMemory.ButtonNumber == 4)
                {
                    // Tracks above 5 move down one, for example 7 to 6 and 6 to 5, to match the
                    // four-button lane layout.
                    track = track > 5 ? track - 1 : track;
                }
                string wavName = ss[3];
                // An unregistered WAV id leaves the note with an empty sound name.
                wavName = wavFileNames.ContainsKey(wavName) ? wavFileNames[wavName] : string.Empty;
                Note note = new Note(insertTime, track, wavName, this);
                noteByTrack[track].Add(new NoteEntitySheath(note));
            }
            else if (keyword.Equals("LongNote"))
            {
                long insertTime = long.Parse(ss[1]) + DisplayAdjustment;
                int track = int.Parse(ss[2]);
                if (UserMemory.ButtonNumber == 4)
                {
                    track = track > 5 ? track - 1 : track;
                }
                string wavName = ss[3];
                long endTime = long.Parse(ss[4]) + DisplayAdjustment;
                wavName = wavFileNames.ContainsKey(wavName) ? wavFileNames[wavName] : string.Empty;
                LongNote longNote = new LongNote(insertTime, track, wavName, endTime, this);
                noteByTrack[track].Add(new NoteEntitySheath(longNote));
            }
            else if (keyword.Equals("NoteFactoryPrepare"))
            {
                int preInstantiateCount = int.Parse(ss[1]);
                int soundCount = int.Parse(ss[2]);
                int bgmCount = int.Parse(ss[3]);
                noteFactory.NoteFactoryPrepare(preInstantiateCount, soundCount, bgmCount);
            }
        }
#endregion
        //刚打ったキーの再生
        bgmAudioSourceCri = new GameObject("bgmSourceCri").AddComponent<CriAtomSource>();
        bgmAudioSourceCri.use3dPositioning = false;
        audioSourceCri = new GameObject("audioSourceCri").AddComponent<CriAtomSource>();
        audioSourceCri.use3dPositioning = false;
        hitEffectAudioSourceCri = new GameObject("hitEffectAudioSourceCri").AddComponent<CriAtomSource>();
        hitEffectAudioSourceCri.use3dPositioning = false;
        // The hit-effect source uses the Android low-latency voice pool.
        hitEffectAudioSourceCri.androidUseLowLatencyVoicePool = true;

        // Song length in seconds times 1e7 gives ticks. Without a package, the BGM length is used.
        songOverTime = 1E7f * (songInfoCore != null ? songInfoCore.songLength : bgmLength);
        //速度
        SpeedL = songInfoCore != null ? songInfoCore.SpeedStall / 20000f : SpeedL;
        SpeedL = SpeedL > 0 ? SpeedL : 3E-4f;
        SpeedL = SpeedL / 7f;
        defaultSpeedL = SpeedL;
        SpeedF = SpeedL * 1E7f;

        PlayTicks = (long)(-20 * 1E6f);
        
        // Update still runs until the coroutine sees FinishPrepare, but it returns early because
        // start is false.
        StartCoroutine(PrepareingToStart());
    }

    IEnumerator PrepareingToStart()
    {
        // In release builds Update is switched off entirely while resources load.
        if (!Debug.isDebugBuild)
        {
            this.enabled = false;
        }
        while (!FinishPrepare)
        {
            yield return null;
        }
        this.enabled = true;
        start = true;

        beatLightScript.StartPlay();

        Debug.Log((songInfoCore != null ? songInfoCore.bmsCoreName : string.Empty) + " start play");
        StartCoroutine(EnteringEffect());
        // The pause button only becomes usable after five seconds plus a one-second fade.
        StartCoroutine(DimingInPauseButton(5, 1f));
    }

    void Start()
    {
        
    }

    IEnumerator EnteringEffect()
    {
        // A copy of the song background is left fully visible underneath while the original fades
        // out over 1.2 seconds.
        SpriteRenderer bgSongBg = Instantiate(selectedSongBgRenderer.gameObject).GetComponent<SpriteRenderer>();
        bgSongBg.transform.position = selectedSongBgRenderer.transform.position;
        bgSongBg.enabled = true;
        bgSongBg.color = Color.white;
        bgSongBg.sortingLayerID = 0;

        float time = 1.2f;
        for (float timeShift = 0f; timeShift < time; timeShift += Time.deltaTime)
        {
            float progress = timeShift / time;
            selectedSongBgRenderer.color = new Color(1, 1, 1, 1 - progress);
            yield return null;
        }
        selectedSongBgRenderer.enabled = false;
        yield return new WaitForSeconds(0.5f);
        judgeMessageScript.Play(0);
        judgeMessageScript.PlayJudgeScore(1f);
    }

    IEnumerator DimingInPauseButton(float waitTime, float time)
    {
        // Uses scaled time, so a paused game (timeScale 0) holds the wait. PlayPause also stops
        // this coroutine.
        yield return new WaitForSeconds(waitTime);
        for (float timeShift = 0f; timeShift < time; timeShift += Time.deltaTime)
        {
            float progress = timeShift / time;
            pauseButtonImage.color = new Color(1, 1, 1, progress);
            yield return null;
        }
        // The button is enabled only after the fade ends, and PlayPause ignores presses until
        // then.
        pauseButton.enabled = true;
        pauseButtonImage.color = Color.white;
    }

    void Update()
    {
        if (!start)
        {
            return;
        }
        // Playback time is advanced from scaled frame time, not read from the audio. KartunPatchV1
        // reseeks the BGM to this clock after a long frame.
        PlayTicks += (long)(Time.deltaTime * 1E7f);
        #region 结算に切换
        if (songOverTime < PlayTicks && !songOver)
        {
            StartCoroutine(WaitingToNextScene("SettlementScene", true));
        }
        #endregion
        #region 打击音
        // Music notes fire ScriptDelay ticks ahead of their time. Every note due this frame fires
        // in order.
        while (playI < musicNotes.Count
            && musicNotes[playI].InsertTime <= PlayTicks + BMSLib.JudgeGrade.ScriptDelay)
        {
            musicNotes[playI].Knock(PlayTicks);
            playI++;
        }
#endregion
        #region StopTimer / SpeedChanger
        // Counts down the frames after a change. See speedTree for how long SpeedChanged stays
        // true.
        if (SpeedChanged)
        {
            speedTree++;
            SpeedChanged = speedTree > 0 ? false : true;
        }
        // At most one speed changer is applied per frame, even if several are already due.
        if (speedChangerIndex < speedChangerList.Count)
        {
            if (speedChangerList[speedChangerIndex].InsertTime <= PlayTicks)
            {
                SpeedL = defaultSpeedL * speedChangerList[speedChangerIndex++].Changer;
                SpeedF = SpeedL * 1E7f;
                Debug.Log("speed change\tSpeedL = " + SpeedL);
                SpeedChanged = true;
                speedTree = -2;
            }
        }
        #endregion
        #region BPMChange
        // At most one BPM changer is applied per frame. Each one resets BeatTime and BeatTimeL
        // from the new BPM.
        if (bpmChangerIndex < bpmChangerList.Count)
        {
            if (bpmChangerList[bpmChangerIndex].InsertTime <= PlayTicks)
            {
                BPM = bpmChangerList[bpmChangerIndex++].Bpm;
                BeatTime = 60f / BPM;
                BeatTimeL = (long)(BeatTime * 1E7f);
                Debug.Log("BPM changed " + BPM + "\tBeatTime = " + BeatTime);
            }
        }
        #endregion
        // Notes are spawned before touches are processed, so a note entering this frame can be
        // knocked in the same frame.
        NoteEnterUpdate();
        TouchButtonClass.UpdateTouchs();
        TouchButtonClass.UpdateButtons();
        KartunPatchV1();
    }

    void NoteEnterUpdate()
    {
        NoteEntitySheath FrontNoteEntity = null;
        // Track 0 is never scanned. Only the next unspawned note on each of tracks 1 to 8 is a
        // candidate, and only once it is within EnterForwardLength.
        for (int track = 1; track < 9; track++)
        {
            if (enterIndex[track] < noteByTrack[track].Count
                && GetDistance(noteByTrack[track][enterIndex[track]].InsertTime) < EnterForwardLength)
            {
                if (FrontNoteEntity == null || noteByTrack[track][enterIndex[track]].InsertTime < FrontNoteEntity.InsertTime)
                {
                    FrontNoteEntity = noteByTrack[track][enterIndex[track]];
                }
            }
        }
        // Only the earliest candidate across tracks is spawned, so a dense chord enters over
        // several frames, one note per frame.
        if (FrontNoteEntity != null)
        {
            enterIndex[FrontNoteEntity.Track]++;
            switch (FrontNoteEntity.Type)
            {
                // Beat lines advance the index but get no script. Their sheath reports a knock as
                // successful without one.
                case NoteEntity.NoteType.BeatLine:
                    break;
                case NoteEntity.NoteType.Note:
                    FrontNoteEntity.noteEntityScript = noteFactory.EnterNote(FrontNoteEntity.noteEntity as Note);
                    break;
                case NoteEntity.NoteType.LongNote:
                    FrontNoteEntity.noteEntityScript = noteFactory.EnterLongNote(FrontNoteEntity.noteEntity as LongNote);
                    break;
            }
        }
    }

    public void AddTouch(TouchButtonClass.FingerTouch fingerTouch)
    {
        NoteEntitySheath FrontNoteEntity = null;
        // Uses the device's current resolution, not the window size. Touches on the left half
        // search tracks 1 to 4, the rest tracks 5 to 8.
        int startTrack = fingerTouch.touch.position.x < Screen.currentResolution.width / 2 ? 1 : 5;
        for (int track = startTrack; track < startTrack + 4; track++)
        {
            // Skips notes already knocked, so knockIndex only moves forward past handled notes.
            while (knockIndex[track] < noteByTrack[track].Count
                && noteByTrack[track][knockIndex[track]].Knocked)
            {
                knockIndex[track]++;
            }
            if (knockIndex[track] < noteByTrack[track].Count)
            {
                if (FrontNoteEntity == null || noteByTrack[track][knockIndex[track]].InsertTime < FrontNoteEntity.InsertTime)
                {
                    FrontNoteEntity = noteByTrack[track][knockIndex[track]];
                }
            }
        }
        // Knocks the earliest unknocked note of the four tracks using the compensated time. A note
        // that has not spawned yet has no script and reports false.
        if (FrontNoteEntity != null && FrontNoteEntity.Knock(PlayTicks + JudgeCompensate))
        {
        }
    }

    public void AddButton(int track)
    {
        NoteEntitySheath FrontNoteEntity = null;
        // Single-track version of AddTouch. It skips knocked notes, then knocks the next one with
        // the same compensated time.
        while (knockIndex[track] < noteByTrack[track].Count
            && noteByTrack[track][knockIndex[track]].Knocked)
        {
            knockIndex[track]++;
        }
        if (knockIndex[track] < noteByTrack[track].Count)
        {
            if (FrontNoteEntity == null || noteByTrack[track][knockIndex[track]].InsertTime < FrontNoteEntity.InsertTime)
            {
                FrontNoteEntity = noteByTrack[track][knockIndex[track]];
            }
        }
        if (FrontNoteEntity != null && FrontNoteEntity.Knock(PlayTicks + JudgeCompensate))
        {
        }
    }

    /// <summary>
    /// Frame time of the previous Update, used to detect the short frame that follows a long stall.
    /// </summary>
    float lastDt;

    private void KartunPatchV1()
    {
        // A frame shorter than one eighth of the previous one counts as recovery from a stall. For
        // example, 0.4 s then 0.016 s qualifies, since 0.016 < 0.05. The playing BGM is restarted
        // at (PlayTicks - bgmStartTime) / 10000 milliseconds.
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

    internal string GetJudgeGradeAnimStateName(int judgeGrade)
    {
        string stateName = "Default State";
        // Grades 0 to 4 map to animator states. Any other value gives "Default State".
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

    #region IBMSPlayer Support
    /// <summary>
    /// 指定されたIDに基づいて効果音を再生する
    ///ACBファイルのCue名を使用する
    /// </summary>
    public bool PlayWAVById(string wavId)
    {
        // Ids are checked against cue names, not chart ids. Unknown names play nothing. The method
        // returns false in every case.
        if (wavFileNames.ContainsValue(wavId))
        {
            // The BGM cue restarts from 0 and records its start tick for later reseeking. Other
            // cues share one source.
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
    #endregion
    public void PlayNoteHitEffectSound(float volume)
    {
        hitEffectAudioSourceCri.volume = volume;
        hitEffectAudioSourceCri.Play("common_note");
    }

    public void PlayLongNoteSubHitEffectSound(float volume)
    {
        // Long-note sub hits play 0.2 louder than the given volume.
        hitEffectAudioSourceCri.volume = volume + 0.2f;
        hitEffectAudioSourceCri.Play("control_points");
    }

    #region 譜面输出
    /// <summary>
    /// Destroy Note判断にNoteColliderScriptを呼び出す
    /// </summary>
    /// <param name="insertTime">指定時間</param>
    /// <returns>指定時間と现在のノートの距離(積分結果)</returns>
    public float GetDistance(long insertTime)
    {
        // Integrates scroll distance from now to insertTime across the not-yet-applied speed
        // changers. For example, with PlayTicks 0, speed 1e-4, and a ×2 changer at 1,000,000 when
        // defaultSpeedL is 1e-4: insertTime 2,000,000 gives -170 + 100 + 200 = 130.
        float result = DeadLine;
        long curTime = PlayTicks;
        float curSpeed = SpeedL;
        // Scanning starts at speedChangerIndex, so changers already applied are excluded. The list
        // must be sorted by time for the early break to be correct.
        for (int i = speedChangerIndex; i < speedChangerList.Count; i++)
        {
            if (insertTime < speedChangerList[i].InsertTime)
            {
                break;
            }
            result += (speedChangerList[i].InsertTime - curTime) * curSpeed;
            curTime = speedChangerList[i].InsertTime;
            curSpeed = defaultSpeedL * speedChangerList[i].Changer;
        }
        // Times before PlayTicks give values below DeadLine.
        result += (insertTime - curTime) * curSpeed;
        return result;
    }

    /// <summary>
    /// 指定された時間のSpeedを求める
    /// </summary>
    /// <param name="insertTime"></param>
    /// <returns></returns>
    public float GetSpeedL(long insertTime)
    {
        // Returns the speed set by the last pending changer at or before insertTime, or the
        // current SpeedL if none applies.
        float result = SpeedL;
        for (int i = speedChangerIndex; i < speedChangerList.Count; i++)
        {
            if (insertTime < speedChangerList[i].InsertTime)
            {
                break;
            }
            result = defaultSpeedL * speedChangerList[i].Changer;
        }
        return result;
    }

    /// <summary>
    /// 指定された時間のBeatTimeを求める
    /// </summary>
    /// <param name="insertTime"></param>
    /// <returns></returns>
    public long GetBeatTimeL(long insertTime)
    {
        long result = BeatTimeL;
        // Scans all BPM changers from the start, unlike GetSpeedL. 6E8 / Bpm is 60 × 1e7 / BPM, so
        // BPM 150 gives 4,000,000 ticks.
        for (int idx = 0; idx < bpmChangerList.Count && bpmChangerList[idx].InsertTime <= insertTime; idx++)
        {
            result = (long)(6E8f / bpmChangerList[idx].Bpm);
        }
        return result;
    }
    #endregion

    public void PlayPause()
    {
        // Ignored until the pause button has finished fading in, and during the end-of-song
        // sequence, which disables the button.
        if (!pauseButton.enabled)
        {
            return;
        }
        this.enabled = false;
        Time.timeScale = 0;
        // Stops all running coroutines on this component, including fades and any entering effect.
        // Time.timeScale 0 also freezes PlayTicks.
        StopAllCoroutines();
        start = false;
        pauseButton.enabled = false;
        pauseButtonImage.color = Color.clear;
        pauseBgImage.gameObject.SetActive(true);
        FindObjectOfType<UnityEngine.EventSystems.EventSystem>().SetSelectedGameObject(null);
        audioSourceCri.Pause(true);
        // The BGM is stopped rather than paused. PlayResume restarts it at the position derived
        // from PlayTicks.
        bgmAudioSourceCri.Stop();
    }

    public void PlayResume()
    {
        this.enabled = true;
        Time.timeScale = 1;
        StartCoroutine(DimingInPauseButton(2f, 1f));
        selectedSongBgRenderer.enabled = false;
        selectedSongBgRenderer.color = Color.clear;
        pauseButton.enabled = false;
        pauseButton.image.color = Color.clear;
        pauseBgImage.gameObject.SetActive(false);
        start = true;
        // Raises SpeedChanged for the same few frames as a real speed change.
        SpeedChanged = true;
        speedTree = -2;
        audioSourceCri.Pause(false);
        // The seek is in milliseconds: ticks since the BGM start divided by 10000.
        bgmAudioSourceCri.startTime = (int)((PlayTicks - bgmStartTime) / 10000);
        bgmAudioSourceCri.Play();
    }

    public void Restart()
    {
        StartCoroutine(WaitingToNextScene(SceneManager.GetActiveScene().name, false));
    }

    public void BackToSelectScene()
    {
        if (songInfoCore != null)
        {
            // Renames the package object before returning to song select.
            songInfoCore.gameObject.name = "BackFromSettlement";
        }
        StartCoroutine(WaitingToNextScene("SelectSongScene", false));
    }

    IEnumerator WaitingToNextScene(string sceneName, bool isSongOver)
    {
        // Restores normal time so the fades and WaitForSeconds below advance even when leaving
        // from a paused state.
        Time.timeScale = 1f;
        if (isSongOver)
        {
            songOver = true;
            Debug.Log("SongOvering songPlayer.PlayTicks = " + PlayTicks);
            #region 图标を透明化
            pauseButton.enabled = false;
            pauseBgImage.gameObject.SetActive(false);
            float pauseImageOverTime = 1f;
            for (float timeShift = 0f; timeShift < pauseImageOverTime; timeShift += Time.deltaTime)
            {
                float progress = timeShift / pauseImageOverTime;
                pauseButtonImage.color = new Color(1f, 1f, 1f, 1f - progress);
                yield return null;
            }
            pauseButton.gameObject.SetActive(false);
            #endregion
            // On song end, the fades are followed by a four-second pause before the background
            // mask.
            yield return new WaitForSeconds(4);
        }
        //演奏開始画面を登场
        float bgMaskOverTime = isSongOver ? 1.7f : 1f;
        // The colour-correction effect runs only at song end for the "in" difficulty. Its
        // saturation is driven from 1 to 0 alongside the background fade.
        colorCorrectionCurves.enabled = songInfoCore != null && songInfoCore.hardMode == "in" && isSongOver;
        foreach (Button button in pauseButtons)
        {
            button.enabled = false;
        }
        selectedSongBgRenderer.enabled = true;

        for (float timeShift = 0f; timeShift < bgMaskOverTime; timeShift += Time.deltaTime)
        {
            float progress = timeShift / bgMaskOverTime;
            pauseBgImage.color = new Color(1f, 1f, 1f, 1f - progress);
            selectedSongBgRenderer.color = new Color(1f, 1f, 1f, progress);
            colorCorrectionCurves.saturation = 1f - progress;
            yield return null;
        }
        pauseBgImage.color = Color.clear;
        selectedSongBgRenderer.color = Color.white;
        colorCorrectionCurves.saturation = 0f;
        
        // Saving, note cleanup and asset unloading finish, taking at least two real-time seconds,
        // before the cue sheet is removed and the next scene loads.
        yield return StartCoroutine(WaitingClean(2f, isSongOver));
        #region リソースを開放しCue删除
        CriAtom.RemoveCueSheet(cueSheetName);
        #endregion
        if (sceneName == "SelectSongScene")
        {
            SceneManager.LoadScene("SelectSongScene");
        }
        else
        {
            SceneManager.LoadScene(sceneName);
        }
    }

    IEnumerator WaitingClean(float leastTime, bool withSave)
    {
        // Clearing start stops Update's work during cleanup.
        start = false;
        float startTime = Time.realtimeSinceStartup;
        #region セーブ
        // Results are saved only at song end and only with a package. A new record goes through
        // SaveSyncNumber; otherwise a plain save runs.
        if (withSave && songInfoCore != null)
        {
            songInfoCore.UpdateSync(comboScript.GetMaxCombo());
            if (songInfoCore.NewRecordThis)
            {
                UserMemory.SaveSyncNumber(songInfoCore.SongId, songInfoCore.SyncNumberThis);
            }
            else
            {
                UserMemory.Save();
            }
        }
        #endregion
        // Waits one frame before destroying the notes.
        yield return null;
        #region 全てのノートを削除
        noteFactory.DestoryToExit();
        #endregion
        yield return Resources.UnloadUnusedAssets();
        // Pads with real time so the whole cleanup lasts at least leastTime seconds.
        float waitTime = leastTime - (Time.realtimeSinceStartup - startTime);
        if (waitTime > 0f)
        {
            yield return new WaitForSeconds(waitTime);
        }
    }

    #region アプリ状態

    /// <summary>
    /// ホームアプリに戻る场合の演奏一时停止
    /// </summary>
    /// <param name="pauseStatus"></param>
    void OnApplicationPause(bool pauseStatus)
    {
        // Leaving the app pauses play outside the Windows editor. PlayPause itself ignores the
        // call until the pause button is enabled.
        if (pauseStatus && Application.platform != RuntimePlatform.WindowsEditor)
        {
            PlayPause();
        }
        Debug.Log("OnApplicationPause pauseStatus = " + pauseStatus);
    }

    /// <summary>
    /// フォーカスを失った場合の演奏一时停止
    /// </summary>
    /// <param name="focusStatus"></param>
    void OnApplicationFocus(bool focusStatus)
    {
        // Losing focus pauses play in the same way, outside the Windows editor.
        if (!focusStatus && Application.platform != RuntimePlatform.WindowsEditor)
        {
            PlayPause();
        }
        Debug.Log("OnApplicationFocus focusStatus = " + focusStatus);
    }

    void OnApplicationQuit()
    {
        Debug.Log("OnApplicationQuit");
    }
#endregion

    /// <summary>
    /// Pairs a chart note with the script spawned for it. The script stays null until
    /// NoteEnterUpdate enters the note.
    /// </summary>
    internal class NoteEntitySheath
    {
        internal NoteEntity noteEntity;
        bool isBeatLine;
        internal INoteEntityScript noteEntityScript;

        internal NoteEntitySheath(NoteEntity noteEntity)
        {
            this.noteEntity = noteEntity;
            isBeatLine = noteEntity.Type == NoteEntity.NoteType.BeatLine;
        }

        internal long InsertTime
        {
            get
            {
                return noteEntity.InsertTime;
            }
        }

        internal int Track
        {
            get
            {
                return noteEntity.Track;
            }
        }

        internal NoteEntity.NoteType Type
        {
            get
            {
                return noteEntity.Type;
            }
        }

        internal bool Knocked
        {
            get
            {
                return noteEntity.Knocked;
            }
        }

        internal bool Knock(long knockTime)
        {
            // Beat lines count as knocked successfully without a script. Unspawned notes return
            // false. All other notes defer to their script's judgment.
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
