/*
 * Shows the effect that follows a held long note along the judgement line. SetLongNote must come
 * first, since it supplies the note and the song player. Play detaches the effect, places it at
 * the note's track and starts the animation. Each sub-segment whose time has passed then sets a
 * new start x and horizontal travel, and Update moves the effect linearly between tracks. Stop
 * reattaches the effect to its parent and hides it.
 */
using BMSLib;
using UnityEngine;

public class UII_LongNoteEffectScript : MonoBehaviour
{
    private UII_SongPlayer songPlayer;

    public Transform parentTrans;
    public Animator effectAnimator;

    private float startX = 0f;
    private float moveX = 0f;
    private LongNote longNote;

    private long insertTime;
    private float elapsedTime;
    private int playSubI;
    private bool stoped = false;

    internal void SetLongNote(LongNote longNote)
    {
        this.longNote = longNote;
        songPlayer = longNote.bmsPlayer as UII_SongPlayer;
        stoped = false;
    }

    private void Update()
    {
        // At most one sub-segment is taken per frame, in list order.
        if (longNote != null && playSubI < longNote.SubCount && longNote.SubList[playSubI].InsertTime < songPlayer.PlayTicks)
        {
            GoOn(longNote.SubList[playSubI]);
            playSubI++;
        }

        if (moveX != 0f)
        {
            // Linear in ticks and not clamped. For example, from x 0 to x 2 over 1,000,000 ticks,
            // the effect is at 1 after 500,000 ticks.
            float x = startX + (songPlayer.PlayTicks - insertTime) / elapsedTime * moveX;
            transform.position = new Vector3(x, songPlayer.DeadLine, 0f);
        }
    }

    public void Play()
    {
        gameObject.SetActive(true);

        startX = songPlayer.TrackX[longNote.Track];
        moveX = 0f;
        playSubI = 0;
        insertTime = longNote.InsertTime;
        elapsedTime = longNote.ElapsedTime;

        // Unparented, so the effect stays at world positions while the note object moves.
        transform.parent = null;
        transform.position = new Vector3(startX, songPlayer.DeadLine, 0f);
        effectAnimator.Play("Playing State");
    }

    private void GoOn(LongNoteSub longNoteSub)
    {
        startX = songPlayer.TrackX[longNoteSub.Track];
        // Horizontal travel from the segment's start track to its end track; zero leaves the
        // effect still.
        moveX = songPlayer.TrackX[longNoteSub.EndTrack] - songPlayer.TrackX[longNoteSub.Track];
        insertTime = longNoteSub.InsertTime;
        elapsedTime = longNoteSub.ElapsedTime;
        transform.position = new Vector3(startX, songPlayer.DeadLine, 0f);
    }

    public void Stop()
    {
        // Repeated Stop calls do nothing until SetLongNote clears the flag. Play does not clear
        // it.
        if (stoped)
        {
            return;
        }

        stoped = true;
        transform.parent = parentTrans;
        gameObject.SetActive(false);
    }
}
