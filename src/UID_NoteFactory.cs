/*
 * Pools and builds the scene objects for notes: plain notes, long notes, long-note segments and
 * the long and short detail pieces stacked inside each segment. NoteFactoryPrepare preallocates
 * segments and detail pieces over several frames and raises songPlayer.FinishPrepare when done.
 * Enter methods take an object from a cache or instantiate a prefab, then call its Reset; Recycle
 * methods put it back. AssembleLongNote builds a long note one segment per frame, sizing detail
 * pieces with CalcDetail. Update also polls pause, resume, restart and back-to-select input.
 */
using System.Collections;
using System.Collections.Generic;
using BMSLib;
using UnityEngine;

public class UID_NoteFactory : MonoBehaviour {

	/// <summary>
	/// The prepare loops yield once a batch exceeds this count, i.e. after every 100 objects.
	/// </summary>
	private const int PREPARE_STACK_COUNT = 99;

	public UID_SongPlayer songPlayer;

	public GameObject notePrefab = null;
	public GameObject longNotePrefab = null;
	public GameObject longNoteSubPrefab = null;
	public GameObject[] longNoteDetailLongPrefabs;
	public GameObject[] longNoteDetailShortPrefabs;

	public Sprite[] noteFaceSprites;

	private List<UID_NoteScript> noteCache = new List<UID_NoteScript>();
	private List<UID_LongNoteScript> longNoteCache = new List<UID_LongNoteScript>();


	private List<UID_LongNoteSubScript> longNoteSubCache = new List<UID_LongNoteSubScript>();
	private int longNoteSubCreatedCount = 0;

	private List<Transform> longNoteDetailLongCache = new List<Transform>();
	private int longNoteDetailLongCreatedCount = 0;

	private List<Transform> longNoteDetailShortCache = new List<Transform>();
	private int longNoteDetailShortCreatedCount = 0;

	public Transform longNoteDetailStockpile;

	internal void NoteFactoryPrepare (int noteCount, int longNoteCount, int longNoteSubCount, int longNoteDetailCount) {
		// Kept false until the coroutine has filled every cache.
		songPlayer.FinishPrepare = false;
		StartCoroutine (prepareingNotes (noteCount, longNoteCount, longNoteSubCount, longNoteDetailCount));
	}

	private IEnumerator prepareingNotes (int noteCount, int longNoteCount, int longNoteSubCount, int longNoteDetailCount)
	{
		int toilCount = 0;
		yield return new WaitForEndOfFrame ();
		UID_LongNoteSubScript[] prepareLongNoteSubScripts = new UID_LongNoteSubScript [longNoteSubCount]; 
		for (int i = 0; i < longNoteSubCount; i++) {
			if (toilCount > PREPARE_STACK_COUNT) {
				toilCount = 0;
				yield return 0;
			}
			// GetLongNoteSub may take an existing cached segment; it goes back into the cache with
			// the rest below.
			prepareLongNoteSubScripts [i] = GetLongNoteSub ();
			prepareLongNoteSubScripts [i].Trans.parent = longNoteDetailStockpile;
			prepareLongNoteSubScripts [i].gameObject.SetActive (false);
			toilCount++;
		}
		// The cache is filled only after the loop, so the loop never takes back an object it has
		// just prepared.
		longNoteSubCache.AddRange (prepareLongNoteSubScripts);
		yield return 0;

		Transform[] prepareLongNoteDetailLongTranss = new Transform[longNoteDetailCount]; 
		for (int i = 0; i < prepareLongNoteDetailLongTranss.Length; i++) {
			if (toilCount > PREPARE_STACK_COUNT) {
				toilCount = 0;
				yield return 0;
			}
			prepareLongNoteDetailLongTranss [i] = GetLongNoteDetailLong ();
			prepareLongNoteDetailLongTranss [i].parent = longNoteDetailStockpile;
			prepareLongNoteDetailLongTranss [i].gameObject.SetActive (false);
			toilCount++;
		}
		longNoteDetailLongCache.AddRange (prepareLongNoteDetailLongTranss);
		yield return 0;
		// Short pieces are a fixed 100, built in one frame without yielding.
		Transform[] prepareLongNoteDetailShortTranss = new Transform[100]; 
		for (int i = 0; i < prepareLongNoteDetailShortTranss.Length; i++) {
			prepareLongNoteDetailShortTranss [i] = GetLongNoteDetailShort ();
			prepareLongNoteDetailShortTranss [i].parent = longNoteDetailStockpile;
			prepareLongNoteDetailShortTranss [i].gameObject.SetActive (false);
		}
		longNoteDetailShortCache.AddRange (prepareLongNoteDetailShortTranss);
		songPlayer.FinishPrepare = true;
	}

	// Update is called once per frame
	void Update () {
		// While playing, Escape, Home or the jStart button pauses.
		if (songPlayer.pauseButton.enabled && songPlayer.enabled) {
			if (Input.GetKeyDown (KeyCode.Escape) || Input.GetKeyDown (KeyCode.Home) || Input.GetKeyDown (KeyCode.Home) || Input.GetButtonDown ("jStart")) {
				songPlayer.PlayPause ();
				return;
			}
		}

		// Paused means both are disabled and time is stopped; jStart or Escape resumes, jb3
		// restarts, jb2 goes back to song select.
		if (!songPlayer.pauseButton.enabled && !songPlayer.enabled && Time.timeScale == 0f)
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

	internal UID_NoteScript EnterNote (Note note)
	{
		UID_NoteScript noteScript = null;
		if (noteCache.Count > 0) {
			noteScript = noteCache [0];
			noteCache.RemoveAt (0);
		} else {
			noteScript = Instantiate (notePrefab).GetComponent<UID_NoteScript> ();
		}

		noteScript.note = note;
		noteScript.gameObject.SetActive (true);
		// Each entry gets a random face sprite.
		noteScript.noteRenderer.sprite = noteFaceSprites [UnityEngine.Random.Range (0, noteFaceSprites.Length)];

		noteScript.Reset ();
		return noteScript;
	}

	internal void RecycleNote (UID_NoteScript noteScript)
	{
		noteCache.Add (noteScript);
	}

	internal UID_LongNoteScript EnterLongNote (LongNote longNote)
	{
		UID_LongNoteScript longScript = null;
		if (longNoteCache.Count > 0) {
			longScript = longNoteCache [0];
			longNoteCache.RemoveAt (0);
		} else {
			longScript = Instantiate (longNotePrefab).GetComponent<UID_LongNoteScript> ();
		}

		longScript.longNote = longNote;
		longScript.gameObject.SetActive (true);

		longScript.Reset ();
		return longScript;
	}

	internal void AssembleLongNote (UID_LongNoteScript longNoteScript)
	{
		StartCoroutine (AssembleUIDLongNote (longNoteScript));
	}

	internal void RecycleLongNote (UID_LongNoteScript longNoteScript)
	{
		longNoteCache.Add (longNoteScript);
	}

	private UID_LongNoteSubScript GetLongNoteSub ()
	{
		UID_LongNoteSubScript longNoteSubScript = null;
		if (longNoteSubCache.Count > 0) {
			longNoteSubScript = longNoteSubCache[0];
			longNoteSubCache.RemoveAt (0);
		} else {
			longNoteSubScript = Instantiate (longNoteSubPrefab).GetComponent<UID_LongNoteSubScript> ();
		}

		return longNoteSubScript;
	}

	internal void RecycleLongNoteSub (UID_LongNoteSubScript longNoteSubScript)
	{
		longNoteSubScript.Trans.parent = longNoteDetailStockpile;
		longNoteSubCache.Add (longNoteSubScript);
	}

	private Transform GetLongNoteDetailLong ()
	{
		Transform longNoteDetailLongTrans = null;
		if (longNoteDetailLongCache.Count > 0) {
			// A random cache index mixes the prefab variants among reused pieces.
			int index = UnityEngine.Random.Range (0, longNoteDetailLongCache.Count);
			longNoteDetailLongTrans = longNoteDetailLongCache [index];
			longNoteDetailLongCache.RemoveAt (index);
		} else {
			longNoteDetailLongTrans = Instantiate (longNoteDetailLongPrefabs[UnityEngine.Random.Range(0, longNoteDetailLongPrefabs.Length)]).transform;
		}
		longNoteDetailLongTrans.gameObject.SetActive (true);
		return longNoteDetailLongTrans;
	}

	private Transform GetLongNoteDetailShort ()
	{
		Transform longNoteDetailShortTrans = null;
		if (longNoteDetailShortCache.Count > 0) {
			int index = UnityEngine.Random.Range (0, longNoteDetailShortCache.Count);
			longNoteDetailShortTrans = longNoteDetailShortCache [index];
			longNoteDetailShortCache.RemoveAt (index);
		} else {
			longNoteDetailShortTrans = Instantiate (longNoteDetailShortPrefabs[UnityEngine.Random.Range(0, longNoteDetailShortPrefabs.Length)]).transform;
		}
		longNoteDetailShortTrans.gameObject.SetActive (true);

		return longNoteDetailShortTrans;
	}

	/// <summary>
	/// The 400 threshold separates the base heights 420 and 90 that UID_LongNoteSubScript passes
	/// back.
	/// </summary>
	public void RecycleLongNoteDetail (Transform detailTrans, float detailHeight)
	{
		detailTrans.parent = longNoteDetailStockpile;
		if (detailHeight > 400f) {
			longNoteDetailLongCache.Add (detailTrans);
		} else {
			longNoteDetailShortCache.Add (detailTrans);
		}
	}

	/// <summary>
	/// Destroys only objects currently sitting in the caches.
	/// </summary>
	internal void DestoryToExit ()
	{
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


	private IEnumerator AssembleUIDLongNote (UID_LongNoteScript longNoteScript)
	{
		LongNote longNote = longNoteScript.longNote;
		Transform endTrans = longNoteScript.endAnimator.transform;
		float accumulateHeight = 0f;
		float accumulateOffsetX = 0f;
		endTrans.gameObject.SetActive (false);
		for (int subIndex = 0; subIndex < longNote.SubCount; subIndex++) {
			// Every segment uses the speed at the long note's insert time, so the segments join
			// with matching scale.
			float subHeight = longNote.SubList [subIndex].ElapsedTime * songPlayer.GetSpeedL (longNote.InsertTime);
			float subOffsetX = songPlayer.TrackX[longNote.SubList [subIndex].EndTrack] - songPlayer.TrackX[longNote.SubList [subIndex].Track];
			// 57.29578 converts radians to degrees; a segment with no track change (offset 0) gets
			// angle 0, and a sideways offset tilts it toward the end track.
			float angleZ = -57.29578f * 1f * Mathf.Atan2 ((subOffsetX/100f), subHeight);
			UID_LongNoteSubScript longNoteSubScript = GetLongNoteSub ();
			longNoteScript.longNoteSubSheaths [subIndex].longNoteSubScript = longNoteSubScript;
			longNoteSubScript.name = "longNoteSub-" + subIndex;
			longNoteSubScript.Trans.parent = longNoteScript.longNoteSubParentTrans;
			// Each segment starts at the summed height and x offset of the segments before it, so
			// they join end to end.
			longNoteSubScript.Trans.localPosition = new Vector3 (accumulateOffsetX, accumulateHeight, 0f);
			longNoteSubScript.isFirst = (subIndex == 0);
			longNoteSubScript.isLast = (subIndex == longNote.SubCount - 1);
			longNoteSubScript.longNoteSub = longNote.SubList [subIndex];
			longNoteSubScript.longNoteDisappearTime = longNoteScript.waitToDisappearTime;
			// Reset runs after longNoteSub and isFirst are assigned, because it reads both.
			longNoteSubScript.Reset ();
			longNoteSubScript.gameObject.SetActive (true);

			int longCount = 0;
			int shortCount = 0;
			float hasHeight = 0f;
			CalcDetail(subHeight, out hasHeight, out longCount, out shortCount);
			// Stretches the pieces to fill the segment exactly: height 1000 gives 930 from
			// CalcDetail, so heightScale is about 1.075.
			float heightScale = subHeight/hasHeight;
			List<Transform> detailTransList = new List<Transform>();
			Vector3 localPosition = Vector3.zero;
			Transform loopParent = longNoteSubScript.loopParentTrans;
			longNoteSubScript.longNoteLoopTrans.eulerAngles = new Vector3 (0f, 0f, angleZ);
			for (int i = 0; i < longCount; i++) {
				Transform detailTrans = GetLongNoteDetailLong ();
				detailTransList.Add (detailTrans);
				detailTrans.parent = loopParent;
				detailTrans.localPosition = localPosition;
				// The piece's share of subHeight times the segment's x offset, so the stack drifts
				// along the tilt.
				float shiftX = (420f * heightScale) / subHeight * subOffsetX;
				localPosition += new Vector3(shiftX / 10000f, 4.2f * heightScale);
				detailTrans.eulerAngles = new Vector3 (0f, 0f, angleZ);
				detailTrans.localScale = new Vector3 ((UnityEngine.Random.Range (-1, 1) == 0 ? 1 : -1) * 0.01f, heightScale, 1f);
			}
			for (int i = 0; i < shortCount; i++) {
				Transform detailTrans = GetLongNoteDetailShort ();
				detailTransList.Add (detailTrans);
				detailTrans.parent = loopParent;
				detailTrans.localPosition = localPosition;
				float shiftX = (90f * heightScale) / subHeight * subOffsetX;
				localPosition += new Vector3 (shiftX / 10000f, 0.9f * heightScale);
				detailTrans.eulerAngles = new Vector3 (0f, 0f, angleZ);
				detailTrans.localScale = new Vector3 ((UnityEngine.Random.Range (-1, 1) == 0 ? 1 : -1) * 0.01f, heightScale, 1f);
			}
			// Must precede SetUidDetail, which divides by subHeight.
			longNoteSubScript.SetSubHeight (subHeight);
			longNoteSubScript.SetUidDetail (heightScale, longCount, shortCount, detailTransList);
			accumulateHeight += subHeight;
			accumulateOffsetX += subOffsetX;
			// One segment per frame keeps the build from stalling a single frame.
			yield return 0;
		}
		// The end cap stays hidden until all segments exist, then sits at their combined end.
		endTrans.gameObject.SetActive (true);
		endTrans.localPosition = new Vector3 (accumulateOffsetX, accumulateHeight, 0f);
	}

	/// <summary>
	/// Adds a 420 piece while the remainder exceeds 330, otherwise a 90 piece, and stops once the
	/// remainder is 70 or less. For 1000: remainders 1000, 580, 160 give two long and one short,
	/// with total 930. The final remainder lies in (-90, 70]; a height of 70 or less still gets one
	/// short piece.
	/// </summary>
	private void CalcDetail (float height, out float hasHeight, out int longCount, out int shortCount)
	{
		longCount = 0;
		shortCount = 0;
		hasHeight = 0f;
		for (float remainHeight = height; remainHeight > 70f; remainHeight = height - (longCount * 420 + shortCount * 90)) {
			if (remainHeight > 330) { //330 = 420 - 90
				longCount++;
			} else {
				shortCount++;
			}
		}
		if (longCount + shortCount == 0) {
			shortCount = 1;
		}

		hasHeight = longCount * 420 + shortCount * 90;
	}
}
