/*
 * Moves one pencil character along the lanes: after WelcomNoteTrack it glides toward the touch X
 * of the target track at a speed chosen to arrive by that note's insert time, a knock stops the
 * glide and starts a short jump, and LongJumping makes it trace a long note's sub-segments from
 * track to track until the note stops being held or its current segment ends. Update does all of
 * this only while play ticks are non-negative, and SetSeatIndex needs the transform cached in
 * Awake.
 */
using UnityEngine;
using BMSLib;
using System;

public class ALVOVIO_PencilScript : MonoBehaviour
{
    public SpriteRenderer peopleRenderer;
    internal Transform trans;

    internal AnimationCurve knockJumpCurve;

    private int peopleType = 1;
    /// <summary>
    /// Starts above jumpingWithTime, so no jump plays until PlayKnockJump or PlayBeatJump resets it
    /// to 0.
    /// </summary>
    private float jumpingShift = 1;
    private float turnBodyShift = 1F;
    private float turnBodyWithTime = 1F;
    private int peopleSpriteIndex;
    private long foremostInsertTime;
    private float foremostPositionX;
    internal const float jumpingWithTime = 0.25F;

    private ALVOVIO_SongPlayer songPlayer;

    private ALVOVIO_LongNoteScript longNoteScript;
    private LongNote longNote;

    private bool canMove;
    private float startX, moveX;
    private long longNoteMoveInsertTime;
    private float longNoteMoveElapsedTime;
    private int longNoteMoveSubI;

    private void Awake()
    {
        trans = transform;
    }

    internal void SetSeatIndex(int seatIndex, ALVOVIO_PencilController pencilController)
    {
        songPlayer = pencilController.songPlayer;
        switch (seatIndex)
        {
            case 0:
                trans.position = new Vector3(-420, 4000, 0);
                break;

            case 1:
                trans.position = new Vector3(420, 4000, 0);
                break;
        }
        canMove = false;
    }

    internal void WelcomNoteTrack(long foremostInsertTime, int track)
    {
        this.foremostInsertTime = foremostInsertTime;

        //叩いた音が鳴るまでにたどり着く
        //目標を間に合わせるようにして
        foremostPositionX = songPlayer.TouchPeopleX[track];

        canMove = true;
    }

    private void Update()
    {
        if (songPlayer.PlayTicks < 0) { return; }

        Vector3 localPosition = trans.localPosition;

        if (canMove && peopleType == 1 && longNoteScript == null)
        {
            float distance = foremostPositionX - trans.localPosition.x;
            // Speed is remaining distance over remaining seconds: 200 units with 0.5 s left gives
            // 400 units/s, about 6.7 per frame at 60 fps; any magnitude below 40 is raised to 40
            // with its sign kept, so the last stretch still closes.
            float speed = (foremostPositionX - trans.localPosition.x) / ((foremostInsertTime - songPlayer.PlayTicks) / 1e7F);
            float sign = Mathf.Sign(speed);
            float abs = Mathf.Abs(speed);
            speed = abs < 40 ? sign * 40 : speed;
            float moveValue = speed * Time.deltaTime;
            // A step that would overshoot snaps exactly onto the target instead.
            if (Mathf.Abs(moveValue) < Mathf.Abs(distance))
            {
                localPosition.x += moveValue;
            }
            else
            {
                localPosition.x += distance;
                turnBodyWithTime = 0F;
            }
            trans.localPosition = localPosition;
        }

        //ジャンプ中
        if (jumpingShift < jumpingWithTime &&
            longNoteScript == null)
        {
            jumpingShift += Time.deltaTime;
            trans.localPosition = localPosition;
        }
        else if (peopleType == 0 && turnBodyShift < turnBodyWithTime)
        {
            turnBodyShift += Time.deltaTime;
        }
        else if (peopleType == 0)
        {
            // Type 0 restarts its turn timer with a random period of 0.5 to 2 s.
            turnBodyShift = 0F;
            turnBodyWithTime = UnityEngine.Random.Range(0.5F, 2F);
        }

        //叩いた人
        if (peopleType == 1 && turnBodyShift < turnBodyWithTime)
        {
            turnBodyShift += Time.deltaTime;
        }
        else if (peopleType == 1)
        {
            turnBodyShift = 0F;
        }


        if (longNoteScript != null)
        {
            // At most one sub-segment starts per frame, once its insert time has passed.
            if (longNoteMoveSubI < longNote.SubCount && longNote.SubList[longNoteMoveSubI].InsertTime < songPlayer.PlayTicks)
            {
                GoOn(longNote.SubList[longNoteMoveSubI]);
                longNoteMoveSubI++;
            }

            if (moveX != 0)
            {
                // Linear interpolation across the segment: from -100 with moveX 200, halfway
                // through ElapsedTime gives x = 0.
                localPosition.x = startX + ((songPlayer.PlayTicks - longNoteMoveInsertTime) / longNoteMoveElapsedTime) * moveX;
                trans.localPosition = localPosition;
            }

            // Ends when the hold is released or the current segment's time has run out; before the
            // first sub-segment that span is the whole long note.
            if (!longNote.Knocking ||
                longNoteMoveInsertTime + longNoteMoveElapsedTime < songPlayer.PlayTicks)
            {
                StopJumping();
            }
        }
    }

    internal void PlayBeatJump()
    {
        jumpingShift = 0F;
    }

    internal void PlayKnockJump()
    {
        jumpingShift = 0F;
        turnBodyWithTime = 0F;
        canMove = false;
    }

    internal void LongJumping(ALVOVIO_LongNoteScript longNoteScript)
    {
        this.longNoteScript = longNoteScript;
        this.longNote = longNoteScript.longNote;
        startX = songPlayer.TouchPeopleX[longNote.Track];
        // moveX 0 keeps the character still at the start track until the first sub-segment begins.
        moveX = 0;
        longNoteMoveSubI = 0;
        longNoteMoveInsertTime = longNote.InsertTime;
        longNoteMoveElapsedTime = longNote.ElapsedTime;
        turnBodyWithTime = 0.08F;
        turnBodyShift = turnBodyWithTime;

        Vector3 localPosition = trans.localPosition;
        // Depth is set to 35 for the hold and is not restored by StopJumping.
        localPosition.z = 35;
        trans.localPosition = localPosition;
    }

    private void GoOn(LongNoteSub longNoteSub)
    {
        startX = songPlayer.TouchPeopleX[longNoteSub.Track];
        moveX = songPlayer.TouchPeopleX[longNoteSub.EndTrack] - songPlayer.TouchPeopleX[longNoteSub.Track];
        longNoteMoveInsertTime = longNoteSub.InsertTime;
        longNoteMoveElapsedTime = longNoteSub.ElapsedTime;
    }

    public void StopJumping()
    {
        longNoteScript = null;
        longNote = null;

        Vector3 localPosition = trans.localPosition;
        trans.localPosition = localPosition;

        turnBodyWithTime = 0;
        // Stays put until the controller sends the next WelcomNoteTrack.
        canMove = false;
    }
}
