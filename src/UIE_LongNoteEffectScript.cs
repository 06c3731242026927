/*
 * Shows the hit effect that follows a long note along the judgement line. SetLongNote must be
 * called before Play, because it supplies songPlayer and the y position. Play detaches the object
 * from its parent and places it on the note's track, and Update slides it across each sub-segment
 * in turn. Stop reattaches and hides it, acting only once.
 */
using UnityEngine;

public class UIE_LongNoteEffectScript : MonoBehaviour {
	private UIE_SongPlayer songPlayer;

	public Transform parentTrans;

	public SpriteRenderer effectRenderer;
	public Sprite[] effectSprites;

	private float startX;
	private float moveX;
	private BMSLib.LongNote longNote;
	private long insertTime;
	private float elapsedTime;
	private int playSubI;
	private bool stoped;

	private float effectShift;

	private float deadLine;

	// Use this for initialization
	private void Start () {
	
	}

	internal void SetLongNote(BMSLib.LongNote longNote) {
		this.longNote = longNote;

		songPlayer = longNote.bmsPlayer as UIE_SongPlayer;
		deadLine = songPlayer.DeadLine + 67f;
		stoped = false;
	}
	
	// Update is called once per frame
	private void Update () {
		if (longNote != null && playSubI < longNote.SubCount && longNote.SubList[playSubI].InsertTime < songPlayer.PlayTicks) {
			GoOn(longNote.SubList[playSubI]);
			playSubI++;
		}

		// effectShift counts Update calls, not time: after a knock the effect stays fully white
		// for three calls, turns transparent on the fourth, and movement resumes from the fifth.
		if (effectShift < 4f) {
			effectShift++;
			if (effectShift > 3f) {
				effectRenderer.color = new Color(0f, 0f, 0f, 0f);
			}
			return;
		}

		if (moveX != 0)
		{
			// Linear interpolation as the segment's time passes, e.g. moveX 200 at a quarter of
			// elapsedTime adds 50 to startX.
			float currentX = startX + (songPlayer.PlayTicks - insertTime) / elapsedTime * moveX;
			transform.position = new Vector3(currentX, deadLine, 0);
		}
	}

	internal void LongEffectKnock() {
		effectShift = 0;
		effectRenderer.color = new Color(1f, 1f, 1f, 1f);
	}

	internal void CheckPointEffect() {
		LongEffectKnock();
	}

    
    public void Play()
    {
        gameObject.SetActive(true);

		startX = songPlayer.TrackX[longNote.Track];
		moveX = 0;

	    playSubI = 0;
		insertTime = longNote.InsertTime;
		elapsedTime = longNote.ElapsedTime;

	    // Detaching lets the effect move in world coordinates apart from the note object; Stop
	    // restores parentTrans.
	    transform.parent = null;
		effectRenderer.sprite = effectSprites[longNote.KnockGrade];
		transform.position = new Vector3(startX, deadLine, 0);
	}

	private void GoOn(BMSLib.LongNoteSub longNoteSub) {
		startX = songPlayer.TrackX[longNoteSub.Track];
		moveX = songPlayer.TrackX[longNoteSub.EndTrack] - songPlayer.TrackX[longNoteSub.Track];
		insertTime = longNoteSub.InsertTime;
		elapsedTime = longNoteSub.ElapsedTime;

		transform.position = new Vector2(startX, deadLine);
	}

    public void Stop()
    {
	    // Repeat calls do nothing until SetLongNote clears the flag.
	    if (stoped)
	    {
		    return;
	    }

	    stoped = true;

		effectRenderer.sprite = null;

		transform.parent = parentTrans;
		gameObject.SetActive(false);
    }
}
