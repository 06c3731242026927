/*
 * Pools and builds the visual objects of a chart: beat lines, notes, long notes, long-note
 * segments and the long and short detail pieces that fill each segment. NoteFactoryPrepare fills
 * the segment and detail pools over several frames and sets PrepareFinish when done. The Enter
 * methods take an object from a pool or instantiate a prefab, attach the chart data and call
 * Reset, and the Recycle methods put objects back. EnterLongNote also starts a coroutine that lays
 * out one segment per frame along the tracks and tiles it with detail pieces.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using BMSLib;

public class UIH_NoteFactory : MonoBehaviour
{
	public UIH_SongPlayer songPlayer;
	public GameObject beatLinePrefab;
	public GameObject notePrefab;
	public GameObject longNotePrefab;
	public GameObject longNoteSubPrefab;
	public GameObject[] longNoteDetailPrefabs;
	List<UIH_BeatLineScript> beatLineCache = new List<UIH_BeatLineScript>();
	List<UIH_NoteScript> noteCache = new List<UIH_NoteScript>();
	List<UIH_LongNoteScript> longNoteCache = new List<UIH_LongNoteScript>();
	List<UIH_LongNoteSubScript> longNoteSubCache = new List<UIH_LongNoteSubScript> ();
	List<Transform> longNoteDetailLongCache = new List<Transform> ();
	List<Transform> longNoteDetailShortCache = new List<Transform> ();
	public Camera[] maskCameras;
	/// <summary>
	/// Index of the next mask camera to hand out; long notes take cameras in turn.
	/// </summary>
	int maskCameraIndex = 0;
	public Transform longNoteDetailStockpile;
	int longNoteSubCreatedCount = 0;
	int longNoteDetailCreatedCount = 0;
	internal bool PrepareFinish { get; private set;}
	public Transform trackUpTrans;
	internal void NoteFactoryPrepare(int noteCount, int longNoteCount, int longNoteSubCount, int longNoteDetailCount)
	{
		PrepareFinish = false;
		StartCoroutine (prepareingNotes(noteCount, longNoteCount, longNoteSubCount, longNoteDetailCount));
	}
	/// <summary>
	/// Works in batches of 100 items, yielding a frame between batches so preparation is spread
	/// out; toilCount carries over between the three loops. The array is reused for short pieces
	/// after AddRange has copied the long ones into their pool.
	/// </summary>
	IEnumerator prepareingNotes (int noteCount, int longNoteCount, int longNoteSubCount, int longNoteDetailCount)
	{
		int toilCount = 0;
		yield return new WaitForEndOfFrame ();

		// longNoteSub
		UIH_LongNoteSubScript[] prepareLongNoteSubScripts = new UIH_LongNoteSubScript[longNoteSubCount];
		for (int i = 0; i < longNoteSubCount; i++) {
			if (toilCount > 99) {
				toilCount = 0;
				yield return null;
			}
			prepareLongNoteSubScripts[i] = GetLongNoteSub ();
			// Pre-made objects are parked under the stockpile and deactivated until a long note
			// needs them.
			prepareLongNoteSubScripts[i].Trans.parent = longNoteDetailStockpile;
			prepareLongNoteSubScripts[i].gameObject.SetActive (false);
			toilCount++;
		}
		longNoteSubCache.AddRange (prepareLongNoteSubScripts);
		yield return null;

		// longNoteDetail
		Transform[] prepareLongNoteDetailTranss = new Transform[longNoteDetailCount];
		for (int i = 0; i < longNoteDetailCount; i++) {
			if (toilCount > 99) {
				toilCount = 0;
				yield return null;
			}
			prepareLongNoteDetailTranss[i] = GetLongNoteDetailLong ();
			prepareLongNoteDetailTranss[i].parent = longNoteDetailStockpile;
			prepareLongNoteDetailTranss[i].gameObject.SetActive (false);
			toilCount++;
		}
		longNoteDetailLongCache.AddRange (prepareLongNoteDetailTranss);
		yield return null;
		for (int i = 0; i < longNoteDetailCount; i++) {
			if (toilCount > 99) {
				toilCount = 0;
				yield return null;
			}
			prepareLongNoteDetailTranss[i] = GetLongNoteDetailShort ();
			prepareLongNoteDetailTranss[i].parent = longNoteDetailStockpile;
			prepareLongNoteDetailTranss[i].gameObject.SetActive (false);
			toilCount++;
		}
		longNoteDetailShortCache.AddRange (prepareLongNoteDetailTranss);
		PrepareFinish = true;
	}
	// Update is called once per frame
	void Update ()
	{
		// pause
		if (songPlayer.pauseButton.enabled && songPlayer.enabled) {
			// While playing, Escape, Home or the jStart button pauses.
			if (Input.GetKeyDown (KeyCode.Escape) || Input.GetKeyDown (KeyCode.Home) || Input.GetButtonDown ("jStart")) {
				songPlayer.PlayPause ();
				return;
			}
		} else if (!songPlayer.pauseButton.enabled && !songPlayer.enabled && Time.timeScale == 0) {
			// This branch is the paused state, with player and pause button disabled and timeScale
			// 0: jStart or Escape resumes, jb3 restarts and jb2 returns to song select.
			if (Input.GetButtonDown ("jStart") || Input.GetKeyDown (KeyCode.Escape)) {
				songPlayer.PlayResume ();
				return;
			} else if (Input.GetButtonDown ("jb3")) {
				songPlayer.Restart ();
				return;
			} else if (Input.GetButtonDown ("jb2")) {
				songPlayer.BackToSelectScene ();
				return;
			}
		}
	}

	public void EnterBeatLine(BeatLine beatLine)
	{
		UIH_BeatLineScript beatLineScript = null;
		// Takes the oldest pooled line; RecycleBeatLine only adds it back to the list and does not
		// deactivate it.
		if (beatLineCache.Count > 0) {
			beatLineScript = beatLineCache[0];
			beatLineCache.RemoveAt (0);
		} else {
			beatLineScript = Instantiate (beatLinePrefab).GetComponent<UIH_BeatLineScript> ();
		}
		beatLineScript.beatLine = beatLine;
		beatLineScript.gameObject.SetActive (true);
		beatLineScript.Reset ();
	}
	public void RecycleBeatLine (UIH_BeatLineScript beatLineScript)
	{
		beatLineCache.Add(beatLineScript);
	}
	internal UIH_NoteScript EnterNote(Note note)
	{
		UIH_NoteScript noteScript = null;
		if (noteCache.Count > 0) {
			noteScript = noteCache [0];
			noteCache.RemoveAt (0);
		} else {
			noteScript = Instantiate (notePrefab).GetComponent<UIH_NoteScript> ();
		}
		// Data is attached before activation and Reset so that Reset works on the new note.
		noteScript.note = note;
		noteScript.gameObject.SetActive (true);
		noteScript.Reset ();
		return noteScript;
	}
	internal void RecycleNote(UIH_NoteScript noteScript)
	{
		noteCache.Add (noteScript);
	}
	internal UIH_LongNoteScript EnterLongNote(LongNote longNote)
	{
		UIH_LongNoteScript longNoteScript = null;
		if (longNoteCache.Count > 0) {
			longNoteScript = longNoteCache [0];
			longNoteCache.RemoveAt (0);
		} else {
			longNoteScript = Instantiate (longNotePrefab).GetComponent<UIH_LongNoteScript> ();
		}
		longNoteScript.longNote = longNote;
		longNoteScript.gameObject.SetActive (true);
		longNoteScript.Reset ();
		// Segments are laid out by a coroutine, so they appear over the following frames rather
		// than by the time this returns.
		StartCoroutine (AssembleUIHLongNote (longNoteScript));
		return longNoteScript;
	}
	internal void RecycleLongNote(UIH_LongNoteScript longNoteScript)
	{
		longNoteCache.Add (longNoteScript);
	}

	UIH_LongNoteSubScript GetLongNoteSub()
	{
		UIH_LongNoteSubScript longNoteSubScript = null;
		if (longNoteSubCache.Count > 0) {
			longNoteSubScript = longNoteSubCache [0];
			longNoteSubCache.RemoveAt (0);
		} else {
			longNoteSubScript = Instantiate (longNoteSubPrefab).GetComponent<UIH_LongNoteSubScript> ();
		}
		return longNoteSubScript;
	}
	internal void RecycleLongNoteSub(UIH_LongNoteSubScript longNoteSubScript)
	{
		// Only reparents and pools it; the segment deactivates itself in its own Recycle.
		longNoteSubScript.Trans.parent = longNoteDetailStockpile;
		longNoteSubCache.Add (longNoteSubScript);
	}
	internal void RecycleMaskCamera(Camera maskCamera)
	{
		// Puts the camera's near clip plane back to a fixed value.
		maskCamera.nearClipPlane = 603;  
	}
	Transform GetLongNoteDetailLong()
	{
		Transform longNoteDetailTrans = null;
		if (longNoteDetailLongCache.Count > 0) {
			// Pieces come from a random pool slot and are activated here, since pooled pieces are
			// kept inactive; new ones come from the first prefab, short ones from the second.
			int index = Random.Range (0, longNoteDetailLongCache.Count);
			longNoteDetailTrans = longNoteDetailLongCache [index];
			longNoteDetailLongCache.RemoveAt (index);
			longNoteDetailTrans.gameObject.SetActive (true);
		} else {
			longNoteDetailTrans = Instantiate (longNoteDetailPrefabs[0]).transform;
		}
		return longNoteDetailTrans;
	}
	Transform GetLongNoteDetailShort()
	{
		Transform longNoteDetailTrans = null;
		if (longNoteDetailShortCache.Count > 0) {
			int index = Random.Range (0, longNoteDetailShortCache.Count);
			longNoteDetailTrans = longNoteDetailShortCache [index];
			longNoteDetailShortCache.RemoveAt (index);
			longNoteDetailTrans.gameObject.SetActive (true);
		} else {
			longNoteDetailTrans = Instantiate (longNoteDetailPrefabs[1]).transform;
		}
		return longNoteDetailTrans;
	}
	public void RecycleLongNoteDetailLong(List<Transform> longNoteDetailList)
	{
		for (int i = 0; i < longNoteDetailList.Count; i++) {
			longNoteDetailList [i].parent = longNoteDetailStockpile;
			// Layer 0 undoes the mask layer that a knocked segment put on the piece.
			longNoteDetailList [i].gameObject.layer = 0;
		}
		longNoteDetailLongCache.AddRange (longNoteDetailList);
	}
	public void RecycleLongNoteDetailShort(List<Transform> longNoteDetailList)
	{
		for (int i = 0; i < longNoteDetailList.Count; i++) {
			longNoteDetailList [i].parent = longNoteDetailStockpile;
			longNoteDetailList [i].gameObject.layer = 0;
		}
		longNoteDetailShortCache.AddRange (longNoteDetailList);
	}


	/// <summary>
	/// Destroys only objects currently in the pools, not those still out on screen.
	/// </summary>
	internal void DestoryToExit()
	{
		for (int i = 0; i < beatLineCache.Count; i++) {
			Destroy (beatLineCache [i].gameObject);
		}
		for (int i = 0; i < noteCache.Count; i++) {
			Destroy (noteCache [i].gameObject);
		}
		for (int i = 0; i < longNoteCache.Count; i++) {
			Destroy (longNoteCache [i].gameObject);
		}
		for (int i = 0; i < longNoteSubCache.Count; i++) {
			Destroy (longNoteSubCache [i].gameObject);
		}
		for (int i = 0; i < longNoteDetailLongCache.Count; i++) {
			Destroy (longNoteDetailLongCache [i].gameObject);
		}
		for (int i = 0; i < longNoteDetailShortCache.Count; i++) {
			Destroy (longNoteDetailShortCache [i].gameObject);
		}

	}

	IEnumerator AssembleUIHLongNote(UIH_LongNoteScript longNoteScript)
	{
		BMSLib.LongNote longNote = longNoteScript.longNote;
		Transform endTrans = longNoteScript.endAnimator.transform;
		// Each long note takes the next camera in turn, e.g. with 3 cameras notes get 0, 1, 2, 0;
		// its segments use layer index plus 10.
		int cameraIndex = maskCameraIndex;
		maskCameraIndex = (maskCameraIndex + 1) % maskCameras.Length;
		longNoteScript.maskCamera = maskCameras [cameraIndex];

		float accumulateHeight = 0;
		float accumulateOffsetX = 0;

		endTrans.gameObject.SetActive (false);
		for (int subIndex = 0;subIndex < longNote.SubCount;subIndex++) {
			// calculate
			var subHeight = longNote.SubList[subIndex].ElapsedTime* songPlayer.GetSpeedL(longNote.InsertTime);
			// Height is the segment's duration times the scroll speed at the note's insert time,
			// and the x offset is the distance between its start and end tracks; the negated atan2
			// angle leans the pieces from start toward end track.
			var subOffsetX = songPlayer.TrackX [longNote.SubList [subIndex].EndTrack] - songPlayer.TrackX [longNote.SubList [subIndex].Track];
			var angleZ = -1 * Mathf.Atan2(subOffsetX/100,subHeight) * Mathf.Rad2Deg;

			// seed
			UIH_LongNoteSubScript longNoteSubScript = GetLongNoteSub ();
			longNoteScript.longNoteSubSheaths [subIndex].longNoteSubScript = longNoteSubScript;
			longNoteSubScript.name = "longNoteSub-" + subIndex;
			longNoteSubScript.Trans.parent = longNoteScript.longNoteSubParentTrans;
			// Each segment starts where the previous one ended, because the offsets are summed at
			// the bottom of the loop.
			longNoteSubScript.Trans.localPosition = new Vector3 (accumulateOffsetX, accumulateHeight, 0);
			longNoteSubScript.isFirst = subIndex == 0;
			longNoteSubScript.isLast = subIndex == longNote.SubCount - 1;
			longNoteSubScript.longNoteSub = longNote.SubList[subIndex];
			longNoteSubScript.longNoteDisappearTime = longNoteScript.waitToDisappearTime;
			longNoteSubScript.maskLayer = cameraIndex + 10;
			// Reset comes after longNoteSub and the disappear time are set, because it computes
			// the recycle time from them.
			longNoteSubScript.Reset ();
			longNoteSubScript.gameObject.SetActive (true);

			// set detail
			int longCount = 0;
			int shortCount = 0;
			float hasHeight = 0;
			// Tiles the segment with whole pieces, then stretches each by heightScale so together
			// they cover exactly subHeight.
			CalcDetail (subHeight, out hasHeight, out longCount, out shortCount);
			var heightScale = subHeight / hasHeight;
			List<Transform> detailTransList = new List<Transform> ();
			Vector3 localPosition = Vector3.zero;
			for (int i = 0; i < longCount; i++) {
				Transform detailTrans = GetLongNoteDetailLong ();
				detailTransList.Add (detailTrans);
				detailTrans.parent = longNoteSubScript.detailParentTrans;
				detailTrans.localPosition = localPosition;
				float holeOffsetX = (886f * heightScale) / subHeight * subOffsetX;
				// Each long piece moves the next one up by 8.86 times heightScale and sideways in
				// proportion to the height it covers, so the pieces follow the slant.
				localPosition += new Vector3 (holeOffsetX/10000, 8.86f * heightScale, 0);
				detailTrans.eulerAngles = new Vector3 (0, 0, angleZ);
				// Random.Range(-1, 1) returns -1 or 0, so about half the pieces are mirrored
				// horizontally.
				detailTrans.localScale = new Vector3 ((Random.Range (-1, 1) == 0 ? 1 : -1) * 0.0084f, heightScale, 1);
				longNoteSubScript.SetLongDetail (detailTrans);
			}
			for (int i = 0; i < shortCount; i++) {
				Transform detailTrans = GetLongNoteDetailShort ();
				detailTransList.Add (detailTrans);
				detailTrans.parent = longNoteSubScript.detailParentTrans;
				detailTrans.localPosition = localPosition;
				float holeOffsetX = (148f * heightScale) / subHeight * subOffsetX;
				localPosition += new Vector3 (holeOffsetX/10000, 1.48f * heightScale, 0);
				detailTrans.eulerAngles = new Vector3 (0, 0, angleZ);
				detailTrans.localScale = new Vector3 ((Random.Range (-1, 1) == 0 ? 1 : -1) * 0.0084f, heightScale, 1);
				longNoteSubScript.SetShortDetail (detailTrans);
			}

			accumulateHeight += subHeight;
			accumulateOffsetX += subOffsetX;

			// Lays out one segment per frame.
			yield return 0;
		}
		// The end marker stays hidden until every segment is placed, then sits at the summed end
		// offset.
		endTrans.gameObject.SetActive (true);
		endTrans.localPosition = new Vector3 (accumulateOffsetX, accumulateHeight, 0);
	}
	/// <summary>
	/// Counts 886-high long pieces while more than 886 remains, then 148-high short ones while more
	/// than 148 remains, with at least one piece. For height 2000: long 1 (2000 left), long 2 (1114
	/// left), short 1 (228 left), stop at 80; hasHeight is 1920, so heightScale is about 1.04. For
	/// height 100 the loop never runs and one short piece gives hasHeight 148.
	/// </summary>
	void CalcDetail(float height, out float hasHeight, out int longCount, out int shortCount)
	{
		longCount = 0;
		shortCount = 0;
		hasHeight = 0;
		for (float remainHeight = height; remainHeight > 148f; remainHeight = height - (longCount * 886 + shortCount * 148)) {
			if (remainHeight > 886f) {
				longCount++;
			} else {
				shortCount++;
			}
		}
		if(longCount+shortCount == 0)
			shortCount = 1;
		hasHeight = longCount * 886 + shortCount * 148;
	}
}
