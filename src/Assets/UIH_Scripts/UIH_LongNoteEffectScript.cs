/*
 * Moves the effect shown on the judgement line while a long note is held. SetLongNote binds the
 * note and songPlayer. Play detaches the object and places it on the starting track. As each sub
 * segment's time passes, Update takes it in turn and slides along x from its track to its end
 * track. CheckPoint briefly hides the renderer, and Stop reattaches the object to parentTrans and
 * deactivates it.
 */
using UnityEngine;
using BMSLib;

public class UIH_LongNoteEffectScript : MonoBehaviour
{
    UIH_SongPlayer songPlayer;
    public Transform parentTrans;
    public SpriteRenderer effectRenderer;
    public Animator effectAnimator;
    float startX;
    float moveX;
    LongNote longNote;
    long insertTime;
    float elapsedTime;
    int playSubI;
    bool stoped;
    float checkPointTime;
    float checkPointShiftTime;
    // Use this for initialization
    void Start()
    {
        checkPointTime = 0.033333335f;
    }
    internal void SetLongNote(LongNote longNote)
    {
        this.longNote = longNote;
        songPlayer = longNote.bmsPlayer as UIH_SongPlayer;
        checkPointShiftTime = checkPointTime;
        effectRenderer.enabled = true;
        stoped = false;
    }
    // Update is called once per frame
    void Update()
    {
        // At most one segment is taken per frame, so overdue segments are consumed over the
        // following frames.
        if (longNote != null && playSubI < longNote.SubCount && longNote.SubList[playSubI].InsertTime < songPlayer.PlayTicks)
        {
            GoOn(longNote.SubList[playSubI]);
            playSubI++;
        }
        if (moveX != 0)
        {
            // Linear slide by elapsed ticks: with startX 0, moveX 2 and ElapsedTime 1000, 500
            // ticks after insertTime gives x = 1.
            float x = startX + (songPlayer.PlayTicks - insertTime) / elapsedTime * moveX;
            transform.position = new Vector3(x, songPlayer.DeadLine, 0f);
        }
        // After CheckPoint the renderer stays hidden for checkPointTime seconds, then shows again.
        if (checkPointShiftTime < checkPointTime)
        {
            checkPointShiftTime += Time.deltaTime;
            if (checkPointShiftTime >= checkPointTime)
            {
                effectRenderer.enabled = true;
            }
        }
    }
    internal void Play()
    {
        gameObject.SetActive(true);
        startX = songPlayer.TrackX[longNote.Track];
        moveX = 0;
        playSubI = 0;
        insertTime = longNote.InsertTime;
        elapsedTime = longNote.ElapsedTime;
        transform.parent = null;
        effectAnimator.Play("Play State");
        transform.position = new Vector3(startX, songPlayer.DeadLine, 0f);
    }
    void GoOn(LongNoteSub longNoteSub)
    {
        startX = songPlayer.TrackX[longNoteSub.Track];
        moveX = songPlayer.TrackX[longNoteSub.EndTrack] - songPlayer.TrackX[longNoteSub.Track];
        insertTime = longNoteSub.InsertTime;
        elapsedTime = longNoteSub.ElapsedTime;
        transform.position = new Vector3(startX, songPlayer.DeadLine, 0f);
    }
    internal void CheckPoint()
    {
        checkPointShiftTime = 0;
        effectRenderer.enabled = false;
    }
    public void Stop()
    {
        // Once stopped, calls do nothing until the next SetLongNote clears stoped.
        if (stoped)
        {
            return;
        }
        stoped = true;
        transform.parent = parentTrans;
        gameObject.SetActive(false);
    }
}
