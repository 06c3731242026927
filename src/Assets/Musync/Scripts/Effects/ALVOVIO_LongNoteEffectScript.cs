/*
 * Drives the glow that follows a long note along the deadline. SetLongNote must run before Play,
 * because Play reads both songPlayer and longNote. Play detaches the object and places it at the
 * note's track. Update applies each sub-segment once its InsertTime passes, slides x between that
 * segment's tracks, and cycles the sprites at 30 frames per second. Stop reattaches and hides the
 * object.
 */
using BMSLib;
using UnityEngine;

public class ALVOVIO_LongNoteEffectScript:MonoBehaviour{

	ALVOVIO_SongPlayer songPlayer;

	public Transform parentTrans;

	public SpriteRenderer effectRenderer;
	public Sprite[] effectSprites;

	float startX;
	float moveX;

	LongNote longNote;
	long insertTime;

	float elapsedTime;

	int playSubI;

	bool stoped;

	int frameIndex;
	float frameShift;
	float frameTime = 1f / 30;

	void Start(){
	}

	internal void SetLongNote(LongNote longNote){
		this.longNote = longNote;
		songPlayer = longNote.bmsPlayer as ALVOVIO_SongPlayer;
		stoped = false;
	}

	void Update(){
		// At most one sub-segment is taken per frame.
		if(longNote != null && playSubI < longNote.SubCount && longNote.SubList[playSubI].InsertTime < songPlayer.PlayTicks){
			GoOn(longNote.SubList[playSubI]);
			playSubI++;
		}
		if(moveX != 0){
			// Linear slide. For example, startX 1, moveX 2, elapsedTime 100 and 50 ticks past
			// insertTime give x = 1 + 50/100 × 2 = 2.
			float currentX = startX + (songPlayer.PlayTicks - insertTime) / elapsedTime * moveX;
			transform.position = new Vector3(currentX, songPlayer.DeadLine, 0);
		}

		frameShift -= Time.deltaTime;
		if(frameShift < 0){
			// Wraps back to the first sprite after the last one.
			frameIndex = frameIndex + 1 >= effectSprites.Length ? 0 : frameIndex + 1;
			effectRenderer.sprite = effectSprites[frameIndex];
			frameShift = frameTime;
		}
	}

	public void Play(){
		gameObject.SetActive(true);
		startX = songPlayer.TrackX[longNote.Track];
		moveX = 0;
		playSubI = 0;
		insertTime = longNote.InsertTime;
		elapsedTime = longNote.ElapsedTime;
		// Detaching keeps the effect from moving with its former parent.
		transform.parent = null;
		// The first sprite is chosen by KnockGrade, but the frame loop in Update replaces it
		// within one frame step.
		effectRenderer.sprite = effectSprites[longNote.KnockGrade];
		transform.position = new Vector3(startX, songPlayer.DeadLine, 0);
	}

	void GoOn(LongNoteSub longNoteSub){
		startX = songPlayer.TrackX[longNoteSub.Track];
		moveX = songPlayer.TrackX[longNoteSub.EndTrack] - songPlayer.TrackX[longNoteSub.Track];
		insertTime = longNoteSub.InsertTime;
		elapsedTime = longNoteSub.ElapsedTime;
		transform.position = new Vector3(startX, songPlayer.DeadLine, 0);
	}

	public void Stop(){
		// Repeated Stop calls do nothing until SetLongNote clears the flag.
		if(stoped)
			return;
		stoped = true;
		effectRenderer.sprite = null;
		transform.parent = parentTrans;
		gameObject.SetActive(false);
	}
}
