/*
 * Pools and builds the on-screen objects for taps and long notes, and handles pause-menu input.
 * Taps and long-note bodies come from per-type caches, and a prefab is instantiated only when a
 * cache is empty. The note scripts hand themselves back through the Recycle methods. Before play,
 * NoteFactoryPrepare fills the long-note sub and detail caches over several frames and reports
 * readiness through songPlayer.FinishPrepare. Each long note is then built by its own coroutine,
 * which lays out sub segments and detail sprites a few per frame, so many long notes do not stall
 * a single frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using BMSLib;

public class UIE_NoteFactory : MonoBehaviour {

    public UIE_SongPlayer songPlayer;

    public GameObject notePrefab;
    public GameObject longNotePrefab;
    public GameObject longNoteSubPrefab;
    public GameObject longNoteDetailPrefab;

    public Sprite[] noteFaceSprites;
    public Sprite[] longNoteFaceSprites;

    public Transform longNoteDetailStockpile;

    /// <summary>
    /// Pools of objects handed back for reuse. Taps, long notes and subs are taken from the front
    /// of their list, and details from a random slot.
    /// </summary>
    private List<UIE_NoteScript> noteCache = new List<UIE_NoteScript>();
    private List<UIE_LongNoteScript> longNoteCache = new List<UIE_LongNoteScript>();
    private List<UIE_LongNoteSubScript> longNoteSubCache = new List<UIE_LongNoteSubScript>();
    private List<UIE_LongNoteDetailScript> longNoteDetailCache = new List<UIE_LongNoteDetailScript>();

    /// <summary>
    /// Number of AssembleUIELongNote coroutines running at once. It scales down how many details
    /// each one creates per frame.
    /// </summary>
    private int assemblerCount = 0;
    private int longNoteSubCreatedCount = 0;
    private int longNoteDetailCreatedCount = 0;

    /// <summary>
    /// 在动画效果之前的准备工作
    /// </summary>
    internal void NoteFactoryPrepare(int noteCount,int longNoteCount,int longNoteSubCount,int longNoteSubDetailCount) {
		// Cleared here and set again at the end of the coroutine, so the player can wait until the
		// pools are filled.
		songPlayer.FinishPrepare = false;
		StartCoroutine(prepareingNotes(noteCount,longNoteCount,longNoteSubCount,longNoteSubDetailCount));
	}

    /// <summary>
    /// 在动画效果前分担调run
    /// </summary>
    /// <returns>The notes.</returns>
    /// <param name="noteCount">Note count.</param>
    /// <param name="longNoteCount">Long note count.</param>
    /// <param name="longNoteSubCount">Long note sub count.</param>
    /// <param name="longNoteDetailCount">Long note detail count.</param>
	private IEnumerator prepareingNotes(int noteCount,int longNoteCount,int longNoteSubCount,int longNoteDetailCount) {
		// Shared by both loops, so the coroutine yields one frame after every 100 objects. For
		// example, 250 subs cause yields before the 101st and the 201st.
		int toilCount = 0;
		yield return new WaitForEndOfFrame();
		// Each entry comes through GetLongNoteSub, which drains existing cache entries first, and
		// all of them are added back below. The cache therefore ends with max(existing,
		// longNoteSubCount) entries; for example, 30 cached and 100 requested leave 100.
		UIE_LongNoteSubScript[] prepareLongNoteSubScripts = new UIE_LongNoteSubScript[longNoteSubCount];
		for(int i = 0 ; i < longNoteSubCount; i ++ ) {
			if(toilCount > 99) {
				toilCount = 0;
				yield return 0;
			}
			prepareLongNoteSubScripts[i] = GetLongNoteSub();
			// Parked inactive under the stockpile transform until a long note claims it.
			prepareLongNoteSubScripts[i].Trans.parent = longNoteDetailStockpile;
			prepareLongNoteSubScripts[i].gameObject.SetActive(false);
			toilCount ++;
		}

		longNoteSubCache.AddRange(prepareLongNoteSubScripts); // 以下为应急

		yield return 0;
		// Same pattern for details. GetLongNoteDetail reactivates reused entries, so they are
		// switched off again here.
		UIE_LongNoteDetailScript[] prepareLongNoteDetailScripts = new UIE_LongNoteDetailScript[longNoteDetailCount];
		for(int i = 0 ; i < longNoteDetailCount; i ++ ) {
			if(toilCount > 99) {
				toilCount = 0;
				yield return 0;
			}

			prepareLongNoteDetailScripts[i] = GetLongNoteDetail();
			prepareLongNoteDetailScripts[i].Trans.parent = longNoteDetailStockpile;
			prepareLongNoteDetailScripts[i].gameObject.SetActive(false);
			toilCount ++;
		}

		longNoteDetailCache.AddRange(prepareLongNoteDetailScripts);
		songPlayer.FinishPrepare = true;
	}

    void Update() {
        // While playing (pause button and player both enabled), Escape, Home or jStart pauses. The
        // return keeps the paused-state checks below from reading the same press in this frame.
        if (songPlayer.pauseButton.enabled && songPlayer.enabled) {
            if (Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(KeyCode.Home) || Input.GetButtonDown("jStart")) {
                // esc or home or start button
                songPlayer.PlayPause();
                return;
            }
        }
        // The paused state is recognised by both being disabled and the time scale being 0. In it,
        // jStart or Escape resumes, jb3 restarts and jb2 goes back to song selection.
        if (!songPlayer.pauseButton.enabled && !songPlayer.enabled && Time.timeScale == 0) {
            if (Input.GetButtonDown("jStart") || Input.GetKeyDown(KeyCode.Escape)) {
                songPlayer.PlayResume();
            } else if (Input.GetButtonDown("jb3")) {
                songPlayer.Restart();
            } else if (Input.GetButtonDown("jb2")) {
                songPlayer.BackToSelectScene();
            }
        }
    }

    /// <summary>
    /// 提供一个 UNote ，同时 ，直接 设置为 活跃， 。。。，
    /// </summary>
    /// <returns>The note.</returns>
    /// <param name="note">Note.</param>
    internal UIE_NoteScript EnterNote(Note note) {
        UIE_NoteScript noteScript = null;
        // The oldest cached note is reused first, and a new one is instantiated only when the pool
        // is empty.
        if (noteCache.Count > 0) {
            noteScript = noteCache[0];
            noteCache.RemoveAt(0);
        } else {
            noteScript = GameObject.Instantiate(notePrefab).GetComponent<UIE_NoteScript>();
        }
        // note must be set before Reset, which reads it to find the player and to place the
        // object. The face sprite is indexed by the note's track.
        noteScript.note = note;
        noteScript.gameObject.SetActive(true);
        noteScript.noteRenderer.sprite = noteFaceSprites[note.Track];
        noteScript.Reset();
        return noteScript;
    }

    /// <summary>
    /// 回收一个UNote
    /// </summary>
    /// <param name="noteScript">Note script.</param>
    internal void RecycleNote(UIE_NoteScript noteScript) {
        // Only returns the object to the pool. The note script deactivates itself right after
        // calling this.
        noteCache.Add(noteScript);
    }

    /// <summary>
    /// 获取 一个 LongNote
    /// </summary>
    //				 参数必传
    internal UIE_LongNoteScript EnterLongNote(LongNote longNote) {
        UIE_LongNoteScript longNoteScript = null;
        if (longNoteCache.Count > 0) {
            longNoteScript = longNoteCache[0];
            longNoteCache.RemoveAt(0);
        } else {
            longNoteScript = GameObject.Instantiate(longNotePrefab).GetComponent<UIE_LongNoteScript>();
        }
        longNoteScript.longNote = longNote;//必传
        longNoteScript.gameObject.SetActive(true);
        // Reset runs after the long note is attached. Its body is built separately through
        // AssembleLongNote.
        longNoteScript.Reset();
        return longNoteScript;
    }

    /// <summary>
    /// 开启UIELongNote组装线程
    /// </summary>
    internal void AssembleLongNote(UIE_LongNoteScript longNoteScript) {
        // Each call runs its own coroutine, so several long notes can be assembled at once and
        // share the per-frame budget through assemblerCount.
        StartCoroutine(AssembleUIELongNote(longNoteScript));
    }


    /// <summary>
    /// 回收一个UIELongNote
    /// </summary>
    /// <param name="longNoteScript">Long note script.</param>
    internal void RecycleLongNote(UIE_LongNoteScript longNoteScript) {
        longNoteCache.Add(longNoteScript);
    }

    /// <summary>
    /// 获取一个 UIELongNoteSub
    /// </summary>
    /// <returns>The long note sub.</returns>
    private UIE_LongNoteSubScript GetLongNoteSub() {
        UIE_LongNoteSubScript longNoteSubScript = null;
        // A returned sub keeps whatever parent and active state it had, and callers reparent and
        // activate it themselves.
        if (longNoteSubCache.Count > 0) {
            longNoteSubScript = longNoteSubCache[0];
            longNoteSubCache.RemoveAt(0);
        } else {
            longNoteSubScript = GameObject.Instantiate(longNoteSubPrefab).GetComponent<UIE_LongNoteSubScript>();
        }
        return longNoteSubScript;
    }

    /// <summary>
    /// 回收一个UIELongNoteSub
    /// </summary>
    internal void RecycleLongNoteSub(UIE_LongNoteSubScript longNoteSubScript) {
        // Moved back under the stockpile so it no longer follows the long note it belonged to.
        longNoteSubScript.Trans.parent = longNoteDetailStockpile;
        longNoteSubCache.Add(longNoteSubScript);
    }

    /// <summary>
    /// 获取一个 UIELongNoteDetail
    /// </summary>
    /// <returns>The long note detail.</returns>
    private UIE_LongNoteDetailScript GetLongNoteDetail() {
        UIE_LongNoteDetailScript longNoteDetail = null;
        if (longNoteDetailCache.Count > 0) {
            // Unlike the other pools, details are drawn from a random slot. A reused one is
            // activated here, while a new instance keeps the prefab's active state.
            int randomIndex = Random.Range(0, longNoteDetailCache.Count);
            longNoteDetail = longNoteDetailCache[randomIndex];
            longNoteDetailCache.RemoveAt(randomIndex);
            longNoteDetail.gameObject.SetActive(true);
        } else {
            longNoteDetail = GameObject.Instantiate(longNoteDetailPrefab).GetComponent<UIE_LongNoteDetailScript>();
        }
        return longNoteDetail;
    }

    /// <summary>
    /// 回收一个UIELongNoteDetail
    /// </summary>
    /// <param name="longNoteDetail">Long note detail.</param>
    internal void RecycleLongNoteDetail(UIE_LongNoteDetailScript longNoteDetail) {
        longNoteDetail.transform.parent = longNoteDetailStockpile;
        longNoteDetailCache.Add(longNoteDetail);
    }

    /// <summary>
    /// 使用上次加载的工厂时，销毁未用的NoteScript对象的对象
    /// </summary>
    internal void DestoryToExit() {
        // Destroys only what is sitting in the pools. Objects currently handed out were removed
        // from these lists when taken, so they are left alone.
        for (int i = 0; i < noteCache.Count; i++) {
            Destroy(noteCache[i].gameObject);
        }
        for (int i = 0; i < longNoteCache.Count; i++) {
            Destroy(longNoteCache[i].gameObject);
        }
        for (int i = 0; i < longNoteSubCache.Count; i++) {
            Destroy(longNoteSubCache[i].gameObject);
        }
        for (int i = 0; i < longNoteDetailCache.Count; i++) {
            Destroy(longNoteDetailCache[i].gameObject);
        }
    }

    /// <summary>
    /// 组装 UIE 长条 bms 对象
    /// </summary>
    /// 
    private IEnumerator AssembleUIELongNote(UIE_LongNoteScript longNoteScript) {

        // Raised for the life of this coroutine, so it is at least 1 while the detail loop divides
        // by it.
        assemblerCount++;
        LongNote longNote = longNoteScript.longNote;
        // The end marker stays hidden until all segments are laid out. It is then placed at the
        // summed height and X offset.
        longNoteScript.endAnimator.gameObject.SetActive(false);
        float accumulateHeight = 0f;
        float accumulateOffsetX = 0f;
        // Passing -1 allows any sprite for the head.
        int uieBallType = GetRendomBallType(longNoteFaceSprites.Length, -1);
        longNoteScript.longNoteHeadRenderer.sprite = longNoteFaceSprites[uieBallType];
        for (int subIndex = 0; subIndex < longNote.SubCount; subIndex++) {
            LongNoteSub subNote = longNote.SubList[subIndex];
            UIE_LongNoteSubScript longNoteSubScript = GetLongNoteSub();
            // longNoteSubSheaths must have at least SubCount slots, and each sub is linked to its
            // slot by index.
            longNoteScript.longNoteSubSheaths[subIndex].longNoteSubScript = longNoteSubScript;
            longNoteSubScript.Trans.name = "longNoteSub-" + subIndex;
            longNoteSubScript.Trans.parent = longNoteScript.longNoteSubParentTrans;
            // Segments are stacked end to end: each starts at the summed height and X offset of
            // the ones before it.
            longNoteSubScript.Trans.localPosition = new Vector3(accumulateOffsetX, accumulateHeight, 0f);
            longNoteSubScript.isFirst = subIndex == 0;
            longNoteSubScript.subHeadRenderer.sprite = longNoteScript.longNoteHeadRenderer.sprite; // 设置 ub 的 头 ，保持与 long note的头 图像一致
            // The first segment keeps the head's sprite, and later ones draw a sprite different
            // from the previous pick.
            if (subIndex != 0) {
                uieBallType = GetRendomBallType(longNoteFaceSprites.Length, uieBallType);
                longNoteSubScript.subHeadRenderer.sprite = longNoteFaceSprites[uieBallType];
            }
            longNoteSubScript.isLast = subIndex == (longNote.SubCount - 1);
            longNoteSubScript.longNoteSub = longNote.SubList[subIndex];
            longNoteSubScript.longNoteDisappearTime = longNoteScript.waitToDisappearTime;

            // Segment height is its duration times the scroll speed at the long note's start. Its
            // X offset is the gap between the start and end track positions.
            float subHeight = subNote.ElapsedTime * songPlayer.GetSpeedL(longNote.InsertTime);
            float subOffsetX = songPlayer.TrackX[subNote.EndTrack] - songPlayer.TrackX[subNote.Track];
            // Drawn again so the details' sprite differs from this segment's head sprite.
            uieBallType = GetRendomBallType(longNoteFaceSprites.Length, uieBallType);
            // 此下和 组装详细相关
            int totalDetails = (int)(subHeight / 107f);
            longNoteSubScript.AssemblePreFinish(totalDetails);
            float detailsGap = ((subHeight - totalDetails * 107) / totalDetails) + 107f;
            longNoteSubScript.totalDetailCount = totalDetails;
            longNoteSubScript.Reset();
			longNoteSubScript.gameObject.SetActive(true);
            // One frame passes after each segment is set up, before its details are made.
            yield return 0;
            for (int detailIndex = 0, blockCount = 0; detailIndex < totalDetails; detailIndex++) {
                // The per-frame budget shrinks as assemblers are added. With one, 5 details are
                // made before a yield (blockCount 0–4 pass, and 5 > 4 yields); with two, 3; with
                // three or four, 2; with five or more, 1.
                if (blockCount++ > (4 / assemblerCount)) {
                    blockCount = 0;
                    yield return 0;
                }
                // The detail's time is interpolated along the segment. Creation waits until
                // GetDistance for that time is no more than EnterForwardLength, so details are
                // made only as they come into range.
                long detailInsertTime = (long)(subNote.InsertTime + subNote.ElapsedTime * (detailIndex / (float)totalDetails));
                while (songPlayer.GetDistance(detailInsertTime) > songPlayer.EnterForwardLength) {
                    yield return 0;
                }
                UIE_LongNoteDetailScript longNoteDetail = GetLongNoteDetail();
				longNoteDetail.Trans.parent = longNoteSubScript.Trans;
                longNoteDetail.Trans.name = "detail-" + detailIndex;
                // X grows in proportion to height, so details lie on the straight line from the
                // segment start to its end track.
                longNoteDetail.Trans.localPosition = new Vector3(subOffsetX / subHeight * detailIndex * detailsGap, detailIndex * detailsGap, 0f);
                longNoteDetail.detailRenderer.sprite = longNoteFaceSprites[uieBallType];
                // Detail 0 sits at the segment's start and is kept hidden.
                longNoteDetail.gameObject.SetActive(detailIndex != 0);
                longNoteSubScript.AddDetail(longNoteDetail);
            }
            accumulateHeight += subHeight;
            accumulateOffsetX += subOffsetX;
        }
        longNoteScript.endAnimator.gameObject.SetActive(true);
        longNoteScript.endAnimator.transform.localPosition = new Vector3(accumulateOffsetX, accumulateHeight, 0f);
        assemblerCount--;
    }


    /// <summary>
    /// Redraws until the result differs from lastBallType. With a single sprite, or with
    /// lastBallType -1, the first draw is kept.
    /// </summary>
    private int GetRendomBallType(int length, int lastBallType) {
        int rt = UnityEngine.Random.Range(0, length);
        while (rt == lastBallType && length > 1) {
            rt = UnityEngine.Random.Range(0, length);
        }
        return rt;
    }
}
