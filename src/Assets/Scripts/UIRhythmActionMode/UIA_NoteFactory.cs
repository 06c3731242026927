/*
 * Pools and places the on-screen objects of the UIA play mode: beat lines, notes, long notes, and
 * the sub-segments and decorative details that long notes are built from. Each Enter or Get call
 * reuses a pooled object when one exists and otherwise instantiates the prefab. The Recycle calls
 * put objects back into the same lists, so play never destroys them. NoteFactoryPrepare fills the
 * sub and detail pools over several frames before play and raises FinishPrepare when it is done.
 * EnterLongNote hands each long note to a coroutine that lays out its slanted segments, edges and
 * details over later frames, while Update maps keys and joystick buttons to pause, resume, restart
 * and leaving the song.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using BMSLib;

/// <summary>
/// UIA方式下生成Note的工厂
/// </summary>
public class UIA_NoteFactory : MonoBehaviour
{
	/// <summary>
	/// Supplies track X positions, scroll speed and pause state, and receives the pause, resume,
	/// restart and exit commands issued in Update.
	/// </summary>
	public UIA_SongPlayer songPlayer;

	public GameObject beatLinePrefab;

	public GameObject notePrefab;

	public GameObject longNotePrefab;
	public GameObject longNoteSubPrefab;
	/// <summary>
	/// Decoration variants for long notes; a freshly instantiated detail uses one of these picked
	/// at random.
	/// </summary>
	public GameObject[] longNoteDetailPrefabs;

	/// <summary>
	/// Parent for idle long-note subs and details while they wait in their pools, which detaches
	/// recycled pieces from the long note they were part of.
	/// </summary>
	public Transform longNoteDetailStockpile;

    /// <summary>
    /// One pool per kind of object. Enter and Get take from the front (details take a random entry
    /// instead), and Recycle appends at the end.
    /// </summary>
    private List<UIA_BeatLineScript> beatLineCache = new List<UIA_BeatLineScript>();
	private List<UIA_NoteScript> noteCache = new List<UIA_NoteScript>();
	private List<UIA_LongNoteScript> longNoteCache = new List<UIA_LongNoteScript>();
	private List<UIA_LongNoteSubScript> longNoteSubCache = new List<UIA_LongNoteSubScript>();
	private List<Transform> longNoteDetailCache = new List<Transform>();

	/// <summary>
	/// False from the start of NoteFactoryPrepare until its coroutine has filled both pools, so
	/// callers can poll it to wait for preparation.
	/// </summary>
	internal bool FinishPrepare { get; private set; }

	internal void NoteFactoryPrepare(int noteCount, int longNoteCount, int longNoteSubCount,int longNoteSubDetailCount)
    {
		FinishPrepare = false;
        StartCoroutine(prepareingNotes(noteCount, longNoteCount, longNoteSubCount, longNoteSubDetailCount));
    }

	/// <summary>
	/// Pre-creates the requested subs and details, parks them inactive under the stockpile and only
	/// then adds them to their pools. GetLongNoteSub and GetLongNoteDetail draw from the pools
	/// first, so objects already pooled are taken out and put back rather than duplicated.
	/// toilCount is shared by both loops and yields after every 100 objects. With 250 subs, for
	/// example, frames create 100, 100 and 50, and the detail loop then continues counting from 50.
	/// </summary>
	private IEnumerator prepareingNotes(int noteCount, int longNoteCount, int longNoteSubCount, int longNoteDetailCount)
	{
        int toilCount = 0;

        // Waits for the end of the current frame before any instantiation starts.
        yield return new WaitForEndOfFrame();
        //创建LongNote子对象 
        UIA_LongNoteSubScript[] prepareLongNoteSubScripts = new UIA_LongNoteSubScript[longNoteSubCount];
        for(int i = 0; i < longNoteSubCount; i++)
        {
            if(toilCount > 99) { toilCount = 0; yield return 0; }

            prepareLongNoteSubScripts[i] = GetLongNoteSub();
            prepareLongNoteSubScripts[i].Trans.parent = longNoteDetailStockpile;
            prepareLongNoteSubScripts[i].gameObject.SetActive(false);
            toilCount++;
        }
        // The subs join the pool only after the loop, so the GetLongNoteSub calls above cannot
        // hand back one that was just created.
        longNoteSubCache.AddRange(prepareLongNoteSubScripts);
        yield return 0;

        //创建LongNote装饰对象 
        Transform[] prepareLongNoteDetailTranss = new Transform[longNoteDetailCount];
        for(int i = 0; i < longNoteDetailCount; i++)
        {
            if (toilCount > 99) { toilCount = 0; yield return 0; }

            prepareLongNoteDetailTranss[i] = GetLongNoteDetail();
            prepareLongNoteDetailTranss[i].parent = longNoteDetailStockpile;
            prepareLongNoteDetailTranss[i].gameObject.SetActive(false);
            toilCount++;
        }
        longNoteDetailCache.AddRange(prepareLongNoteDetailTranss);

        FinishPrepare = true;
    }

    // Update is called once per frame
    void Update()
    {
        // While playing, with both the pause button and the player enabled, Escape, Home or the
        // jStart button pauses.
        if(songPlayer.pauseButton.enabled && songPlayer.enabled)
        {
            if(Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(KeyCode.Home) || Input.GetButtonDown("jStart"))
            {
                songPlayer.PlayPause();
            }
        }
        else if(!songPlayer.pauseButton.enabled && !songPlayer.enabled && Time.timeScale == 0)
        {
            // Reached only when the pause button and the player are both disabled and time scale
            // is zero. Then jStart or Escape resumes, jb3 restarts and jb2 returns to song
            // selection; input in any other state is ignored.
            if(Input.GetButtonDown("jStart")||Input.GetKeyDown(KeyCode.Escape))
            {
                songPlayer.PlayResume();
            }
            else if(Input.GetButtonDown("jb3"))
            {
                songPlayer.Restart();
            }
            else if(Input.GetButtonDown("jb2"))
            {
                songPlayer.BackToSelectScene();
            }
        }
    }

    //------ 子实例工厂 --------
    public void EnterBeatLine(BeatLine beatLine)
    {
        // Takes the oldest pooled beat line or instantiates a new one, binds it to beatLine,
        // activates it and calls Reset. Nothing is returned, so the factory holds no reference to
        // it until RecycleBeatLine hands it back.
        UIA_BeatLineScript beatLineScript = null;
        if (beatLineCache.Count > 0)
        {
            beatLineScript = beatLineCache[0];
            beatLineCache.RemoveAt(0);
        }
        else
        {
            beatLineScript = Instantiate(beatLinePrefab).GetComponent<UIA_BeatLineScript>();
        }
        beatLineScript.beatLine = beatLine;
        beatLineScript.gameObject.SetActive(true);
        beatLineScript.Reset();
    }

    public void RecycleBeatLine(UIA_BeatLineScript beatLineScript)
    {
        // Only appends to the pool; the object is neither deactivated nor moved here, and
        // EnterBeatLine reuses it as it is.
        beatLineCache.Add(beatLineScript);
    }

    public UIA_NoteScript EnterNote(Note note)
    {
        UIA_NoteScript noteScript = null;
        if (noteCache.Count > 0)
        {
            noteScript = noteCache[0];
            noteCache.RemoveAt(0);
        }
        else
        {
            noteScript = Instantiate(notePrefab).GetComponent<UIA_NoteScript>();
        }

        // The note is assigned before Reset because Reset reads its track and insert time.
        // noteFactory is set so the note script can return itself through RecycleNote.
        noteScript.note = note;
        noteScript.gameObject.SetActive(true);
        noteScript.noteFactory = this;
        noteScript.Reset();
        return noteScript;
    }

    public void RecycleNote(UIA_NoteScript noteScript)
    {
        noteCache.Add(noteScript);
    }

    public UIA_LongNoteScript EnterLongNote(LongNote longNote)
    {
        UIA_LongNoteScript longNoteScript = null;
        if (longNoteCache.Count > 0)
        {
            longNoteScript = longNoteCache[0];
            longNoteCache.RemoveAt(0);
        }
        else
        {
            longNoteScript = Instantiate(longNotePrefab).GetComponent<UIA_LongNoteScript>();
        }
        longNoteScript.longNote = longNote;
        longNoteScript.gameObject.SetActive(true);
        longNoteScript.noteFactory = this;
        longNoteScript.Reset();

        //开启Note生成协程
        StartCoroutine(AssembleUIALongNote(longNoteScript));
        // StartCoroutine above runs the assembler up to its first yield, so the head edges and the
        // first segment are already placed when this returns. The remaining segments and details
        // arrive over the following frames.
        return longNoteScript;
    }

    public void RecycleLongNote(UIA_LongNoteScript longNoteScript)
    {
        longNoteCache.Add(longNoteScript);
    }

    private UIA_LongNoteSubScript GetLongNoteSub()
    {
        // The sub is neither activated nor reparented here; callers do both.
        UIA_LongNoteSubScript longNoteSubScript = null;
        if (longNoteSubCache.Count > 0)
        {
            longNoteSubScript = longNoteSubCache[0];
            longNoteSubCache.RemoveAt(0);
        }
        else
        {
            longNoteSubScript = Instantiate(longNoteSubPrefab).GetComponent<UIA_LongNoteSubScript>();
        }
        return longNoteSubScript;
    }

    public void RecycleLongNoteSub(UIA_LongNoteSubScript longNoteSubScript)
    {
        // Moves the sub, together with anything parented under it, out of the long note's
        // hierarchy before pooling, and leaves its active state as it is.
        longNoteSubScript.Trans.parent = longNoteDetailStockpile;
        longNoteSubCache.Add(longNoteSubScript);
    }


    private Transform GetLongNoteDetail()
    {
        Transform longNoteDetail = null;
        if (longNoteDetailCache.Count > 0)
        {
            // Takes a random pooled detail, so variants mix no matter which prefab created them. A
            // reused detail is reactivated here, while a new instance keeps its prefab's own
            // active state.
            int index = UnityEngine.Random.Range(0, longNoteDetailCache.Count);
            longNoteDetail = longNoteDetailCache[index];
            longNoteDetailCache.RemoveAt(index);
            longNoteDetail.gameObject.SetActive(true);
        }
        else
        {
            longNoteDetail = (Instantiate(longNoteDetailPrefabs[UnityEngine.Random.Range(0, longNoteDetailPrefabs.Length)]) as GameObject).transform;
        }
        return longNoteDetail;
    }

    public void RecycleLongNoteDetail(Transform longNoteDetail)
    {
        // Reparents to the stockpile before pooling, so the detail leaves the sub it decorated.
        longNoteDetail.transform.parent = longNoteDetailStockpile;
        longNoteDetailCache.Add(longNoteDetail);
    }

	internal void DestoryToExit()
	{
		// Destroys only the objects currently sitting in the pools; objects still in use are left
		// untouched.
		for(int i = 0; i < beatLineCache.Count; i++)
		{
            Destroy(beatLineCache[i].gameObject);
		}
		for(int i = 0; i < noteCache.Count; i++)
		{
			Destroy(noteCache[i].gameObject);
		}
		for(int i = 0; i < longNoteCache.Count; i++)
		{
			Destroy(longNoteCache[i].gameObject);
		}
		for(int i = 0; i < longNoteSubCache.Count; i++)
		{
			Destroy(longNoteSubCache[i].gameObject);
		}
		for (int i = 0; i < longNoteDetailCache.Count; i++)
		{
			Destroy(longNoteDetailCache[i].gameObject);
		}
	}

    /// <summary>
    /// Number of AssembleUIALongNote coroutines running at once. It rises on entry, falls at the
    /// end and divides the per-frame detail budget.
    /// </summary>
    private int assemblerCount = 0;

	/// <summary>
	/// Builds a long note from its subs in order, each sub being one straight slanted segment from
	/// Track to EndTrack. accumulateHeight and accumulateOffsetX hold the end of the previous
	/// segment, so each sub starts where the last one stopped, and the final totals place the end
	/// cap.
	/// </summary>
	private IEnumerator AssembleUIALongNote(UIA_LongNoteScript longNoteScript)
	{
        assemblerCount++;
        LongNote longNote = longNoteScript.longNote;
        Transform longNoteDetailTrans = longNoteScript.longNoteDetailTrans;
        Transform endTrans = longNoteScript.endAnimator.transform;

        // The long note's transforms array is read by position: 0 and 1 are the head edges, 2 and
        // 3 the end edges, and 4 to 8 the head check points.
        Transform headSideR = longNoteScript.transforms[0];
        Transform headSideL = longNoteScript.transforms[1];

        Transform endSideR = longNoteScript.transforms[2];
        Transform endSideL = longNoteScript.transforms[3];

        Transform[] headCheckPoints = new Transform[5] {
            longNoteScript.transforms[4],
            longNoteScript.transforms[5],
            longNoteScript.transforms[6],
            longNoteScript.transforms[7],
            longNoteScript.transforms[8],
        };

        float longNoteWidth = longNoteScript.longNoteWidth;
        float accumulateHeight = 0;
        float accumulateOffsetX = 0;
        float lastAngle = 0;
        // The end cap stays hidden until every segment is laid out.
        endTrans.gameObject.SetActive(false);
        for (int subIndex = 0; subIndex < longNote.SubCount; subIndex++)
        {
            // Height is the sub's duration times the speed at the note's insert time, and width is
            // the X gap between its start and end tracks; 57.29578 converts radians to degrees.
            // Height 300 with offset 400 gives bevelEdge 500 and an angle of about -53.13 degrees,
            // so a rightward offset tilts the segment clockwise.
            float subHeight = longNote.SubList[subIndex].ElapsedTime * songPlayer.GetSpeedL(longNote.InsertTime);
            float subOffsetX = songPlayer.TrackX[longNote.SubList[subIndex].EndTrack]
                - songPlayer.TrackX[longNote.SubList[subIndex].Track];
            float bevelEdge = Mathf.Sqrt(subHeight * subHeight + subOffsetX * subOffsetX);
            float angle = -1 * Mathf.Atan2(subOffsetX, subHeight) * 57.29578f;

            UIA_LongNoteSubScript longNoteSubScript = GetLongNoteSub();
            longNoteScript.longNoteSubSheaths[subIndex].longNoteSubScript = longNoteSubScript;
            longNoteSubScript.Trans.name = "longNoteSub-" + subIndex;
            longNoteSubScript.Trans.parent = longNoteDetailTrans;
            // The position is the accumulated offset divided by 100, so a sub's local units are
            // 1/100 of the distances computed above. The check points and edge offsets below use
            // the same scale (0.06 per step, width / 200).
            longNoteSubScript.Trans.localPosition = new Vector3(accumulateOffsetX / 100, accumulateHeight / 100, 0);
            longNoteSubScript.isFirst = (subIndex == 0);
            longNoteSubScript.isLast = (subIndex == longNote.SubCount - 1);
            longNoteSubScript.longNoteSub = longNote.SubList[subIndex];
            longNoteSubScript.SetSubLengthAndHeight(bevelEdge, subHeight);
            longNoteSubScript.longNoteDisappearTime = longNoteScript.waitToDisappearTime;
            longNoteSubScript.noteFactory = this;
            longNoteSubScript.Reset();
            longNoteSubScript.gameObject.SetActive(true);


            //开始放置子对象
            if (subIndex == 0)
            {
                // Only the first sub sets up the head. Its edges sit half the width to either
                // side, 10 units down, turned 180 degrees from the first segment. Five check
                // points climb the slope at heights 18, 24, 30, 36 and 42, with X following
                // subOffsetX / subHeight, and the coroutine then yields once.
                headSideR.localPosition = new Vector3(longNoteWidth / 2, -10, 0);
                headSideR.eulerAngles = new Vector3(0, 0, angle - 180);

                headSideL.localPosition = new Vector3(longNoteWidth / -2, -10, 0);
                headSideL.eulerAngles = new Vector3(0, 0, angle - 180);

                for (int i = 3; i < 8; i++)
                {
                    headCheckPoints[i - 3].localPosition = new Vector3((subOffsetX / subHeight) * i * 6, i * 6, 0);
                }
                yield return 0;
            }

            Transform[] subHeadCheckPoints = new Transform[3] {
                null,
                longNoteSubScript.transforms[0],
                longNoteSubScript.transforms[1]
            };
            Transform[] subEndCheckPoints = new Transform[3] {
                null,
                longNoteSubScript.transforms[2],
                longNoteSubScript.transforms[3]
            };

            // Two check points climb from the sub's start at 0.06 and 0.12 along the slope, and
            // two mirror them back from its end at (subOffsetX / 100, subHeight / 100).
            for (int i = 1; i < 3; i++)
            {
                subHeadCheckPoints[i].localPosition
                    = new Vector3((subOffsetX / subHeight) * i * 0.06f, i * 0.06f, 0);
            }
            for (int i = 1; i < 3; i++)
            {
                subEndCheckPoints[i].localPosition
                    = new Vector3(subOffsetX / 100 - (subOffsetX / subHeight) * i * 0.06f, (subHeight / 100) - i * 0.06f, 0);
            }

            Transform longNoteSubSideRTrans = longNoteSubScript.uiaSideRTrans;
            longNoteSubSideRTrans.name = "subSideR";
            // Each edge is rotated to the segment angle, placed half the note width to its side
            // and stretched vertically to the slope length bevelEdge.
            longNoteSubSideRTrans.eulerAngles = new Vector3(0, 0, angle);
            longNoteSubSideRTrans.localPosition = new Vector3(longNoteScript.longNoteWidth / 200, 0, 0);
            longNoteSubSideRTrans.localScale = new Vector3(1, bevelEdge, 1);

            Transform longNoteSubSideLTrans = longNoteSubScript.uiaSideLTrans;
            longNoteSubSideLTrans.name = "subSideL";
            longNoteSubSideLTrans.eulerAngles = new Vector3(0, 0, angle);
            longNoteSubSideLTrans.localPosition = new Vector3(longNoteScript.longNoteWidth / -200, 0, 0);
            longNoteSubSideLTrans.localScale = new Vector3(1, bevelEdge, 1);
            yield return 0;
				
            // One detail goes in per whole 54 units of height, with the remainder spread evenly.
            // subHeight 300 gives 5 details and a gap of ((300 - 270) / 5 + 54) / 100 = 0.6, so
            // the details sit at 0, 0.6, and so on up to 2.4 along the slope.
            int totalDetails = (int)(subHeight / 54);
            longNoteSubScript.AssemblePreFinish(totalDetails);
            float detailsGap = ((subHeight - totalDetails * 54) / totalDetails + 54) / 100;

            // The pause threshold is 4 / assemblerCount with integer division. One running
            // assembler places 5 details before its first pause and 6 per frame after it. With
            // five or more running, the threshold is 0 and only 2 fit per frame.
            for (int detailIndex = 0, blockCount = 0; detailIndex < totalDetails; )
            {
                //活动暂停
                if (blockCount++ > 4 / assemblerCount)
                {
                    blockCount = 0;
                    yield return 0;
                }

                Transform longNoteDetail = GetLongNoteDetail();
                longNoteDetail.parent = longNoteSubScript.Trans;
                longNoteDetail.name = "detail-" + detailIndex;
                // Rotating by 0 or 180 degrees about Y mirrors roughly half of the details at
                // random.
                longNoteDetail.eulerAngles = new Vector3(0, UnityEngine.Random.Range(0, 2) * 180, 0);
                longNoteDetail.localPosition = new Vector3((subOffsetX / subHeight) * detailIndex * detailsGap, detailIndex * detailsGap, 0);
                longNoteSubScript.AddDetail(longNoteDetail);
                detailIndex++;
            }
            // The end of this sub becomes the start of the next one.
            accumulateHeight += subHeight;
            accumulateOffsetX += subOffsetX;
            lastAngle = angle;
        }
        endTrans.gameObject.SetActive(true);
        // The end cap goes at the summed offsets without the /100 scaling used for subs, and its
        // edges take the last segment's angle.
        endTrans.localPosition = new Vector3(accumulateOffsetX, accumulateHeight, 0);

        endSideR.localPosition = new Vector3(longNoteWidth / 2, 10, 0);
        endSideR.eulerAngles = new Vector3(0, 0, lastAngle);

        endSideL.localPosition = new Vector3(-longNoteWidth / 2, 10, 0);
        endSideL.eulerAngles = new Vector3(0, 0, lastAngle);
        assemblerCount--;
    }
}
