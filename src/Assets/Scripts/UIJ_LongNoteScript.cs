/*
 * Controls one long note from Reset until it is handed back to the note factory. Update scrolls
 * the note and plays the hit sound through the routine chosen in Start. Once Knock has judged the
 * head, Update follows the holding finger so each sub-segment is knocked or lost in order, while
 * timed combo ticks are added. Letting go before checkEndTime calls LiftUp. Passing EndTime calls
 * EndKnock, which credits the rest of the combo, plays the end animation and starts Recycle. Times
 * are in ticks; EndKnock divides by 1e7 to get seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class UIJ_LongNoteScript : MonoBehaviour, INoteEntityScript
{
    Transform trans;
    Transform headTeans;

    public SpriteRenderer longNoteHeadRenderer;
    public SpriteRenderer longNoteEndRenderer;

    public Animator headAnimator;
    public Animator endAnimator;
    public UIJ_LongNoteEffectScript longNoteEffectScript;

    public Transform longNoteSubParentTrans;

    internal BMSLib.LongNote longNote;

    UIJ_SongPlayer songPlayer;
    UIJ_NoteFactory noteFactory;
    UIJ_JudgeMessageScript judgeMessageScript;
    UIJ_ComboScript comboScript;

    BMSLib.PlayModeJudge playByMode;

    /// <summary>
    /// Set once the hit sound has played, so the sound plays at most once per Reset.
    /// </summary>
    bool played;

    /// <summary>
    /// Set when the head is judged grade 4 or worse, or times out unhit.
    /// </summary>
    bool miss;

    /// <summary>
    /// True from a successful head hit until LiftUp; EndKnock gives the hold reward only while it
    /// is true.
    /// </summary>
    bool knocking;
    bool endKnock;

    /// <summary>
    /// A delay in ticks: 300 divided by the scroll speed at EndTime. It is used before recycling
    /// when the hold was not completed.
    /// </summary>
    internal long waitToDisappearTime;

    /// <summary>
    /// Seconds left until the next periodic combo tick during a hold.
    /// </summary>
    float comboCheckShift;
    long checkEndTime;

    /// <summary>
    /// The tick after which the pending sub-segment counts as lost.
    /// </summary>
    long subLostTime;
    int subCheckI;
    bool subCheck;

    /// <summary>
    /// Cleared when a sub-segment is lost, which pauses periodic combo ticks until the next one is
    /// knocked.
    /// </summary>
    bool inARow;
    long comboStartTime;

    internal LongNoteSubSheath[] longNoteSubSheaths { get; private set; }

    /// <summary>
    /// Parallel to track: the local x of each LongNote entry decides where the matching track entry
    /// is placed in Update.
    /// </summary>
    public Transform[] LongNote;
    public Transform[] track;

    List<TouchButtonClass.FingerTouch> fingers;
    Vector2 fingerPosition;

    /// <summary>
    /// Finger position when the previous sub-segment was knocked, used to measure which way the
    /// finger moved.
    /// </summary>
    Vector2 lastPosition;
    /// <summary>
    /// Picks the hit-sound routine once. Auto plays at the timing point whether or not the note was
    /// hit. Enhance (volume 0.55) and Standard (0.3) play only on a knock that is not a miss.
    /// </summary>
    void Start()
    {
        switch (songPlayer.HitEffectSetting)
        {
            case HitEffectMode.Auto:
                playByMode = PlayHitEffectAuto;
                break;
            case HitEffectMode.Enhance:
                playByMode = PlayHitEffectEnhance;
                break;
            case HitEffectMode.Standard:
                playByMode = PlayHitEffectStandard;
                break;
            case HitEffectMode.Off:
                playByMode = DoNotPlayHitEffect;
                break;
            default:
                break;
        }
    }



    /// <summary>
    /// Must run after longNote is assigned. The first call caches the player's shared scripts from
    /// longNote.bmsPlayer. Every call clears the per-play flags, rebinds the effect, rebuilds one
    /// sheath per sub-segment, has the factory assemble the note, and places it at its track x and
    /// at the y for its insert time.
    /// </summary>
    public void Reset()
    {
        if (songPlayer == null)
        {
            songPlayer = longNote.bmsPlayer as UIJ_SongPlayer;
            judgeMessageScript = songPlayer.judgeMessageScript;
            comboScript = songPlayer.comboScript;
            noteFactory = songPlayer.noteFactory;
            trans = transform;
            headTeans = headAnimator.transform;
        }

        played = false;
        knocking = false;
        miss = false;
        endKnock = false;
        subCheck = false;

        longNoteEffectScript.SetLongNote(longNote);

        // The tracking end sits a sixteenth of a beat before EndTime; with BeatTime 0.5 s that is
        // 312500 ticks earlier. After this point Update stops tracking distance, and releasing no
        // longer ends the hold.
        checkEndTime = longNote.EndTime - (long)(songPlayer.BeatTime * 1e7f / 16f);
        // Periodic combo ticks start 900000 ticks (0.09 s) after the head.
        comboStartTime = longNote.InsertTime + 900000;

        fingers = null;
        subCheckI = 0;
        waitToDisappearTime = (long)(300f / songPlayer.GetSpeedL(longNote.EndTime));
        longNoteSubSheaths = new LongNoteSubSheath[longNote.SubCount];
        for (int i = 0; i < longNote.SubCount; i++)
        {
            longNoteSubSheaths[i] = new LongNoteSubSheath(longNote.SubList[i]);
        }
        noteFactory.AssembleLongNote(this);
        headTeans.localPosition = Vector3.zero;

        // Order 3 while scrolling; Knock raises both to 11 so a held note draws above sprites with
        // lower order.
        longNoteHeadRenderer.sortingOrder = 3;
        longNoteEndRenderer.sortingOrder = 3;
        trans.position = new Vector3(songPlayer.TrackX[longNote.Track], songPlayer.GetDistance(longNote.InsertTime), 0);
    }

    private bool PlayHitEffectAuto(long knockTime, long playTime, long insertTime)
    {
        float volume = 0.3f;
        if (!played && insertTime < playTime + BMSLib.JudgeGrade.ScriptDelay)
        {
            songPlayer.PlayNoteHitEffectSound(volume);
            return played = true;
        }
        return false;
    }

    private bool PlayHitEffectEnhance(long knockTime, long playTime, long insertTime)
    {
        float volume = 0.55f;
        if (longNote.Knocked && !miss && !played)
        {
            songPlayer.PlayNoteHitEffectSound(volume);
            return played = true;
        }
        return false;
    }

    private bool PlayHitEffectStandard(long knockTime, long playTime, long insertTime)
    {
        float volume = 0.3f;
        if (longNote.Knocked && !miss && !played)
        {
            songPlayer.PlayNoteHitEffectSound(volume);
            return played = true;
        }
        return false;
    }

    private bool DoNotPlayHitEffect(long knockTime, long playTime, long insertTime)
    {
        return false;
    }

    void Update()
    {
        if (longNote == null)
        {
            return;
        }
        // Until checkEndTime, y follows GetDistance so the note stays in step with play time.
        // After that it moves down at SpeedF units per second.
        if (songPlayer.PlayTicks < checkEndTime)
        {
            trans.position = new Vector3(trans.position.x, songPlayer.GetDistance(longNote.InsertTime), 0);
        }
        else
        {
            trans.Translate(0, Time.deltaTime * -songPlayer.SpeedF, 0);
        }

        // The result is ignored; the played flag keeps the sound to a single play.
        playByMode(longNote.KnockTime, songPlayer.PlayTicks, longNote.InsertTime);
        // Each track entry is placed from the x of its LongNote partner: x 377 gives local x -46,
        // x -360 gives 27, and any other value gives -8, all at y 740 with scale 120 by 150. The
        // comparison is exact float equality.
        for (int i = 0; i < LongNote.Length; i++)
        {
            if (LongNote[i].localPosition.x == 377)
            {
                track[i].localPosition = new Vector3(-46, 740, 0);
                track[i].localScale = new Vector3(120, 150, 1);
            }
            else if (LongNote[i].localPosition.x == -360)
            {
                track[i].localPosition = new Vector3(27, 740, 0);
                track[i].localScale = new Vector3(120, 150, 1);
            }
            else
            {
                track[i].localPosition = new Vector3(-8, 740, 0);
                track[i].localScale = new Vector3(120, 150, 1);
            }
        }

        if (longNote.Knocked)
        {
            // fingers is null after LiftUp or before a good hit, so finger tracking, sub-segment
            // judging and periodic ticks only happen during an active hold.
            if (knocking && fingers != null)
            {
                TouchButtonClass.FingerTouch onScreenFinger = null;
                for (int i = 0; i < fingers.Count; ++i)
                {
                    // With several fingers on the track, the last on-screen one in the list leads.
                    onScreenFinger = fingers[i].onScreen ? fingers[i] : onScreenFinger;
                }

                // If no finger is on screen, the last known position is kept.
                fingerPosition = onScreenFinger != null ? onScreenFinger.touch.position : fingerPosition;
                // Releasing within the final sixteenth of a beat is forgiven, and the hold runs on
                // to EndTime.
                if (onScreenFinger == null && songPlayer.PlayTicks < checkEndTime)
                {
                    LiftUp();
                    return;
                }

                // Knock always consumes sheath 0, so subCheckI is at least 1 here and
                // SubList[subCheckI - 1] is the segment just passed.
                if (subCheckI < longNote.SubCount)
                {
                    if (!subCheck)
                    {
                        // Within 1500000 ticks (0.15 s) of the next segment, the finger must have
                        // moved in the direction of the previous segment's MoveTrack. xDis /
                        // moveTrack > 0 when both have the same sign: with moveTrack 2, a move of
                        // +30 pixels passes and -30 fails. A MoveTrack of 0 needs no movement.
                        if (longNote.SubList[subCheckI].InsertTime < (songPlayer.PlayTicks + 1500000))
                        {
                            int moveTrack = longNote.SubList[subCheckI - 1].MoveTrack;
                            if (moveTrack == 0)
                            {
                                subCheck = true;
                            }
                            else
                            {
                                float xDis = fingerPosition.x - lastPosition.x;
                                if (xDis / moveTrack > 0)
                                {
                                    subCheck = true;
                                }
                            }
                        }
                    }

                    // A confirmed segment is knocked once its insert time falls within
                    // ScriptDelay. Combo is added first, then the sheath is knocked, its grade
                    // shown, and the lost deadline moved to the next segment.
                    if (subCheck && longNote.SubList[subCheckI].InsertTime < (songPlayer.PlayTicks + BMSLib.JudgeGrade.ScriptDelay))
                    {
                        lastPosition = fingerPosition;
                        comboScript.ComboCombo(longNoteSubSheaths[subCheckI].Combo);
                        longNoteSubSheaths[subCheckI++].Knock(songPlayer.PlayTicks);
                        judgeMessageScript.Play(longNoteSubSheaths[subCheckI - 1].longNoteSub.KnockGrade);
                        CcSubLostTime();
                        inARow = true;
                        subCheck = false;
                    }
                    else
                    {
                        // If the segment is unconfirmed when subLostTime passes, it is lost. The
                        // index still advances, and inARow pauses the periodic ticks.
                        if (!subCheck && subLostTime < songPlayer.PlayTicks)
                        {
                            longNoteSubSheaths[subCheckI++].Lost(songPlayer.PlayTicks);
                            CcSubLostTime();
                            inARow = false;
                        }
                    }
                }

                // While the hold is in a row, past comboStartTime and before the end, every
                // ComboInterval seconds the note's grade flashes and longNote.Combo is added. The
                // first tick waits for the BeatTime / 6 set by Knock to count down.
                if (inARow && comboStartTime < songPlayer.PlayTicks && !endKnock)
                {
                    comboCheckShift -= Time.deltaTime;
                    if (comboCheckShift < 0)
                    {
                        comboCheckShift = longNote.ComboInterval;
                        judgeMessageScript.Play(longNote.KnockGrade);
                        comboScript.ComboCombo(longNote.Combo);
                    }
                }
            }

            // This runs every frame after EndTime, even if the finger is still down; EndKnock's
            // guard limits it to one call.
            if (longNote.EndTime < songPlayer.PlayTicks)
            {
                EndKnock();
            }
        }
        else
        {
            // An unhit head 2500000 ticks (0.25 s) past its insert time is passed to Knock. miss
            // is set first so this runs once, and the Enhance and Standard sounds stay silent.
            if (!longNote.Knocked && !miss && longNote.InsertTime < songPlayer.PlayTicks - 2500000)
            {
                miss = true;
                // Vibration is skipped in the Windows editor.
                if (songPlayer.MissVibrate && Application.platform != RuntimePlatform.WindowsEditor)
                {
                    Handheld.Vibrate();
                }
                Knock(songPlayer.PlayTicks);
            }
        }
    }

    /// <summary>
    /// Judges the head through longNote.Knock; if that rejects the knock, it only reports the
    /// current Knocked state. On success it shows the grade. A grade below 4 starts the hold: it
    /// captures the track's fingers and start position, pins the head animation to the judge line,
    /// starts the effect, and knocks sub-segment 0 with one extra combo for the head. A grade of 4
    /// or worse marks a miss and breaks the combo.
    /// </summary>
    public bool Knock(long knockTime)
    {
        if (!longNote.Knock(knockTime))
        {
            return longNote.Knocked;
        }
        songPlayer.ShowComp();
        longNoteHeadRenderer.sprite = null;

        headAnimator.Play(songPlayer.GetJudgeGradeAnimStateName(longNote.KnockGrade));
        judgeMessageScript.Play(longNote.KnockGrade);
        comboCheckShift = songPlayer.BeatTime / 6f;
        if (longNote.KnockGrade < 4)
        {
            fingers = TouchButtonClass.GetFingerTouchs(longNote.Track);

            if (fingers.Count > 0)
            {
                // Both positions start at the touch-down point, so the first direction check
                // measures movement from there.
                lastPosition = fingerPosition = fingers[fingers.Count - 1].touch.position;
            }

            // Unparenting keeps the head's hit animation at the judge line while the body keeps
            // scrolling.
            headTeans.parent = null;
            headTeans.position = new Vector3(songPlayer.TrackX[longNote.Track], songPlayer.DeadLine, headTeans.position.z);
            longNoteEffectScript.Play();

            knocking = true;
            longNote.Knocking = true;

            inARow = true;
            comboScript.ComboCombo(1 + longNoteSubSheaths[subCheckI].Combo);
            longNoteSubSheaths[subCheckI++].Knock(songPlayer.PlayTicks);
            if (longNote.KnockGrade < 2)
            {
                // For grades 0 and 1, sub-segments that have already ended by this time are
                // credited instead of being lost later.
                while (subCheckI < longNote.SubCount && longNote.SubList[subCheckI].EndTime < songPlayer.PlayTicks)
                {
                    comboScript.ComboCombo(longNoteSubSheaths[subCheckI].Combo);
                    longNoteSubSheaths[subCheckI++].Knock(songPlayer.PlayTicks);
                }
            }

            // Sets the lost deadline for the first sub-segment not yet handled.
            CcSubLostTime();
            longNoteHeadRenderer.sortingOrder = 11;
            longNoteEndRenderer.sortingOrder = 11;
        }
        else
        {
            miss = true;
            comboScript.BreakCombo();
        }
        playByMode(longNote.KnockTime, songPlayer.PlayTicks, longNote.InsertTime);
        return longNote.Knocked;
    }

    /// <summary>
    /// Runs once per Reset. A hold still active with grade below 4 gets its grade shown,
    /// RemainingCombo + 1 added, the effect stopped and the end animation played at the judge line,
    /// then waits 0.6 s. Otherwise the wait is waitToDisappearTime in seconds; for example, 2000000
    /// ticks gives 0.2 s.
    /// </summary>
    void EndKnock()
    {
        if (endKnock)
        {
            return;
        }
        endKnock = true;
        float startTime = waitToDisappearTime / 1e7f;
        if (knocking && longNote.KnockGrade < 4)
        {
            judgeMessageScript.Play(longNote.KnockGrade);
            comboScript.ComboCombo(longNote.RemainingCombo + 1);
            longNoteEffectScript.Stop();
            Transform endAnimTrans = endAnimator.transform;
            endAnimTrans.parent = null;
            endAnimTrans.position = new Vector3(endAnimator.transform.position.x, songPlayer.DeadLine, endAnimTrans.position.z);

            endAnimator.Play(songPlayer.GetJudgeGradeAnimStateName(longNote.KnockGrade));
            startTime = 0.6f;
        }

        StartCoroutine(Recycle(startTime));
    }

    /// <summary>
    /// Ends the hold early. With fingers and knocking cleared, Update stops tracking for this note,
    /// and EndKnock at EndTime skips the hold reward.
    /// </summary>
    public void LiftUp()
    {
        fingers = null;
        knocking = false;
        longNote.Knocking = false;
        longNoteEffectScript.Stop();
    }


    /// <summary>
    /// Gives 900000 ticks (0.09 s) of grace: a segment at tick 5000000 is lost after 5900000,
    /// unless EndTime comes first. Once every segment is handled, subLostTime is left unchanged.
    /// </summary>
    private void CcSubLostTime()
    {
        if (subCheckI < longNote.SubCount)
        {
            subLostTime = longNote.SubList[subCheckI].InsertTime + 900000;
            subLostTime = subLostTime < longNote.EndTime ? subLostTime : longNote.EndTime;
        }
    }

    /// <summary>
    /// After the delay, detaches any sub-segment visuals still under longNoteSubParentTrans,
    /// reattaches the head and end animators under this note, returns it to the factory and
    /// deactivates it.
    /// </summary>
    IEnumerator Recycle(float time)
    {
        yield return new WaitForSeconds(time);
        if (longNote.KnockGrade < 4)
        {
            longNoteEffectScript.Stop();
        }

        for (int i = 0; i < longNoteSubSheaths.Length; i++)
        {
            if (longNoteSubSheaths[i].longNoteSubScript.Trans.parent == longNoteSubParentTrans)
            {
                longNoteSubSheaths[i].longNoteSubScript.Trans.parent = null;
            }
        }

        headTeans.parent = trans;
        endAnimator.transform.parent = trans;
        noteFactory.RecycleLongNote(this);
        gameObject.SetActive(false);
    }

    private bool PlayMode0(long knockTime, long playTime, long insertTime)
    {
        if (!played && insertTime < playTime + BMSLib.JudgeGrade.ScriptDelay)
        {
            longNote.Play();
            return played = true;
        }
        return false;
    }

    private bool PlayMode1(long knockTime, long playTime, long insertTime)
    {
        if (!played)
        {
            if (longNote.Knocked || insertTime < playTime + BMSLib.JudgeGrade.ScriptDelay)
            {
                longNote.Play();
                return played = true;
            }
        }
        return false;
    }

    private bool PlayMode2(long knockTime, long playTime, long insertTime)
    {
        if (longNote.Knocked && !miss && !played)
        {
            if (insertTime < playTime + BMSLib.JudgeGrade.ScriptDelay || insertTime < knockTime)
            {
                longNote.Play();
                return played = true;
            }
        }
        return false;
    }

    private bool PlayMode3(long knockTime, long playTime, long insertTime)
    {
        if (longNote.Knocked && !miss && !played)
        {
            longNote.Play();
            return played = true;
        }
        return false;
    }

    public void Lost(long lostTime)
    {
    }

    /// <summary>
    /// Pairs a sub-segment's data with its visual script. The getters read through to the data,
    /// while Knock and Lost go to longNoteSubScript, which must be assigned before they are called.
    /// </summary>
    internal class LongNoteSubSheath
    {
        internal BMSLib.LongNoteSub longNoteSub;
        internal UIJ_LongNoteSubScript longNoteSubScript;

        internal LongNoteSubSheath(BMSLib.LongNoteSub longNoteSub)
        {
            this.longNoteSub = longNoteSub;
        }

        internal long InsertTime
        {
            get
            {
                return longNoteSub.InsertTime;
            }
        }

        internal bool Knocked
        {
            get
            {
                return longNoteSub.Knocked;
            }
        }

        internal int Track
        {
            get
            {
                return longNoteSub.Track;
            }
        }

        internal BMSLib.NoteEntity.NoteType Type
        {
            get
            {
                return longNoteSub.Type;
            }
        }

        internal int Combo
        {
            get
            {
                return longNoteSub.Combo;
            }
        }

        internal void Knock(long knockTime)
        {
            longNoteSubScript.Knock(knockTime);
        }

        internal void Lost(long lostTime)
        {
            longNoteSubScript.Lost(lostTime);
        }
    }
}
