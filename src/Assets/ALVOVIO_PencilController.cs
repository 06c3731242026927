/*
 * Splits note tracking between two seated pencil characters: seat 0 serves tracks up to 4 and seat
 * 1 tracks above 4. Each frame with non-negative play ticks, Update clears the per-side targets;
 * Carrying then keeps the earliest absolute time per side and forwards each new earliest to that
 * side's pencil, and knocks and long-note holds are routed to the same side.
 */
using UnityEngine;
using BMSLib;

public class ALVOVIO_PencilController : MonoBehaviour
{
    public ALVOVIO_SongPlayer songPlayer;
    public ALVOVIO_PencilScript[] beatPeoples;

    /// <summary>
    /// Zero means no target has been seen yet this frame.
    /// </summary>
    private long foremostLeftInsertTime, foremostRightInsertTime;

    void Start()
    {
        if (beatPeoples != null && 1 < beatPeoples.Length)
        {
            beatPeoples[0].SetSeatIndex(0, this);
            beatPeoples[1].SetSeatIndex(1, this);
        }
    }

    void Update()
    {
        if (songPlayer.PlayTicks < 0)
        {
            return;
        }
        foremostLeftInsertTime = 0;
        foremostRightInsertTime = 0;
    }

    internal void Carrying(NoteEntity noteEntity, float foremostInsertTimeF)
    {
        // Seconds ahead converted to ticks at 1e7 per second, so 0.5 becomes PlayTicks +
        // 5,000,000.
        long foremostInsertTime = songPlayer.PlayTicks +
            (long)(foremostInsertTimeF * 1e7);

        if (4 < noteEntity.Track)
        {
            if (foremostRightInsertTime == 0 || foremostInsertTime < foremostRightInsertTime)
            {
                foremostRightInsertTime = foremostInsertTime;
                beatPeoples[1].WelcomNoteTrack(foremostRightInsertTime, noteEntity.Track);
            }
        }
        else
        {
            if (foremostLeftInsertTime == 0 || foremostInsertTime < foremostLeftInsertTime)
            {
                foremostLeftInsertTime = foremostInsertTime;
                beatPeoples[0].WelcomNoteTrack(foremostLeftInsertTime, noteEntity.Track);
            }
        }
    }

    internal void Knock(Note note)
    {
        int index = 4 < note.Track ? 1 : 0;
        beatPeoples[index].PlayKnockJump();
    }

    internal void KnockingJump(ALVOVIO_LongNoteScript longNoteScript)
    {
        int index = 4 < longNoteScript.longNote.Track ? 1 : 0;
        beatPeoples[index].LongJumping(longNoteScript);
    }
}
