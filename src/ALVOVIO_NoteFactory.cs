/*
 * Keeps object pools for beat lines, notes, long notes and long-note segments. Each request takes
 * a pooled object, or a new instance when the pool is empty, and resets it for the chart item
 * passed in. Preparation fills the segment pool over several frames and keeps FinishPrepare false
 * until it is done. A long note's segments are not built on entry: AssembleLongNote starts a
 * coroutine that creates them one per frame as each comes within range, chaining their positions
 * and angles under the note. Update also reads pause-menu keys and buttons and forwards them to
 * the song player.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
public class ALVOVIO_NoteFactory : MonoBehaviour
{
	public ALVOVIO_SongPlayer songPlayer;
    public GameObject beatLinePrefab;
	public GameObject notePrefab;
	public GameObject longNotePrefab;
	public GameObject longNoteSubPrefab;
	public Sprite[] noteFaceSprites;
	public Sprite[] longNoteLoopSprites;
	public Transform longNoteDetailStockpile;
    private List<ALVOVIO_BeatLineScript> beatLineCache = new List<ALVOVIO_BeatLineScript>();
	private List<ALVOVIO_NoteScript> noteCache = new List<ALVOVIO_NoteScript>();
	private List<ALVOVIO_LongNoteScript> longNoteCache = new List<ALVOVIO_LongNoteScript>();
	private List<ALVOVIO_LongNoteSubScript> longNoteSubCache = new List<ALVOVIO_LongNoteSubScript>();
    private int longNoteSubCreatedCount = 0;
    private int longNoteDetailCreatedCount = 0;
    internal void NoteFactoryPrepare(int noteCount,int longNoteCount,int longNoteSubCount)
    {
        // Cleared first so the player can wait for the coroutine to finish.
        songPlayer.FinishPrepare = false;
        StartCoroutine(prepareingNotes(noteCount, longNoteCount,longNoteSubCount));
    }
    IEnumerator prepareingNotes(int noteCount, int longNoteCount, int longNoteSubCount)
    {
        int toilCount = 0;
        yield return new WaitForEndOfFrame();
        ALVOVIO_LongNoteSubScript[] prepareLongNoteSubScripts = new ALVOVIO_LongNoteSubScript[longNoteSubCount];
        for (int i = 0; i < longNoteSubCount; i++)
        {
            // Yields a frame after every 100 creations to spread the instantiation cost.
            if (toilCount > 99)
            {
                toilCount = 0;
                yield return 0;
            }
            // Drawn from the pool, so the later AddRange returns existing and new instances
            // together, each parked under the stockpile and deactivated.
            prepareLongNoteSubScripts[i] = GetLongNoteSub();
            prepareLongNoteSubScripts[i].Trans.parent = longNoteDetailStockpile;
            prepareLongNoteSubScripts[i].gameObject.SetActive(false);
            toilCount++;
        }
        longNoteSubCache.AddRange(prepareLongNoteSubScripts);
        yield return 0;
        songPlayer.FinishPrepare = true;
    }
    void Update()
    {
        // Playing means the pause button and player are enabled. The pause screen is when both are
        // disabled and timeScale is 0.
        if (songPlayer.pauseButton.enabled && songPlayer.enabled) // ゲーム中
        {
            if (Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(KeyCode.Home) || Input.GetButtonDown("jStart"))
            {
                songPlayer.PlayPause();
            }
        }
        else if (!songPlayer.pauseButton.enabled && !songPlayer.enabled && Time.timeScale == 0) // ポーズ画面
        {
            if (Input.GetButtonDown("jStart") || Input.GetKeyDown(KeyCode.Escape))
            {
                songPlayer.PlayResume();
            }
            else if (Input.GetButtonDown("jb3"))
            {
                songPlayer.Restart();
            }
            else if (Input.GetButtonDown("jb2"))
            {
                songPlayer.BackToSelectScene();
            }
        }
    }


    #region　/* ---------- 小節線 ---------- */ 小節線を作るの手っ取り早くここにやってしまえ
    #endregion
    public void EnterBeatLine(BMSLib.BeatLine beatLine)//bmsplayer側によばれる
    {
        ALVOVIO_BeatLineScript newBeatLine = null;
        if(beatLineCache.Count > 0)
        {
            // Pools take from the front and recycling appends to the end, so objects are reused
            // first-in first-out.
            newBeatLine = beatLineCache[0];
            beatLineCache.RemoveAt(0);
        }else
        {
            newBeatLine = GameObject.Instantiate(beatLinePrefab).GetComponent<ALVOVIO_BeatLineScript>();
            }
        // The data is assigned before activation and Reset, because Reset reads it.
        newBeatLine.beatLine = beatLine;
        newBeatLine.gameObject.SetActive(true);
        newBeatLine.Reset();
    }
    /// <summary>
    /// 小節線用。基本的に小節線用のスクリプトは自分からオブジェクトプールに入る（画面外に行くと勝手に） 
    /// キャッシュのpublicをうまくつなげるの不安だからこの型でいいと思う
    /// </summary>
    public void RecycleBeatLine(ALVOVIO_BeatLineScript beatLineScript)
    {
        beatLineCache.Add(beatLineScript);
    }
    #region /* ---------- 通常ノーツ ---------- */ 通常ノーツを作るのはここで
    #endregion
    internal ALVOVIO_NoteScript EnterNote(BMSLib.Note note)
    {
        ALVOVIO_NoteScript newNote = null;
        if (noteCache.Count > 0)
        {
            newNote = noteCache[0];
            noteCache.RemoveAt(0);
        }
        else
        {
            newNote = GameObject.Instantiate(notePrefab).GetComponent<ALVOVIO_NoteScript>();
        }
        newNote.note = note;
        newNote.gameObject.SetActive(true);
        // Each note gets a random face sprite.
        newNote.noteRenderer.sprite = noteFaceSprites[Random.Range(0, noteFaceSprites.Length)];
        newNote.Reset();
        return newNote;
    }
    /// <summary>
    /// 通常ノーツ用。オブジェクトプールから呼ぶ
    /// </summary>
    internal void RecycleNote(ALVOVIO_NoteScript noteScript)
    {
        noteCache.Add(noteScript);

    }
    #region /* ---------- 長押しノーツ ---------- */　長押しメイン
    #endregion
    /// <summary>
    /// 長押しノーツ本体
    /// </summary>
    internal ALVOVIO_LongNoteScript EnterLongNote(BMSLib.LongNote longNote)
    {
        ALVOVIO_LongNoteScript newLN = null;
        if (longNoteCache.Count > 0)
        {
            newLN = longNoteCache[0];
            longNoteCache.RemoveAt(0);
        }
        else
        {
            newLN = GameObject.Instantiate(longNotePrefab).GetComponent<ALVOVIO_LongNoteScript>();
        }
        // longNote must be set before Reset, which reaches the player through it and starts the
        // assembly.
        newLN.longNote = longNote;
        newLN.gameObject.SetActive(true);
        newLN.Reset();
        return newLN;
    }
    internal void AssembleLongNote(ALVOVIO_LongNoteScript longNoteScript)
    {
        StartCoroutine(AssembleALVOVIOLongNote(longNoteScript));
    }

    /// <summary>
    /// 長押しノーツはオブジェクトプールが２重
    /// 長押し本体はnotecache副ノーツはnotedetailcache
    /// まずは呼ぶほう
    /// </summary>
    /// <param name="longNoteScript"></param>
    internal void RecycleLongNote(ALVOVIO_LongNoteScript longNoteScript)
    {
        longNoteCache.Add(longNoteScript);
    }

    private ALVOVIO_LongNoteSubScript GetLongNoteSub()
    {
        ALVOVIO_LongNoteSubScript subStock=null;
        if (longNoteSubCache.Count > 0)
        {
            subStock = longNoteSubCache[0];
            longNoteSubCache.RemoveAt(0);
        }
        else
        {
            subStock = GameObject.Instantiate(longNoteSubPrefab).GetComponent<ALVOVIO_LongNoteSubScript>();
        }
        return subStock;
    }

    internal void RecycleLongNoteSub(ALVOVIO_LongNoteSubScript longNoteSubScript)
    {
        // Parked under the stockpile so it leaves the long note's hierarchy.
        longNoteSubScript.Trans.parent = longNoteDetailStockpile;
        longNoteSubCache.Add(longNoteSubScript);
    }
    /// <summary>
    /// 終了時におうち帰ります
    /// </summary>
    internal void DestoryToExit()
    {
        // Destroys only the objects currently held in the note, long note and segment pools.
        for (int i = 0; i < noteCache.Count; i++)
        {
            Destroy(noteCache[i].gameObject);
        }
        for (int i = 0; i < longNoteCache.Count; i++)
        {
            Destroy(longNoteCache[i].gameObject);          
        }
        for (int i = 0; i < longNoteSubCache.Count; i++)
        {
            Destroy(longNoteSubCache[i].gameObject);
        }
    }


    #region /* ---------- 長押しアセンブル ('ω') ---------- */
    #endregion
    private IEnumerator AssembleALVOVIOLongNote(ALVOVIO_LongNoteScript longNoteScript) {
        var longNote=longNoteScript.longNote;
        Transform endTrans = longNoteScript.endAnimator.transform;
        float accumulateHeight = 0f;
        float accumulateOffsetX = 0;

        // One random face is shared by the head and the end; later segments get their own.
        int faceTypeIndex = Random.Range(0, noteFaceSprites.Length);
        longNoteScript.longNoteHeadRenderer.sprite= noteFaceSprites[faceTypeIndex];
        longNoteScript.longNoteEndRenderer.sprite = noteFaceSprites[faceTypeIndex];
        // The end stays hidden until every segment is placed.
        endTrans.gameObject.SetActive(false);
        for (int subIndex = 0; subIndex < longNote.SubCount; subIndex++) {
            // Waits a frame at a time until the segment's start is within a distance of 1e4, so
            // segments are built only as they approach.
            while (songPlayer.GetDistance(longNoteScript.longNoteSubSheaths[subIndex].InsertTime)>1e4f) {
                yield return 0;
            }
            // Every segment's height uses the speed at the note's insert time.
            float subHeight=longNote.SubList[subIndex].ElapsedTime * songPlayer.GetSpeedL(longNote.InsertTime);
            float subOffsetX=songPlayer.TrackX[longNote.SubList[subIndex].EndTrack]- songPlayer.TrackX[longNote.SubList[subIndex].Track];
            // Example: an x offset of 100 with a height of 1 gives -atan2(1, 1) = -45 degrees,
            // tilting the loop toward the end track.
            float angleZ=-1 * Mathf.Atan2(subOffsetX/100,subHeight)*Mathf.Rad2Deg;//tanθ＝対辺/隣辺 の逆関数です。
            ALVOVIO_LongNoteSubScript longNoteSubScript=GetLongNoteSub();
            longNoteScript.longNoteSubSheaths[subIndex].longNoteSubScript = longNoteSubScript;
            longNoteSubScript.name= "longNoteSub-" + subIndex;
            longNoteSubScript.Trans.parent = longNoteScript.longNoteSubParentTrans;
            // Each segment sits at the running sum of the earlier heights and offsets, so the
            // chain is continuous.
            longNoteSubScript.Trans.localPosition = new Vector3(accumulateOffsetX, accumulateHeight);
            longNoteSubScript.isFirst = (subIndex == 0);
            if (subIndex != 0) {                
                faceTypeIndex = Random.Range(0, noteFaceSprites.Length);
                longNoteSubScript.subHeadRenderer.sprite = noteFaceSprites[faceTypeIndex];
            }
            longNoteSubScript.isLast = (subIndex == longNote.SubCount - 1);
            // These fields are set before Reset, which reads the track, the end time and isFirst.
            longNoteSubScript.longNoteSub = longNote.SubList[subIndex];
            longNoteSubScript.SetSubHeight(subHeight);
            longNoteSubScript.longNoteDisappearTime = longNoteScript.waitToDisappearTime;            
            longNoteSubScript.Reset();
            longNoteSubScript.gameObject.SetActive(true);//新登場です｡ﾉｼ
			longNoteSubScript.longNoteLoopRenderer.sprite= longNoteLoopSprites[Random.Range(0, longNoteLoopSprites.Length)];
            // The loop starts at full length, tilted by angleZ; the segment's own Update later
            // slides and shrinks it.
            longNoteSubScript.longNoteLoopTrans.localPosition=Vector3.zero;
            longNoteSubScript.longNoteLoopTrans.eulerAngles=new Vector3(0,0,angleZ);//x軸とy軸は使わないからね
            longNoteSubScript.longNoteLoopTrans.localScale = new Vector3(0.008f, subHeight / 40, 1f);
            accumulateHeight += subHeight;
            accumulateOffsetX += subOffsetX;
            // One segment per frame.
            yield return 0;
        }
        endTrans.gameObject.SetActive(true);
        // The end is placed at the total offset, the far end of the last segment.
        endTrans.localPosition = new Vector3(accumulateOffsetX, accumulateHeight);
    }

}
