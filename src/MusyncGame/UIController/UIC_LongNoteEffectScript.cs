/*
 * Moves a hold effect along the judge line for a long note. SetLongNote must come first, because
 * it supplies the player that Play and Update read. Play detaches the effect from its parent and
 * places it at the note's track. As PlayTicks passes each sub-segment's InsertTime, GoOn starts a
 * slide from that segment's track to its end track. Update then interpolates x linearly by elapsed
 * ticks. Stop reparents and hides the effect, once per SetLongNote.
 */
using BMSLib;
using UnityEngine;

public class UIC_LongNoteEffectScript : MonoBehaviour
{
    /// <summary>
    /// Song播放器
    /// </summary>
    private UIC_SongPlayer songPlayer;
    /// <summary>
    /// 隐藏的时候的父亲变换组建
    /// </summary>
    public Transform parentTrans;
    /// <summary>
    /// Animator
    /// </summary>
    public Animator effectAnimator;

    private float startX;
    private float moveX;

    private LongNote longNote;

    private long insertTime;
    private float elapsedTime;
    private int playSubI;

    private bool stoped; 

    internal void SetLongNote(LongNote longNote)
    {
        this.longNote = longNote;
        songPlayer = longNote.bmsPlayer as UIC_SongPlayer;
        stoped = false;
    }
    
	void Update ()
    {
        // At most one sub-segment begins per frame.
        if (longNote != null &&
            playSubI < longNote.SubCount &&
            longNote.SubList[playSubI].InsertTime<songPlayer.PlayTicks)
        {
                GoOn(longNote.SubList[playSubI++]);
        }
        // moveX stays 0 until the first sub-segment, so the effect holds still at the track where
        // Play put it.
        if (moveX != 0)
        {
            // For example, with startX -2, moveX 4, elapsedTime 1,000,000 and 250,000 ticks past,
            // x = -2 + 0.25 * 4 = -1. The ratio is not clamped, so movement continues past the end
            // track until the next segment.
            float x = startX + (songPlayer.PlayTicks - insertTime) / elapsedTime * moveX;
            transform.position = new Vector3(x, songPlayer.DeadLine, 0);
        }
	}
    
    public void Play()
    {
        gameObject.SetActive(true);
        startX = songPlayer.TrackX[longNote.Track];
        moveX = 0;
        playSubI = 0;
        insertTime = longNote.InsertTime;
        elapsedTime = longNote.ElapsedTime;
        transform.parent = null;
        transform.position = new Vector3(startX, songPlayer.DeadLine, 0);
        effectAnimator.Play("Playing State");
    }

    private void GoOn(LongNoteSub longNoteSub)
    {
        startX = songPlayer.TrackX[longNoteSub.Track];
        moveX = songPlayer.TrackX[longNoteSub.EndTrack] - songPlayer.TrackX[longNoteSub.Track];
        insertTime = longNoteSub.InsertTime;
        elapsedTime = longNoteSub.ElapsedTime;
        transform.position = new Vector3(startX, songPlayer.DeadLine, 0);
    }

    public void Stop()
    {
        // The stoped flag makes repeated Stop calls do nothing until SetLongNote resets it.
        if (stoped)
            return;
        stoped = true;
        transform.parent = parentTrans;
        gameObject.SetActive(false);
    }
}
