/*
 * Pools beat lines, notes, long notes and long-note segments: each Enter or Get takes the front
 * cached instance or instantiates the prefab, and each Recycle adds one back. NoteFactoryPrepare
 * builds segments in a coroutine and clears songPlayer.FinishPrepare until it is done.
 * AssembleLongNote builds a long note's segments one at a time as each nears the view, stacking
 * them end to end. Update maps pause, resume, restart and back inputs to the song player.
 */
using UnityEngine;

using System.Collections;
using System.Collections.Generic;

using BMSLib;

public class UIG_NoteFactory : MonoBehaviour
{
	public UIG_SongPlayer songPlayer;

	public GameObject beatLinePrefab;
	public GameObject notePrefab;
	public GameObject longNotePrefab;
	public GameObject longNoteSubPrefab;
	public Transform longNoteDetailStockpile;
	int longNoteSubCreatedCount;
	int longNoteDetailCreatedCount;

	List<UIG_BeatLineScript> beatLineCache = new List<UIG_BeatLineScript> ();
	List<UIG_NoteScript> noteCache = new List<UIG_NoteScript> ();
	List<UIG_LongNoteScript> longNoteCache = new List<UIG_LongNoteScript> ();
	List<UIG_LongNoteSubScript> longNoteSubCache = new List<UIG_LongNoteSubScript> ();

	internal void NoteFactoryPrepare (int noteCount, int longNoteCount, int longNoteSubCount) {
		songPlayer.FinishPrepare = false;

		StartCoroutine (prepareingNotes (noteCount, longNoteCount, longNoteSubCount));
	}

	IEnumerator prepareingNotes (int noteCount, int longNoteCount, int longNoteSubCount) {
		var toilCount = 0;

		yield return new WaitForEndOfFrame ();

		var prepareLongNoteSubScripts = new UIG_LongNoteSubScript[longNoteSubCount];
		// Yields a frame after every 100 creations to spread instantiation across frames.
		for (int index = 0; index < longNoteSubCount; index++, toilCount++) {
			if (toilCount > 99) {
				toilCount = 0;
				yield return 0;
			}

			// Cached segments are drawn out first, so any already pooled return to the cache with
			// the new ones through AddRange.
			prepareLongNoteSubScripts [index] = GetLongNoteSub ();
			prepareLongNoteSubScripts [index].Trans.parent = longNoteDetailStockpile;
			prepareLongNoteSubScripts [index].gameObject.SetActive (false);
		}
		longNoteSubCache.AddRange (prepareLongNoteSubScripts);

		yield return 0;
		songPlayer.FinishPrepare = true;
	}

	void Update () {
		// While playing with the pause button enabled, Escape, Home or start pauses. While paused
		// (both disabled and time stopped), start or Escape resumes, jb3 restarts and jb2 goes
		// back to song select.
		if ((songPlayer.pauseButton.enabled && songPlayer.enabled)) {
			if (Input.GetKeyDown (KeyCode.Escape) || Input.GetKeyDown (KeyCode.Home) || Input.GetButtonDown ("jStart")) {
				songPlayer.PlayPause ();
			}
		} else if (!songPlayer.pauseButton.enabled && !songPlayer.enabled && Time.timeScale == 0f) {
			if (Input.GetButtonDown ("jStart") || Input.GetKeyDown (KeyCode.Escape)) {
				songPlayer.PlayResume ();
			} else if (Input.GetButtonDown ("jb3")) {
				songPlayer.Restart ();
			} else if (Input.GetButtonDown ("jb2")) {
				songPlayer.BackToSelectScene ();
			}
		}
	}

	public void EnterBeatLine (BeatLine beatLine) {
		UIG_BeatLineScript beatLineScript = null;

		// Takes from the front of the cache; the data is set and the object activated before Reset
		// runs.
		if (beatLineCache.Count > 0) {
			beatLineScript = beatLineCache [0];
			beatLineCache.RemoveAt (0);
		} else {
			beatLineScript = Instantiate (beatLinePrefab).GetComponent<UIG_BeatLineScript> ();
		}

		beatLineScript.beatLine = beatLine;
		beatLineScript.gameObject.SetActive (true);
		beatLineScript.Reset ();
	}

	public void RecycleBeatLine (UIG_BeatLineScript beatLineScript) {
		// Only adds to the cache and does not deactivate the object.
		beatLineCache.Add (beatLineScript);
	}

	internal UIG_NoteScript EnterNote (Note note) {
		UIG_NoteScript noteScript = null;

		if (noteCache.Count > 0) {
			noteScript = noteCache [0];
			noteCache.RemoveAt (0);
		} else {
			noteScript = Instantiate (notePrefab).GetComponent<UIG_NoteScript> ();
		}

		noteScript.note = note;
		noteScript.gameObject.SetActive (true);
		noteScript.Reset ();

		return noteScript;
	}

	internal void RecycleNote (UIG_NoteScript noteScript) {
		noteCache.Add (noteScript);
	}

	internal UIG_LongNoteScript EnterLongNote (LongNote longNote) {
		UIG_LongNoteScript longNoteScript = null;

		if (longNoteCache.Count > 0) {
			longNoteScript = longNoteCache [0];
			longNoteCache.RemoveAt (0);
		} else {
			longNoteScript = Instantiate (longNotePrefab).GetComponent<UIG_LongNoteScript> ();
		}

		longNoteScript.longNote = longNote;
		longNoteScript.gameObject.SetActive (true);
		longNoteScript.Reset ();

		return longNoteScript;
	}

	internal void AssembleLongNote (UIG_LongNoteScript longNoteScript) {
		StartCoroutine (AssembleUIGLongNote (longNoteScript));
	}

	internal void RecycleLongNote (UIG_LongNoteScript longNoteScript) {
		longNoteCache.Add (longNoteScript);
	}

	/// <summary>
	/// Returns a segment without data or activation; callers set both.
	/// </summary>
	UIG_LongNoteSubScript GetLongNoteSub () {
		UIG_LongNoteSubScript longNoteSubScript = null;

		if (longNoteSubCache.Count > 0) {
			longNoteSubScript = longNoteSubCache [0];
			longNoteSubCache.RemoveAt (0);
		} else {
			longNoteSubScript = Instantiate (longNoteSubPrefab).GetComponent<UIG_LongNoteSubScript> ();
		}

		return longNoteSubScript;
	}

	internal void RecycleLongNoteSub (UIG_LongNoteSubScript longNoteSubScript) {
		// Moves the segment out of the long note's hierarchy, back under the stockpile.
		longNoteSubScript.Trans.parent = longNoteDetailStockpile;

		longNoteSubCache.Add (longNoteSubScript);
	}

	internal void DestoryToExit () {
		// Destroys the objects now held in the note, long-note and segment caches.
		for (int index = 0; index < noteCache.Count; index++) {
			Destroy (noteCache [index].gameObject);
		}

		for (int index = 0; index < longNoteCache.Count; index++) {
			Destroy (longNoteCache [index].gameObject);
		}

		for (int index = 0; index < longNoteSubCache.Count; index++) {
			Destroy (longNoteSubCache [index].gameObject);
		}
	}

	IEnumerator AssembleUIGLongNote (UIG_LongNoteScript longNoteScript) {
		LongNote longNote = longNoteScript.longNote;

		Transform endTrans = longNoteScript.endAnimator.transform;

		float accumulateHeight = 0f;
		float accumulateOffsetX = 0f;

		for (var subIndex = 0; subIndex < longNote.SubCount; subIndex++) {
			// Waits frame by frame until GetDistance for the segment's insert time is 10000 or
			// less.
			while (songPlayer.GetDistance (longNoteScript.longNoteSubSheaths [subIndex].InsertTime) > 10000f) {
				yield return 0;
			}

			// Height is the elapsed time times the speed at the long note's start, so every
			// segment uses one speed.
			var subHeight = longNote.SubList [subIndex].ElapsedTime * songPlayer.GetSpeedL (longNote.InsertTime);
			var subOffsetX = songPlayer.TrackX [longNote.SubList [subIndex].EndTrack] - songPlayer.TrackX [longNote.SubList [subIndex].Track];
			// Tilts toward the end track: for example, offset 100 over height 1 gives atan2(1, 1)
			// = 45 degrees, negated to -45.
			var angleZ = -1f * Mathf.Atan2 (subOffsetX / 100f, subHeight) * Mathf.Rad2Deg;

			var longNoteSubScript = GetLongNoteSub ();

			longNoteScript.longNoteSubSheaths [subIndex].longNoteSubScript = longNoteSubScript;

			longNoteSubScript.name = "longNoteSub-" + subIndex;
			longNoteSubScript.Trans.parent = longNoteScript.longNoteSubParentTrans;
			// Each segment starts at the summed offset and height of the segments before it.
			longNoteSubScript.Trans.localPosition = new Vector3 (accumulateOffsetX, accumulateHeight, 0f);
			longNoteSubScript.isFirst = subIndex == 0;
			longNoteSubScript.isLast = subIndex == longNote.SubCount - 1;

			longNoteSubScript.longNoteSub = longNote.SubList [subIndex];

			// Reset reads longNoteSub and longNoteDisappearTime, so both are set before it.
			longNoteSubScript.SetSubHeight (subHeight);
			longNoteSubScript.longNoteDisappearTime = longNoteScript.waitToDisappearTime;
			longNoteSubScript.Reset ();
			longNoteSubScript.gameObject.SetActive (true);

			// After Reset, the loop is set to full height with no offset and rotated by angleZ.
			longNoteSubScript.longNoteLoopTrans.localPosition = Vector3.zero;
			longNoteSubScript.longNoteLoopTrans.eulerAngles = new Vector3 (0f, 0f, angleZ);
			longNoteSubScript.longNoteLoopTrans.localScale = new Vector3 (0.0075f, subHeight, 1f);

			accumulateHeight += subHeight;
			accumulateOffsetX += subOffsetX;
			yield return 0;
		}

		// The end marker is shown at the top of the stacked segments.
		endTrans.gameObject.SetActive (true);
		endTrans.localPosition = new Vector3 (accumulateOffsetX, accumulateHeight, 0f);
	}
}
