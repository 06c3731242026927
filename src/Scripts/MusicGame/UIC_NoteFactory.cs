/*
 * Pools the note and long-note objects a song uses, and reads the pause-menu keys each frame.
 * NoteFactoryPrepare clears songPlayer.FinishPrepare and starts a coroutine that builds hidden
 * objects into the two caches. The coroutine sets the flag again once they exist. During play,
 * EnterNote and EnterLongNote hand out a cached object, or a new one when the cache is empty, and
 * RecycleNote and RecycleLongNote put objects back. DestoryToExit destroys only what is in the
 * caches at that moment.
 */
using BMSLib;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UIC_NoteFactory : MonoBehaviour
{
    public UIC_SongPlayer songPlayer;
    public GameObject notePrefab;
    public GameObject longNotePrefab;
    /// <summary>
    /// 每轨两张：[track*2-2] 音符面，[track*2-1] 影子
    /// </summary>
    public Sprite[] noteFaceSprites;
    /// <summary>
    /// Both caches are first in, first out: the enter methods take index 0 and the recycle methods
    /// append at the end.
    /// </summary>
    private List<UIC_NoteScript> noteCache = new List<UIC_NoteScript>();
    private List<UIC_LongNoteScript> longNoteCache = new List<UIC_LongNoteScript>();

    /// <summary>
    /// 预先生成音符与长条；UIC 的长条没有子长条物体，longNoteSubCount 不用
    /// </summary>
    internal void NoteFactoryPrepare(int noteCount, int longNoteCount, int longNoteSubCount)
    {
        songPlayer.FinishPrepare = false;
        StartCoroutine(prepareingNotes(noteCount, longNoteCount));
    }

    /// <summary>
    /// Notes are built 100 per frame: toilCount reaches 100 after the 100th note, so the check
    /// before the 101st yields a frame and resets the count. Long notes are all built in one frame.
    /// </summary>
    private IEnumerator prepareingNotes(int noteCount, int longNoteCount)
    {
        int toilCount = 0;

        //先等待一帧，防止绘制未结束
        yield return new WaitForEndOfFrame();

        for (int i = 0; i < noteCount; i++)
        {
            if (toilCount > 99)
            {
                toilCount = 0;
                yield return 0;
            }
            UIC_NoteScript noteScript = Instantiate(notePrefab).GetComponent<UIC_NoteScript>();
            noteScript.gameObject.SetActive(false);
            noteCache.Add(noteScript);
            ++toilCount;
        }
        for (int i = 0; i < longNoteCount; i++)
        {
            UIC_LongNoteScript longNoteScript = Instantiate(longNotePrefab).GetComponent<UIC_LongNoteScript>();
            longNoteScript.gameObject.SetActive(false);
            longNoteCache.Add(longNoteScript);
        }
        // One more frame passes before FinishPrepare becomes true.
        yield return 0;
        songPlayer.FinishPrepare = true;
    }

    private void Update()
    {
        // Counts as playing only while both the pause button and the player are enabled; Escape,
        // Home or jStart then pauses.
        if (songPlayer.pauseButton.enabled && songPlayer.enabled)
        {
            if (Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(KeyCode.Home) || Input.GetButtonDown("jStart"))
            {
                songPlayer.PlayPause();
            }
        }
        else if (!songPlayer.pauseButton.enabled && !songPlayer.enabled && Time.timeScale == 0f)
        {
            // Reached only while paused, with both disabled and the time scale at zero. The checks
            // run in order, so one press does one thing: jStart or Escape resumes, jb3 restarts
            // and jb2 returns to song select.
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

    internal UIC_NoteScript EnterNote(Note note)
    {
        UIC_NoteScript noteScript = null;
        if (noteCache.Count > 0)
        {
            noteScript = noteCache[0];
            noteCache.RemoveAt(0);
        }
        else
        {
            noteScript = Instantiate(notePrefab).GetComponent<UIC_NoteScript>();
        }
        // The note is assigned before SetActive and Reset, so both see the new note rather than
        // the one from the object's last use.
        noteScript.note = note;
        noteScript.gameObject.SetActive(true);
        noteScript.Reset();
        return noteScript;
    }

    internal void RecycleNote(UIC_NoteScript noteScript)
    {
        // This only appends, so an object recycled twice would be handed out twice.
        noteCache.Add(noteScript);
    }

    internal UIC_LongNoteScript EnterLongNote(LongNote longNote)
    {
        UIC_LongNoteScript longNoteScript = null;
        if (longNoteCache.Count > 0)
        {
            longNoteScript = longNoteCache[0];
            longNoteCache.RemoveAt(0);
        }
        else
        {
            longNoteScript = Instantiate(longNotePrefab).GetComponent<UIC_LongNoteScript>();
        }
        longNoteScript.longNote = longNote;
        longNoteScript.gameObject.SetActive(true);
        longNoteScript.Reset();
        return longNoteScript;
    }

    internal void RecycleLongNote(UIC_LongNoteScript longNoteScript)
    {
        longNoteCache.Add(longNoteScript);
    }

    internal void DestoryToExit()
    {
        // Objects handed out and not yet recycled are not in the caches and are not destroyed
        // here.
        for (int i = 0; i < noteCache.Count; i++)
        {
            Destroy(noteCache[i].gameObject);
        }
        for (int i = 0; i < longNoteCache.Count; i++)
        {
            Destroy(longNoteCache[i].gameObject);
        }
    }
}
