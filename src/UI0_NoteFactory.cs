/*
 * Pools the play scene's note, long-note and panel-effect objects. NoteFactoryPrepare clears
 * songPlayer.FinishPrepare, and a coroutine fills the note and long-note caches with inactive
 * instances, then sets the flag again a frame later. EnterNote and EnterLongNote take an object
 * from a cache or make a new one, bind the chart data and the track sprite, activate it and call
 * its Reset; the Recycle methods put objects back. Update also handles the pause, resume, restart
 * and back inputs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using BMSLib;

/// <summary>
/// UI0 的音符工厂：预先生成音符与长条，进场、回收，以及面板特效的对象池
/// </summary>
public class UI0_NoteFactory : MonoBehaviour
{
    public UI0_SongPlayer songPlayer;
    public GameObject notePrefab;
    public GameObject note4TPrefab;
    public GameObject longNotePrefab;
    public GameObject longNote4TPrefab;
    public GameObject longNoteSubPrefab;
    public GameObject longNoteSub4TPrefab;
    public GameObject panelEffectPrefab;
    /// <summary>
    /// 按轨道取图（4键模式下由 songPlayer 重排）
    /// </summary>
    public Sprite[] noteSprites;
    public Sprite[] longNoteHeadSprites;
    public Sprite[] longNoteLoopSprites;
    private List<UI0_NoteScript> noteCache = new List<UI0_NoteScript>();
    private List<UI0_LongNoteScript> longNoteCache = new List<UI0_LongNoteScript>();
    private List<UI0_PanelEffectScript.PanelEffectSheath> panelEffectCache = new List<UI0_PanelEffectScript.PanelEffectSheath>();

    /// <summary>
    /// UI0 的谱面不读 LongNoteSub，子长条不必预先生成
    /// </summary>
    internal void NoteFactoryPrepare(int noteCount, int longNoteCount, int longNoteSubCount)
    {
        songPlayer.FinishPrepare = false;
        StartCoroutine(PrepareingNotes(noteCount, longNoteCount));
    }

    private IEnumerator PrepareingNotes(int noteCount, int longNoteCount)
    {
        //先等待一帧，防止绘制未结束
        yield return new WaitForEndOfFrame();
        // All instances are created in this one frame, after rendering has finished.
        PrepareCache(noteCache, notePrefab, noteCount);
        PrepareCache(longNoteCache, longNotePrefab, longNoteCount);
        // yield return 0 waits one more frame before the player is told that preparation is done.
        yield return 0;
        songPlayer.FinishPrepare = true;
    }

    private void PrepareCache<T>(List<T> cache, GameObject prefab, int count) where T : Component
    {
        for (int i = 0; i < count; i++)
        {
            T script = Instantiate(prefab).GetComponent<T>();
            // Cached objects start inactive, and the Enter methods activate them.
            script.gameObject.SetActive(false);
            cache.Add(script);
        }
    }

    private void Update()
    {
        // While playing, with the pause button and the player both enabled, Escape, Home or the
        // jStart button pauses.
        if (songPlayer.pauseButton.enabled && songPlayer.enabled)
        {
            if (Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(KeyCode.Home) || Input.GetButtonDown("jStart"))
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

    internal UI0_NoteScript EnterNote(Note note)
    {
        UI0_NoteScript noteScript = TakeOrCreate(noteCache, notePrefab);
        // The data is bound before SetActive and Reset, because Reset reads it.
        noteScript.note = note;
        noteScript.noteRenderer.sprite = noteSprites[note.Track];
        noteScript.gameObject.SetActive(true);
        noteScript.Reset();
        return noteScript;
    }

    internal void RecycleNote(UI0_NoteScript noteScript)
    {
        // The object is only listed again here; it is not deactivated here.
        noteCache.Add(noteScript);
    }

    internal UI0_LongNoteScript EnterLongNote(LongNote longNote)
    {
        UI0_LongNoteScript longNoteScript = TakeOrCreate(longNoteCache, longNotePrefab);
        longNoteScript.longNote = longNote;
        longNoteScript.longNoteHeadRenderer.sprite = longNoteHeadSprites[longNote.Track];
        longNoteScript.longNoteLoopRenderer.sprite = longNoteLoopSprites[longNote.Track];
        longNoteScript.gameObject.SetActive(true);
        longNoteScript.Reset();
        return longNoteScript;
    }

    internal void RecycleLongNote(UI0_LongNoteScript longNoteScript)
    {
        // UI0_LongNoteScript.Recycle deactivates its object right after calling this.
        longNoteCache.Add(longNoteScript);
    }

    /// <summary>
    /// 先从缓存取，缓存空了再生成
    /// </summary>
    private T TakeOrCreate<T>(List<T> cache, GameObject prefab) where T : Component
    {
        // Taking from the front reuses objects in the order they were recycled.
        if (cache.Count == 0)
        {
            return Instantiate(prefab).GetComponent<T>();
        }
        T cached = cache[0];
        cache.RemoveAt(0);
        return cached;
    }

    /// <summary>
    /// 面板特效放在 paneleffectScript 之下（它按本地坐标摆放）
    /// </summary>
    internal UI0_PanelEffectScript.PanelEffectSheath GetPanelEffect()
    {
        UI0_PanelEffectScript.PanelEffectSheath panelEffectSheath = null;
        if (panelEffectCache.Count > 0)
        {
            panelEffectSheath = panelEffectCache[0];
            panelEffectCache.RemoveAt(0);
        }
        else
        {
            GameObject panelEffect = Instantiate(panelEffectPrefab);
            // New effects are parented under the panel effect script's transform so that they
            // follow its local coordinates.
            panelEffect.transform.parent = songPlayer.paneleffectScript.transform;
            panelEffectSheath = new UI0_PanelEffectScript.PanelEffectSheath(panelEffect);
        }
        panelEffectSheath.trans.gameObject.SetActive(true);
        return panelEffectSheath;
    }

    internal void RecyclePanelEffectSheath(UI0_PanelEffectScript.PanelEffectSheath panelEffectSheath)
    {
        // Effects are deactivated on return and activated again in GetPanelEffect.
        panelEffectSheath.trans.gameObject.SetActive(false);
        panelEffectCache.Add(panelEffectSheath);
    }

    internal void DestoryToExit()
    {
        // Only the objects sitting in the caches are destroyed; objects taken out and not yet
        // recycled are not in these lists.
        for (int i = 0; i < noteCache.Count; i++)
        {
            Destroy(noteCache[i].gameObject);
        }
        for (int i = 0; i < longNoteCache.Count; i++)
        {
            Destroy(longNoteCache[i].gameObject);
        }
        for (int i = 0; i < panelEffectCache.Count; i++)
        {
            Destroy(panelEffectCache[i].trans.gameObject);
        }
    }
}
