/*
 * Hit effect that follows a held long note along the judgment line. SetLongNote binds the note and
 * its player at reset. Play detaches the effect from its parent and places it on the start track
 * at DeadLine. Update consumes the note's sub-segments as their times pass, sliding x between
 * tracks over each segment's elapsed time, and loops its sprites every 1/60 s. Stop re-parents,
 * blanks and deactivates the effect.
 */
using BMSLib;
using UnityEngine;

public class UIG_LongNoteEffectScript : MonoBehaviour
{
    UIG_SongPlayer songPlayer;

    public Transform parentTrans;

    float startX;
    float moveX;
    LongNote longNote;
    long insertTime;
    float elapsedTime;
    int playSubI;

    bool stoped;

    public SpriteRenderer effectSprite;

    public Material[] longNoteEffectMaterials;
    public Sprite[] longNoteEffectSprites;

    int frameIndex;
    float frameTime;
    float frameShift;

    void Start()
    { }

    internal void SetLongNote(LongNote longNote)
    {
        this.longNote = longNote;
        songPlayer = longNote.bmsPlayer as UIG_SongPlayer;
        stoped = false;
        frameTime = 1 / 60f;
        effectSprite.sprite = null;
    }

    void Update()
    {
        // At most one sub-segment is taken per frame, and only once its InsertTime has passed.
        if (longNote != null && playSubI < longNote.SubCount && longNote.SubList[playSubI].InsertTime < songPlayer.PlayTicks)
        {
            GoOn(longNote.SubList[playSubI]);
            playSubI++;
        }

        if (moveX != 0)
        {
            // Linear slide: startX 0, moveX 2 and elapsedTime 1000, with 250 ticks into the
            // segment, gives x = 0.5.
            var x = startX + (songPlayer.PlayTicks - insertTime) / elapsedTime * moveX;
            transform.position = new Vector3(x, songPlayer.DeadLine, 0);
        }

        frameShift -= Time.deltaTime;
        if (frameShift < 0)
        {
            frameIndex = (frameIndex + 1) >= longNoteEffectSprites.Length ? 0 : frameIndex + 1;
            effectSprite.sprite = longNoteEffectSprites[frameIndex];
            frameShift = frameTime;
        }
    }

    public void Play()
    {
        gameObject.SetActive(true);
        startX = songPlayer.TrackX[longNote.Track];
        // With moveX at 0 the effect holds still until a segment that changes track begins.
        moveX = 0;
        playSubI = 0;
        insertTime = longNote.InsertTime;
        elapsedTime = longNote.ElapsedTime;
        transform.parent = null;
        frameIndex = 0;
        frameShift = 0;
        // Materials are indexed by knock grade, so the array needs a slot for every grade this is
        // called with.
        effectSprite.material = longNoteEffectMaterials[longNote.KnockGrade];
        transform.position = new Vector3(startX, songPlayer.DeadLine, 0);
    }

    private void GoOn(LongNoteSub longNoteSub)
    {
        startX = songPlayer.TrackX[longNoteSub.Track];
        moveX = songPlayer.TrackX[longNoteSub.EndTrack] - songPlayer.TrackX[longNoteSub.Track];
        insertTime = longNoteSub.InsertTime;
        elapsedTime = longNoteSub.ElapsedTime;
        effectSprite.material = longNoteEffectMaterials[longNoteSub.KnockGrade];
        transform.position = new Vector3(startX, songPlayer.DeadLine, 0);
    }

    public void Stop()
    {
        // Several paths call Stop, and only the first call takes effect until SetLongNote clears
        // the flag.
        if (stoped)
        {
            return;
        }
        stoped = true;
        transform.parent = parentTrans;
        effectSprite.sprite = null;

        gameObject.SetActive(false);
    }
}
