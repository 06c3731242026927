/*
 * Pools the objects for beat lines, notes, long notes and long-note segments, so chart events
 * reuse idle instances instead of instantiating a prefab each time. Every take method removes the
 * oldest idle instance from the front of its list, or instantiates the prefab when the list is
 * empty. The matching recycle method appends an instance to the back, so each list works first in,
 * first out. NoteFactoryPrepare fills the segment pool over several frames and holds
 * songPlayer.FinishPrepare false until it is done. AssembleLongNote builds a long note's segments
 * one per frame, and Update maps pause, resume, restart and exit input onto the song player.
 */
using BMSLib;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UIB_NoteFactory : MonoBehaviour
{
    public UIB_SongPlayer songPlayer;
    public GameObject beatLinePrefab;
    public GameObject notePrefab;
    public GameObject longNotePrefab;
    public GameObject longNoteSubPrefab;
    public Transform longNoteSubStockpile;
    private int longNoteSubCreatedCount;
    /// <summary>
    /// Idle instances waiting for reuse: index 0 is handed out first and recycled ones are
    /// appended, so the oldest idle object is reused first. An instance that is in use is in none
    /// of these lists.
    /// </summary>
    private List<UIB_BeatLineScript> beatLineCache = new List<UIB_BeatLineScript>();
    private List<UIB_NoteScript> noteCache = new List<UIB_NoteScript>();
    private List<UIB_LongNoteScript> longNoteCache = new List<UIB_LongNoteScript>();
    private List<UIB_LongNoteSubScript> longNoteSubCache = new List<UIB_LongNoteSubScript>();

    internal void NoteFactoryPrepare(int noteCount, int longNoteCount, int longNoteSubCount)
    {
        // Cleared before the coroutine starts, so the player sees preparation as pending until the
        // coroutine's last step sets it to true again.
        songPlayer.FinishPrepare = false;
        StartCoroutine(prepareingNotes(noteCount, longNoteCount, longNoteSubCount));
    }

    private IEnumerator prepareingNotes (int noteCount, int longNoteCount, int longNoteSubCount)
    {
        // Counts segments made since the last yield. Once it passes 99 the coroutine waits a
        // frame, so creation runs in batches of 100. For longNoteSubCount 250 it yields before
        // items 100 and 200, giving batches of 100, 100 and 50.
        int toilCount = 0;

        //先等待一帧，防止绘制未结束
        yield return new WaitForEndOfFrame();

        // Segments are kept in this array and only added to the pool after the loop. Adding each
        // one back at once could let a later GetLongNoteSub return an object that was already
        // prepared, instead of a distinct one.
        UIB_LongNoteSubScript[] prepareLongNoteSubScripts = new UIB_LongNoteSubScript[longNoteSubCount];
        for (int i = 0; i < longNoteSubCount; i++)
        {
            if (toilCount > 99)
            {
                toilCount = 0;
                yield return 0;
            }
            prepareLongNoteSubScripts[i] = GetLongNoteSub();
            prepareLongNoteSubScripts[i].Trans.parent = longNoteSubStockpile;
            prepareLongNoteSubScripts[i].gameObject.SetActive(false);
            ++toilCount;
        }
        longNoteSubCache.AddRange(prepareLongNoteSubScripts);
        yield return 0;
        songPlayer.FinishPrepare = true;
    }

    /// <summary>
    /// Two states are told apart. While both the pause button and the player are enabled, Escape,
    /// Pause or jStart pauses. While both are disabled and Time.timeScale is 0, jStart or Escape
    /// resumes, jb3 restarts and jb2 returns to the select scene. Any other combination reads no
    /// input.
    /// </summary>
    private void Update()
    {
        if (songPlayer.pauseButton.enabled && songPlayer.enabled)
        {
            if (Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(KeyCode.Pause) || Input.GetButtonDown("jStart"))
            {
                songPlayer.PlayPause();
            }
        }
        else if (!songPlayer.pauseButton.enabled && !songPlayer.enabled && Time.timeScale == 0f)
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

    public void EnterBeatLine(BeatLine beatLine)
    {
        UIB_BeatLineScript beatLineScript = null;
        if (beatLineCache.Count > 0)
        {
            beatLineScript = beatLineCache[0];
            beatLineCache.RemoveAt(0);
        }
        else
        {
            beatLineScript = Instantiate(beatLinePrefab).GetComponent<UIB_BeatLineScript>();
        }
        beatLineScript.beatLine = beatLine;
        beatLineScript.gameObject.SetActive(true);
        beatLineScript.Reset();
    }

    /// <summary>
    /// Only returns the object to the pool; deactivating or moving it is left to the caller.
    /// </summary>
    public void RecycleBeatLine(UIB_BeatLineScript beatLineScript)
    {
        beatLineCache.Add(beatLineScript);
    }

    public UIB_NoteScript EnterNote(Note note)
    {
        UIB_NoteScript noteScript = null;
        if (noteCache.Count > 0)
        {
            noteScript = noteCache[0];
            noteCache.RemoveAt(0);
        }
        else
        {
            noteScript = Instantiate(notePrefab).GetComponent<UIB_NoteScript>();
        }
        // The note is assigned before Reset, because UIB_NoteScript.Reset reads note.bmsPlayer on
        // its first call to find the player and factory, and positions the object from note.Track
        // and note.InsertTime.
        noteScript.note = note;
        noteScript.gameObject.SetActive(true);
        noteScript.Reset();
        return noteScript;
    }

    public void RecycleNote(UIB_NoteScript noteScript)
    {
        noteCache.Add(noteScript);
    }
    

    public UIB_LongNoteScript EnterLongNote(LongNote longNote)
    {
        UIB_LongNoteScript longNoteScript = null;
        if (longNoteCache.Count > 0)
        {
            longNoteScript = longNoteCache[0];
            longNoteCache.RemoveAt(0);
        }
        else
        {
            longNoteScript = Instantiate(longNotePrefab).GetComponent<UIB_LongNoteScript>();
        }
        longNoteScript.longNote = longNote;
        longNoteScript.gameObject.SetActive(true);
        longNoteScript.Reset();
        return longNoteScript;
    }

    public void AssembleLongNote(UIB_LongNoteScript longNoteScript)
    {
        StartCoroutine(AssembleUIBLongNote(longNoteScript));
    }


    public void RecycleLongNote(UIB_LongNoteScript longNoteScript)
    {
        longNoteCache.Add(longNoteScript);
    }

    private UIB_LongNoteSubScript GetLongNoteSub()
    {
        UIB_LongNoteSubScript longNoteSubScript = null;
        if (longNoteSubCache.Count > 0)
        {
            longNoteSubScript = longNoteSubCache[0];
            longNoteSubCache.RemoveAt(0);
        }
        else
        {
            longNoteSubScript = Instantiate(longNoteSubPrefab).GetComponent<UIB_LongNoteSubScript>();
        }
        return longNoteSubScript;
    }

    public void RecycleLongNoteSub(UIB_LongNoteSubScript longNoteSubScript)
    {
        longNoteSubScript.Trans.parent = longNoteSubStockpile;
        longNoteSubCache.Add(longNoteSubScript);
    }

    /// <summary>
    /// Destroys only the idle objects held in the four pools; instances still in use are in no list
    /// and are not touched.
    /// </summary>
    internal void DestoryToExit()
    {
        for (int i = 0; i < beatLineCache.Count; i++)
        {
            Destroy(beatLineCache[i].gameObject);
        }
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

    /// <summary>
    /// Hides the end marker, then for each segment waits until songPlayer.GetDistance for its
    /// sheath's insert time drops to 10000 or less, and places it where the previous ones end. Each
    /// segment starts at the running sum of earlier heights and X shifts. The end marker is shown
    /// at the final sum; with SubCount 0 it appears at once at the local origin.
    /// </summary>
    private IEnumerator AssembleUIBLongNote(UIB_LongNoteScript longNoteScript)
    {
        LongNote longNote = longNoteScript.longNote;
        Transform endTrans = longNoteScript.endAnimator.transform;
        float accumulateHeight = 0;
        float accumulateOffsetX = 0;
        endTrans.gameObject.SetActive(false);
        for (int subIndex = 0; subIndex < longNote.SubCount; subIndex++)
        {
            while (songPlayer.GetDistance(longNoteScript.longNoteSubSheaths[subIndex].InsertTime) > 10000f)
            {
                yield return 0;
            }
            // Uses elapsed time times the speed sampled at the long note's own insert time, so
            // every segment of one long note shares one speed factor.
            float subHeight = longNote.SubList[subIndex].ElapsedTime * songPlayer.GetSpeedL(longNote.InsertTime);
            float subOffsetX = songPlayer.TrackX[longNote.SubList[subIndex].EndTrack] - songPlayer.TrackX[longNote.SubList[subIndex].Track];
            UIB_LongNoteSubScript longNoteSubScript = GetLongNoteSub();
            longNoteScript.longNoteSubSheaths[subIndex].longNoteSubScript = longNoteSubScript;
            longNoteSubScript.name = "longNoteSub-" + subIndex;
            longNoteSubScript.Trans.parent = longNoteScript.longNoteSubParentTrans;
            longNoteSubScript.Trans.localPosition = new Vector3(accumulateOffsetX, accumulateHeight, 0);
            longNoteSubScript.isFirst = (subIndex == 0);
            longNoteSubScript.isLast = (subIndex == longNote.SubCount - 1);
            longNoteSubScript.longNoteSub = longNote.SubList[subIndex];
            longNoteSubScript.SetSubHeight(subHeight);
            longNoteSubScript.longNoteDisappearTime = longNoteScript.waitToDisappearTime;
            longNoteSubScript.Reset();
            longNoteSubScript.gameObject.SetActive(true);
            // Tilts the loop sprite toward the end track: the X shift is divided by 100, passed to
            // atan2 against the height, and the angle is negated. For subOffsetX 100 and subHeight
            // 1, atan2(1, 1) is 45°, so angleZ is -45; a zero shift gives 0.
            float angleZ = -1f * Mathf.Atan2(subOffsetX / 100f, subHeight) * Mathf.Rad2Deg;
            longNoteSubScript.longNoteLoopTrans.localPosition = Vector3.zero;
            longNoteSubScript.longNoteLoopTrans.eulerAngles = new Vector3(0,0,angleZ);
            longNoteSubScript.longNoteLoopTrans.localScale = new Vector3(0.01f, subHeight, 1);
            accumulateHeight += subHeight;
            accumulateOffsetX += subOffsetX;
            yield return 0;
        }
        endTrans.gameObject.SetActive(true);
        endTrans.localPosition = new Vector3(accumulateOffsetX, accumulateHeight , 0);
    }

}
