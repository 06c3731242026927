/*
 * Keeps reusable pools of beat-line, note, long-note and long-note-segment objects so play does
 * not have to create objects every frame. Each Enter method takes the oldest pooled object, or
 * instantiates the prefab when the pool is empty, assigns its data, activates it and calls its
 * Reset. Each Recycle method appends the object back to its list. Segments can be pre-built over
 * several frames before play starts, with songPlayer.FinishPrepare signalling when that is done. A
 * long note's segments are then built one per frame as each comes within range of the screen.
 */
using BMSLib;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// Note 对象工厂类
/// </summary>
public class UIJ_NoteFactory : MonoBehaviour {

    public UIJ_SongPlayer songPlayer;

    public GameObject beatLinePrefab;

    public GameObject notePrefab;

    public GameObject longNotePrefab;
    public GameObject longNoteSubPrefab;

    public Transform longNoteSubStockpile;

    List<UIJ_BeatLineScript> beatLineCache = new List<UIJ_BeatLineScript>();

    List<UIJ_NoteScript> noteCache = new List<UIJ_NoteScript>();

    List<UIJ_LongNoteScript> longNoteCache = new List<UIJ_LongNoteScript>();
    List<UIJ_LongNoteSubScript> longNoteSubCache = new List<UIJ_LongNoteSubScript>();

    /// <summary>
    /// Nothing shown here reads or writes this counter.
    /// </summary>
    int longNoteSubCreatedCount;

    /// <summary>
    /// Clears FinishPrepare at once; the coroutine sets it again only after every segment has been
    /// built.
    /// </summary>
    internal void NoteFactoryPrepare(int noteCount, int longNoteCount, int longNoteSubCount) {
        songPlayer.FinishPrepare = false;
        StartCoroutine(prepareingNotes(noteCount, longNoteCount, longNoteSubCount));
    }
    /// <summary>
    /// Waits for the end of the current frame, then builds segments in batches of 100 per frame.
    /// For example, 250 segments are built as 100, 100 and 50 across three frames.
    /// </summary>
    IEnumerator prepareingNotes(int noteCount, int longNoteCount, int longNoteSubCount) {
        int toilCount = 0;
        yield return new WaitForEndOfFrame();

        toilCount = 0;
        UIJ_LongNoteSubScript[] prepareLongNoteSubScripts = new UIJ_LongNoteSubScript[longNoteSubCount];
        for (int i = 0; i < longNoteSubCount; i++) {
            if (toilCount > 99) {
                toilCount = 0;
                yield return 0;
            }
            // May take an object already in the pool. All of them are added back together by
            // AddRange once the array is full.
            prepareLongNoteSubScripts[i] = GetLongNoteSub();
            prepareLongNoteSubScripts[i].Trans.parent = longNoteSubStockpile;
            // Parked inactive under the stockpile until AssembleUIJLongNote takes it.
            prepareLongNoteSubScripts[i].gameObject.SetActive(false);
            toilCount++;
        }
        longNoteSubCache.AddRange(prepareLongNoteSubScripts);

        yield return 0;
        // Set one frame after the last batch.
        songPlayer.FinishPrepare = true;
    }

    void Update() {

    }

    /// <summary>
    /// 重置并激活节拍线
    /// </summary>
    public void EnterBeatLine(BeatLine beatLine) {
        UIJ_BeatLineScript beatLineScript = null;
        // Takes from the head of the list, so objects are reused in the order they were recycled.
        if (beatLineCache.Count > 0) {
            beatLineScript = beatLineCache[0];
            beatLineCache.RemoveAt(0);
        } else {
            beatLineScript = Instantiate(beatLinePrefab).GetComponent<UIJ_BeatLineScript>();
        }
        beatLineScript.beatLine = beatLine;
        beatLineScript.gameObject.SetActive(true);
        beatLineScript.Reset();
    }
    /// <summary>
    /// 回收节拍线对象
    /// </summary>
    public void RecycleBeatLine(UIJ_BeatLineScript beatLineScript) {
        // The object is only queued here; nothing in this method deactivates it.
        beatLineCache.Add(beatLineScript);
    }

    /// <summary>
    /// 重置并激活 Note 单音符对象
    /// </summary>
    public UIJ_NoteScript EnterNote(Note note) {
        UIJ_NoteScript noteScript = null;
        if (noteCache.Count > 0) {
            noteScript = noteCache[0];
            noteCache.RemoveAt(0);
        } else {
            noteScript = Instantiate(notePrefab).GetComponent<UIJ_NoteScript>();
        }
        noteScript.note = note;
        noteScript.gameObject.SetActive(true);
        noteScript.Reset();
        return noteScript;
    }
    /// <summary>
    /// 回收 Note 单音符对象
    /// </summary>
    public void RecycleNote(UIJ_NoteScript noteScript) {
        // NoteScript deactivates itself right after this call.
        noteCache.Add(noteScript);
    }

    /// <summary>
    /// 重置并激活 LongNote 长时音符对象
    /// </summary>
    public UIJ_LongNoteScript EnterLongNote(LongNote longNote) {
        UIJ_LongNoteScript longNoteScript = null;
        if (longNoteCache.Count > 0) {
            longNoteScript = longNoteCache[0];
            longNoteCache.RemoveAt(0);
        } else {
            longNoteScript = Instantiate(longNotePrefab).GetComponent<UIJ_LongNoteScript>();
        }
        longNoteScript.longNote = longNote;
        longNoteScript.gameObject.SetActive(true);
        longNoteScript.Reset();
        return longNoteScript;
    }

    /// <summary>
    /// Runs as a coroutine, so segments appear over later frames and not during this call.
    /// </summary>
    public void AssembleLongNote(UIJ_LongNoteScript longNoteScript) {
        StartCoroutine(AssembleUIJLongNote(longNoteScript));
    }

    /// <summary>
    /// 回收 LongNote 长时音符对象
    /// </summary>
    public void RecycleLongNote(UIJ_LongNoteScript longNoteScript) {
        longNoteCache.Add(longNoteScript);
    }

    /// <summary>
    /// Returns the object without activating or resetting it; callers do both.
    /// </summary>
    UIJ_LongNoteSubScript GetLongNoteSub() {
        UIJ_LongNoteSubScript longNoteSubScript = null;
        if (longNoteSubCache.Count > 0) {
            longNoteSubScript = longNoteSubCache[0];
            longNoteSubCache.RemoveAt(0);
        } else {
            longNoteSubScript = Instantiate(longNoteSubPrefab).GetComponent<UIJ_LongNoteSubScript>();
        }
        return longNoteSubScript;
    }
    public void RecycleLongNoteSub(UIJ_LongNoteSubScript longNoteSubScript) {
        // Parks the segment under the stockpile so it no longer moves with its long note.
        longNoteSubScript.Trans.parent = longNoteSubStockpile;
        longNoteSubCache.Add(longNoteSubScript);
    }

    /// <summary>
    /// 销毁所有对象
    /// </summary>
    internal void DestoryToExit() {
        // Destroys only the objects that are sitting in the pools when this is called.
        for (int i = 0; i < beatLineCache.Count; i++) {
            Destroy(beatLineCache[i].gameObject);
        }
        for (int i = 0; i < noteCache.Count; i++) {
            Destroy(noteCache[i].gameObject);
        }
        for (int i = 0; i < longNoteCache.Count; i++) {
            Destroy(longNoteCache[i].gameObject);
        }
        for (int i = 0; i < longNoteSubCache.Count; i++) {
            Destroy(longNoteSubCache[i].gameObject);
        }

    }

    /// <summary>
    /// Builds a long note's segments in order, chaining them end to end. Before building each
    /// segment it waits until GetDistance of that segment's insert time is at most 10000. The end
    /// marker stays hidden until the last segment is placed.
    /// </summary>
    IEnumerator AssembleUIJLongNote(UIJ_LongNoteScript longNoteScript) {
        LongNote longNote = longNoteScript.longNote;

        Transform endTrans = longNoteScript.endAnimator.transform;
        float accumulateHeight = 0; // 累加高度
        float accumulateOffsetX = 0; // 累加偏移
        endTrans.gameObject.SetActive(false);
        for (int subIndex = 0; subIndex < longNote.SubCount; subIndex++) {
            while (songPlayer.GetDistance(longNoteScript.longNoteSubSheaths[subIndex].InsertTime) > 10000) {
                yield return 0;
            }

            // A segment's length is its duration times the scroll speed taken at the long note's
            // start time.
            float subHeight = longNote.SubList[subIndex].ElapsedTime * songPlayer.GetSpeedL(longNote.InsertTime);
            float subOffsetX = songPlayer.TrackX[longNote.SubList[subIndex].EndTrack] - songPlayer.TrackX[longNote.SubList[subIndex].Track];
            UIJ_LongNoteSubScript longNoteSubScript = GetLongNoteSub();
            longNoteScript.longNoteSubSheaths[subIndex].longNoteSubScript = longNoteSubScript;
            longNoteSubScript.name = "longNoteSub-" + subIndex;
            longNoteSubScript.Trans.parent = longNoteScript.longNoteSubParentTrans;
            // Each segment starts where the previous one ended, because the height and x offset
            // accumulate.
            longNoteSubScript.Trans.localPosition = new Vector3(accumulateOffsetX, accumulateHeight, 0);
            // These fields must be set before Reset, which reads them; activation comes last so
            // that Start finds songPlayer already assigned.
            longNoteSubScript.isFirst = subIndex == 0;
            longNoteSubScript.isLast = subIndex == longNote.SubCount - 1;
            longNoteSubScript.longNoteSub = longNote.SubList[subIndex];
            longNoteSubScript.SetSubHeight(subHeight);
            longNoteSubScript.longNoteDisappearTime = longNoteScript.waitToDisappearTime;
            longNoteSubScript.Reset();
            longNoteSubScript.gameObject.SetActive(true);

            // Tilts the loop toward the end track. The atan2 result in radians is turned into
            // degrees by 57.29578 and negated; with subOffsetX 0 the angle is 0.
            float angleZ = -1 * Mathf.Atan2((subOffsetX / 100), subHeight) * 57.29578f;
            longNoteSubScript.longNoteLoopTrans.localPosition = new Vector3(0.0005f, 0, 0);
            longNoteSubScript.longNoteLoopTrans.eulerAngles = new Vector3(0, 0, angleZ);
            longNoteSubScript.longNoteLoopTrans.localScale = new Vector3(0.008f, subHeight, 1);

            accumulateHeight += subHeight;
            accumulateOffsetX += subOffsetX;
            // Builds at most one segment per frame.
            yield return 0;
        }
        endTrans.gameObject.SetActive(true);
        // The end marker sits where the last segment ends.
        endTrans.localPosition = new Vector3(accumulateOffsetX, accumulateHeight, 0);
    }
}
