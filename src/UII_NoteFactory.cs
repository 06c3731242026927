/*
 * Pools the objects that draw a chart's beat lines, notes and long notes. Each kind has a list of
 * idle objects; a prefab is instantiated only when that list is empty. A preparation coroutine
 * pre-creates long-note segments and detail pieces in batches across frames, and it clears the
 * song player's FinishPrepare flag while it runs. Note scripts take objects through the Enter
 * methods and hand them back through the Recycle methods. Each long note is built over several
 * frames by a coroutine that stacks one segment per sub-part and fills it with detail pieces,
 * while Update handles the pause-menu inputs.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using BMSLib;

public class UII_NoteFactory : MonoBehaviour {
	
	public UII_SongPlayer songPlayer;
	public GameObject beatLinePrefab;
	public GameObject notePrefab;
	public GameObject longNotePrefab;
	public GameObject longNoteSubPrefab;
	public GameObject longNoteDetailPrefab;
	/// <summary>
	/// Idle segments and detail pieces are parented here, both after preparation and when they are
	/// recycled.
	/// </summary>
	public Transform longNoteDetailStockpile;
	
	/// <summary>
	/// Every cache is taken from the front and refilled at the end, so the oldest returned object
	/// is reused first.
	/// </summary>
	private List<UII_BeatLineScript> beatLineCache = new List<UII_BeatLineScript>();
	private List<UII_NoteScript> noteCache = new List<UII_NoteScript>();
	private List<UII_LongNoteScript> longNoteCache = new List<UII_LongNoteScript>();
	private List<UII_LongNoteSubScript> longNoteSubCache = new List<UII_LongNoteSubScript>();
	private List<Transform> longNoteDetailCache = new List<Transform>();

	/// <summary>
	/// Number of AssembleUIILongNote coroutines now running; each one shrinks its per-frame batch
	/// as this grows.
	/// </summary>
	private int assemblerCount;
	private int longNoteSubCreatedCount;
	private int longNoteDetailCreatedCount;

	/// <summary>
	/// FinishPrepare stays false until prepareingNotes has filled both caches, so the song player
	/// can wait on it.
	/// </summary>
	internal void NoteFactoryPrepare(int noteCount, int longNoteCount, int longNoteSubCount, int longNoteDetailCount){
		songPlayer.FinishPrepare = false;
		StartCoroutine(prepareingNotes(noteCount, longNoteCount, longNoteSubCount, longNoteDetailCount));
	}
	private System.Collections.IEnumerator prepareingNotes(int noteCount, int longNoteCount, int longNoteSubCount, int longNoteDetailCount){
		int toilCount = 0;
		yield return new WaitForEndOfFrame();
		UII_LongNoteSubScript[] prepareLongNoteSubScripts = new UII_LongNoteSubScript[longNoteSubCount];
		for(int i = 0; i < longNoteSubCount; i++){
			// The counter carries over both loops and yields after every 100 objects, so 250
			// segments take three frames.
			if(toilCount > 99){
				toilCount = 0;
				yield return 0;
			}
			// New objects are collected in an array and added to the cache only after the loop, so
			// GetLongNoteSub cannot hand back one made earlier in the same loop.
			prepareLongNoteSubScripts[i] = GetLongNoteSub();
			prepareLongNoteSubScripts[i].Trans.parent = longNoteDetailStockpile;
			prepareLongNoteSubScripts[i].gameObject.SetActive(false);
			toilCount ++;
		}
		longNoteSubCache.AddRange(prepareLongNoteSubScripts);
		yield return 0;
		Transform[] prepareLongNoteDetailTranss = new Transform[longNoteDetailCount];
		for(int i = 0; i < longNoteDetailCount; i++){
			if(toilCount > 99){
				toilCount = 0;
				yield return 0;
			}
			// GetLongNoteDetail reactivates cached pieces, so the next lines park and hide each
			// one again.
			prepareLongNoteDetailTranss[i] = GetLongNoteDetail();
			prepareLongNoteDetailTranss[i].transform.parent = longNoteDetailStockpile;
			prepareLongNoteDetailTranss[i].gameObject.SetActive(false);
			toilCount ++;
		}
		longNoteDetailCache.AddRange(prepareLongNoteDetailTranss);
		// Set only after both loops have finished.
		songPlayer.FinishPrepare = true;
	}

	private void Update ()
	{
		// The pause keys work only while the game is running; the menu keys work only when both
		// the player and the pause button are disabled and time is stopped.
		if (songPlayer.pauseButton.enabled && songPlayer.enabled) {
			if (Input.GetKeyDown (KeyCode.Escape) || Input.GetKeyDown (KeyCode.Home) || Input.GetButtonDown ("jStart"))
				songPlayer.PlayPause ();
		} else if (!songPlayer.pauseButton.enabled && !songPlayer.enabled && Time.timeScale == 0f) {
			if (Input.GetButtonDown ("jStart") || Input.GetKeyDown (KeyCode.Escape))
				songPlayer.PlayResume ();
			else if (Input.GetButtonDown ("jb3"))
				songPlayer.Restart ();
			else if (Input.GetButtonDown ("jb2"))
				songPlayer.BackToSelectScene ();
		}
	}

	/// <summary>
	/// Reuses the oldest idle beat line or makes a new one. Its data is assigned before Reset so
	/// Reset can read it.
	/// </summary>
	public void EnterBeatLine(BeatLine beatLine){
		UII_BeatLineScript beatLineScript = null;
		if(beatLineCache.Count > 0){
			beatLineScript = beatLineCache[0];
			beatLineCache.RemoveAt(0);
		}else{
			beatLineScript = Instantiate(beatLinePrefab).GetComponent<UII_BeatLineScript>();
		}
		beatLineScript.beatLine = beatLine;
		beatLineScript.gameObject.SetActive(true);
		beatLineScript.Reset();
	}
	/// <summary>
	/// Only stores the script; the caller is responsible for deactivating it.
	/// </summary>
	public void RecycleBeatLine(UII_BeatLineScript beatLineScript){
		beatLineCache.Add(beatLineScript);
	}

	internal UII_NoteScript EnterNote(Note note){
		UII_NoteScript noteScript = null;
		if (noteCache.Count > 0) {
			noteScript = noteCache[0];
			noteCache.RemoveAt(0);
		} else {
			noteScript = Instantiate(notePrefab).GetComponent<UII_NoteScript>();
		}
		noteScript.note  = note;
		noteScript.gameObject.SetActive(true);
		noteScript.Reset();
		return noteScript;
	}
	/// <summary>
	/// Only stores the script; deactivation is up to the caller, as UII_NoteScript.Recycle does.
	/// </summary>
	internal void RecycleNote(UII_NoteScript noteScript){
		noteCache.Add(noteScript);
	}

	internal UII_LongNoteScript EnterLongNote(LongNote longNote){
		UII_LongNoteScript longNoteScript = null;
		if (longNoteCache.Count > 0) {
			longNoteScript = longNoteCache[0];
			longNoteCache.RemoveAt(0);
		} else {
			longNoteScript = Instantiate(longNotePrefab).GetComponent<UII_LongNoteScript>();
		}
		longNoteScript.longNote  = longNote;
		longNoteScript.gameObject.SetActive(true);
		longNoteScript.Reset();
		// The long note is returned active before its segments exist; they appear over the
		// following frames.
		StartCoroutine(AssembleUIILongNote(longNoteScript));
		return longNoteScript;
	}
	internal void RecycleLongNote(UII_LongNoteScript longNoteScript){
		longNoteCache.Add(longNoteScript);
	}

	/// <summary>
	/// Returns the object in whatever active state it has; callers activate or hide it themselves.
	/// </summary>
	private UII_LongNoteSubScript GetLongNoteSub(){
		UII_LongNoteSubScript longNoteSubScript = null;
		if (longNoteSubCache.Count > 0) {
			longNoteSubScript = longNoteSubCache[0];
			longNoteSubCache.RemoveAt(0);
		} else {
			longNoteSubScript = Instantiate(longNoteSubPrefab).GetComponent<UII_LongNoteSubScript>();
		}
		return longNoteSubScript;
	}

	/// <summary>
	/// Reparenting moves the segment out of its long note's hierarchy; it is not deactivated here.
	/// </summary>
	internal void RecycleLongNoteSub(UII_LongNoteSubScript longNoteSubScript){
		longNoteSubScript.Trans.parent = longNoteDetailStockpile;
		longNoteSubCache.Add(longNoteSubScript);
	}
	
	private Transform GetLongNoteDetail(){
		Transform longNoteDetail = null;
		if (longNoteDetailCache.Count > 0) {
			longNoteDetail = longNoteDetailCache[0];
			longNoteDetailCache.RemoveAt(0);
			// Cached pieces are reactivated; new instances keep the prefab's active state.
			longNoteDetail.gameObject.SetActive(true);
		} else {
			longNoteDetail = Instantiate(longNoteDetailPrefab).transform;
		}
		return longNoteDetail;
	}
	public void RecycleLongNoteDetail(Transform longNoteDetail){
		longNoteDetail.transform.parent = longNoteDetailStockpile;
		longNoteDetailCache.Add(longNoteDetail);
	}

	/// <summary>
	/// Destroys only the objects now sitting in the note, long note, segment and detail caches.
	/// </summary>
	internal void DestoryToExit(){
		for(int i = 0; i < noteCache.Count; i ++){
			Destroy(noteCache[i].gameObject);
		}
		for(int i = 0; i < longNoteCache.Count; i ++){
			Destroy(longNoteCache[i].gameObject);
		}
		for(int i = 0; i < longNoteSubCache.Count; i ++){
			Destroy(longNoteSubCache[i].gameObject);
		}
		for(int i = 0; i < longNoteDetailCache.Count; i ++){
			Destroy(longNoteDetailCache[i].gameObject);
		}
	}

	/// <summary>
	/// Lays segments end to end. Each one starts where the previous one ended, is tilted toward its
	/// end track, and is tiled with detail pieces. The end cap is placed after the last segment.
	/// </summary>
	private System.Collections.IEnumerator AssembleUIILongNote(UII_LongNoteScript longNoteScript){
		assemblerCount ++;
		LongNote longNote = longNoteScript.longNote;
		Transform endTrans = longNoteScript.endAnimator.transform;
		float accumulateHeight = 0f;
		float accumulateOffsetX = 0f;
		for (int subIndex = 0; subIndex < longNote.SubCount; subIndex ++) {
			
			// Every segment uses the scroll speed at the long note's insert time, not at its own
			// start.
			float subHeight = longNote.SubList [subIndex].ElapsedTime * songPlayer.GetSpeedL (longNote.InsertTime);
            float subOffsetX = songPlayer.TrackX [longNote.SubList [subIndex].EndTrack] - songPlayer.TrackX [longNote.SubList [subIndex].Track];

            // Converts the radian angle to degrees. The x offset is scaled by 1/100 against the
            // height: an offset of 100 and a height of 1 give atan2(1, 1), so angleZ is -45.
            float angleZ = -1 * 57.29578f * Mathf.Atan2(subOffsetX / 100, subHeight);
            
			UII_LongNoteSubScript longNoteSubScript = GetLongNoteSub();
            longNoteScript.longNoteSubSheaths[subIndex].longNoteSubScript = longNoteSubScript;
            longNoteSubScript.name = "longNoteSub-" + subIndex;
			longNoteSubScript.Trans.parent = longNoteScript.longNoteSubParentTrans;
			longNoteSubScript.Trans.localPosition = new Vector3 (accumulateOffsetX, accumulateHeight, 0f);
			longNoteSubScript.isFirst = subIndex == 0;
			longNoteSubScript.isLast = subIndex == longNote.SubCount - 1;
			longNoteSubScript.longNoteSub = longNote.SubList[subIndex];
			longNoteSubScript.SetSubHeight(subHeight);
			longNoteSubScript.longNoteDisappearTime = longNoteScript.waitToDisappearTime;
			longNoteSubScript.Reset();
			longNoteSubScript.gameObject.SetActive(true);
			longNoteSubScript.longNoteLoopTrans.localPosition = Vector3.zero;
			longNoteSubScript.longNoteLoopTrans.eulerAngles = new Vector3(0f, 0f, angleZ);
			longNoteSubScript.longNoteLoopTrans.localScale = new Vector3(longNoteSubScript.longNoteLoopTrans.localScale.x, subHeight, 1f);

			float detailWidth = 41f;
			// Pieces have a nominal width of 41, and the remainder is shared out. For a height of
			// 100 there are 2 pieces, the remainder 18 adds 9 to each, and the width becomes 50.
			int totalDetails = (int)(subHeight / detailWidth);
			longNoteSubScript.AssemblePreFinish(totalDetails);
			detailWidth += (subHeight - totalDetails * detailWidth) / totalDetails;
			int blockCount = 0;
			for (int detailIndex = 0; detailIndex < totalDetails; detailIndex ++) {
				// 4 / assemblerCount is integer division. With one assembler about five pieces are
				// made per frame; with five or more running the limit is 0, so it yields every
				// other piece.
				if(blockCount ++ > 4 / assemblerCount){
					blockCount = 0;
					yield return 0;
				}
				Transform longNoteDetail = GetLongNoteDetail();
				// Every other piece is mirrored vertically. Each piece is stretched by the ratio
				// of the adjusted width to 41.
				float detailScaleY = (detailIndex % 2 == 0 ? 1 : -1) * (detailWidth / 41f);
				longNoteDetail.localScale = new Vector3(longNoteDetail.localScale.x, detailScaleY * 50f, longNoteDetail.localScale.z);
				longNoteDetail.parent = longNoteSubScript.detailParentTrans;
				longNoteDetail.eulerAngles = new Vector3 (0f, 0f, angleZ);
                longNoteDetail.name = "detail-" + detailIndex;
                // Odd indices add one, so indices 0, 1, 2, 3 map to steps 0, 2, 2, 4. With width
                // 50, y is 0, 1.0, 1.0, 2.0, so each odd piece shares its spot with the next,
                // mirrored one.
                float detailX = subOffsetX / subHeight * detailWidth / 10000 * (detailIndex + (detailIndex % 2 == 0 ? 0 : 1)); ;
                float detailY = detailWidth / 100 * (detailIndex + (detailIndex % 2 == 0 ? 0 : 1));
                longNoteDetail.localPosition = new Vector3(detailX, detailY, 0f);
				longNoteSubScript.AddDetail(longNoteDetail);
			}
			accumulateHeight += subHeight;
			accumulateOffsetX += subOffsetX;
			// Each finished segment also costs one frame.
			yield return 0;
		}
		endTrans.gameObject.SetActive(true);
		endTrans.localPosition = new Vector3(accumulateOffsetX, accumulateHeight, 0f);
		// Decremented only after the end cap is placed, which lets other assemblers batch more.
		assemblerCount --;
	}
}
