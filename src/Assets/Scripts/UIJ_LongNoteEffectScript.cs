/*
 * Drives the hold effect at the judge line while a long note is held. SetLongNote binds the note
 * and sets the flipbook frame time to BeatTime / 64. Play activates and detaches the object and
 * places it on the note's track. Update then follows each sub-segment once its insert time passes,
 * sliding along x toward that segment's end track, and loops the effect sprites. Stop reparents
 * the object under parentTrans and deactivates it, at most once per SetLongNote.
 */
using UnityEngine;

public class UIJ_LongNoteEffectScript : MonoBehaviour
{
    UIJ_SongPlayer songPlayer;

    public Transform parentTrans;

    float startX;
    float moveX;

    BMSLib.LongNote longNote;
    long insertTime;
    float elapsedTime;
    int playSubI;

    bool stoped;

    public SpriteRenderer effectSprite;
    public SpriteRenderer effectLightSprite;
    public Sprite[] longNoteEffectSprites;
    public Sprite[] longNoteEffectLightSprites;
    int frameIndex;
    float frameTime;
    float frameShift;

    float time;

    internal void SetLongNote(BMSLib.LongNote longNote)
    {
        this.longNote = longNote;
        songPlayer = longNote.bmsPlayer as UIJ_SongPlayer;
        stoped = false;

        frameTime = songPlayer.BeatTime / 64f;
    }

    void Update()
    {
        if (longNote != null)
        {
            if (playSubI < longNote.SubCount && longNote.SubList[playSubI].InsertTime < songPlayer.PlayTicks)
            {
                GoOn(longNote.SubList[playSubI]);
                ++playSubI;
            }
        }

        if (moveX != 0)
        {
            // The position is interpolated linearly: halfway through a segment whose end track is
            // 200 units to the right, posX = startX + 100.
            float posX = startX + ((songPlayer.PlayTicks - insertTime) / elapsedTime * moveX);
            transform.position = new Vector3(posX, songPlayer.DeadLine, 0);
        }
        frameShift -= Time.deltaTime;
        time -= Time.deltaTime;
        if (frameShift < 0)
        {
            // Wraps to frame 0 after the last frame; the light array must be at least as long as
            // longNoteEffectSprites.
            frameIndex = frameIndex + 1 >= longNoteEffectSprites.Length ? 0 : frameIndex + 1;

            effectSprite.sprite = longNoteEffectSprites[frameIndex];
            effectLightSprite.sprite = longNoteEffectLightSprites[frameIndex];

            frameShift = frameTime;
        }
    }

    public void Play()
    {
        gameObject.SetActive(true);
        startX = songPlayer.TrackX[longNote.Track];
        // A moveX of 0 keeps the effect fixed on the head's track until the first sub-segment
        // begins.
        moveX = 0;
        playSubI = 0;

        insertTime = longNote.InsertTime;
        elapsedTime = longNote.ElapsedTime;
        transform.parent = null;
        frameIndex = 0;
        frameShift = 0;
        transform.position = new Vector3(startX, songPlayer.DeadLine, 0);
    }

    private void GoOn(BMSLib.LongNoteSub longNoteSub)
    {
        startX = songPlayer.TrackX[longNoteSub.Track];
        moveX = songPlayer.TrackX[longNoteSub.EndTrack] - songPlayer.TrackX[longNoteSub.Track];
        insertTime = longNoteSub.InsertTime;
        elapsedTime = longNoteSub.ElapsedTime;
        transform.position = new Vector3(startX, songPlayer.DeadLine, 0);
    }

    public void Stop()
    {
        // This guard lets release, end and recycle all call Stop without reparenting twice.
        if (stoped)
        {
            return;
        }

        stoped = true;
        transform.parent = parentTrans;
        effectLightSprite.sprite = null;
        gameObject.SetActive(false);
    }



}
