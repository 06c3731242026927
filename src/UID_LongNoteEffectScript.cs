/*
 * Moves a hit effect along the judgement line while a long note is held. SetLongNote binds the
 * note and its player, and Play shows the effect at the note's track. Each frame, Update switches
 * to at most one newly started sub segment and slides the effect from that segment's track toward
 * its end track over the segment's duration. Stop hides the effect and returns it under
 * parentTrans.
 */
using BMSLib;
using UnityEngine;

public class UID_LongNoteEffectScript : MonoBehaviour {

    private UID_SongPlayer songPlayer;
    public Transform parentTrans;
    public Animator effectAnimator;

    private float startX;
    private float moveX;

    private LongNote longNote;
    private long insertTime;
    private float elapsedTime;
    private int playSubI;
    private bool stoped;

	// Use this for initialization
	void Start () {
        
	}

    internal void SetLongNote(LongNote longNote)
    {
        this.longNote = longNote;
        songPlayer = longNote.bmsPlayer as UID_SongPlayer;
        stoped = false;
    }
	
	// Update is called once per frame
	void Update ()
    {
        if (longNote != null)
        {
            if (playSubI < longNote.SubCount)
            {
                // Only one due sub is taken per frame; a backlog is worked off over the following
                // frames.
                if (longNote.SubList[playSubI].InsertTime < songPlayer.PlayTicks)
                {
                    GoOn(longNote.SubList[playSubI]);
                    playSubI++;
                }
            }
        }
        

        if (moveX != 0)
        {
            // Linear slide: startX 0, moveX 2, elapsedTime 1000 ticks and 500 ticks into the
            // segment give x = 1.
            float positionX =
                startX + (songPlayer.PlayTicks - insertTime) / elapsedTime * moveX;

            transform.position = new Vector3(positionX, songPlayer.DeadLine, 0);
        }
	}

    internal void Play()
    {
        gameObject.SetActive(true);
        startX = songPlayer.TrackX[longNote.Track];
        // A moveX of 0 makes Update skip the slide, so the effect stays put until the first sub
        // segment starts.
        moveX = 0;
        playSubI = 0;
        insertTime = longNote.InsertTime;
        elapsedTime = longNote.ElapsedTime;
        transform.parent = null;
        effectAnimator.SetBool("play", true);
        transform.position = new Vector3(startX, songPlayer.DeadLine, 0);
    }

    private void GoOn(LongNoteSub gtoinLongNote)
    {
        startX = songPlayer.TrackX[gtoinLongNote.Track];
        moveX = songPlayer.TrackX[gtoinLongNote.EndTrack] - songPlayer.TrackX[gtoinLongNote.Track];
        insertTime = gtoinLongNote.InsertTime;
        elapsedTime = gtoinLongNote.ElapsedTime;

        transform.position = new Vector3(startX, songPlayer.DeadLine, 0);
    }

    public void Stop() {
        // Repeat calls do nothing until SetLongNote clears stoped.
        if (stoped)
            return;
        stoped = true;
        effectAnimator.SetBool("play", false);
        transform.parent = parentTrans;
        gameObject.SetActive(false);
    }
}
