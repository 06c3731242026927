/*
 * Runs one pooled long note from head press to recycle. Knock judges the head: a hit starts
 * holding, scores the first sub segment, detaches the head animator and starts the hold effect,
 * while a miss breaks the combo. While the note is held, Update follows the last on-screen finger
 * on the track and knocks each later sub once the finger has moved the way the previous sub
 * requires. It loses subs that miss their deadline and ticks the hold combo. Past EndTime,
 * EndKnock scores the rest, and Recycle later returns the note and its mask camera to the factory.
 * Reset must run first for each note.
 */
using UnityEngine;
using System.Collections;
using BMSLib;

public class UIH_LongNoteScript : MonoBehaviour, INoteEntityScript
{
    Transform trans;
    Transform headTeans;
    public LongNote longNote;
    UIH_SongPlayer songPlayer;
    UIH_NoteFactory noteFactory;
    UIH_ComboScript comboScript;
    /// <summary>
    /// One wrapper per sub segment, rebuilt by each Reset; the Knock and Lost forwarders need
    /// longNoteSubScript set first.
    /// </summary>
    internal LongNoteSubSheath[] longNoteSubSheaths { get; private set; }
    public UIH_LongNoteEffectScript longNoteEffectScript;
    public Transform longNoteSubParentTrans;
    public Animator headAnimator;
    public Animator endAnimator;
    PlayModeJudge playByMode;
    internal Camera maskCamera;
    float maskNearClipPlane;
    bool played;
    bool miss;
    bool knocking;
    /// <summary>
    /// Ticks to wait before recycling when the note ends without being held; EndKnock turns it into
    /// seconds by dividing by 10,000,000.
    /// </summary>
    internal long waitToDisappearTime;
    float comboCheckShift;
    /// <summary>
    /// From this tick on, the body stops tracking GetDistance and slides down at SpeedF, and losing
    /// the finger no longer calls LiftUp.
    /// </summary>
    long checkEndTime;
    long subLostTime;
    int subCheckI;
    /// <summary>
    /// Set once the finger has moved the way the previous segment requires; cleared after each sub
    /// is knocked.
    /// </summary>
    bool subCheck;
    /// <summary>
    /// While true the periodic hold combo keeps ticking; a lost sub clears it until the next sub is
    /// knocked.
    /// </summary>
    bool inARow;
    bool endKnock;
    long comboStartTime;
    System.Collections.Generic.List<TouchButtonClass.FingerTouch> fingers;
    Vector2 fingerPosition;
    Vector2 lastPosition;
    internal class LongNoteSubSheath
    {
        internal LongNoteSubSheath(LongNoteSub longNoteSub)
        {
            this.longNoteSub = longNoteSub;
        }
        internal long InsertTime { get { return longNoteSub.InsertTime; } }
        internal bool Knocked { get { return longNoteSub.Knocked; } }
        internal int Track { get { return longNoteSub.Track; } }
        internal NoteEntity.NoteType Type { get { return longNoteSub.Type; } }
        internal int Combo { get { return longNoteSub.Combo; } }
        internal LongNoteSub longNoteSub;
        internal UIH_LongNoteSubScript longNoteSubScript;
        internal void Knock(long knockTime)
        {
            longNoteSubScript.Knock(knockTime);
        }
        internal void Lost(long lostTime)
        {
            longNoteSubScript.Lost(lostTime);
        }
    }
    // Use this for initialization
    void Start()
    {
        // Reads songPlayer, which only Reset assigns, so Reset has to run before this object's
        // first frame.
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
        }
    }
    /// <summary>
    /// Each effect delegate plays the hit sound at most once per Reset through the played flag.
    /// Auto fires when the head comes within ScriptDelay of play time, hit or not, while Enhance
    /// and Standard wait for a successful knock and differ only in volume.
    /// </summary>
    bool PlayHitEffectAuto(long knockTime, long playTime, long insertTime)
    {
        const float voice = 0.3f;
        if (!played && insertTime < playTime + JudgeGrade.ScriptDelay)
        {
            songPlayer.PlayNoteHitEffectSound(voice);
            return played = true;
        }
        return false;
    }
    bool PlayHitEffectEnhance(long knockTime, long playTime, long insertTime)
    {
        const float voice = 0.55f;
        if (longNote.Knocked && !miss && !played)
        {
            songPlayer.PlayNoteHitEffectSound(voice);
            return played = true;
        }
        return false;
    }
    bool PlayHitEffectStandard(long knockTime, long playTime, long insertTime)
    {
        const float voice = 0.3f;
        if (longNote.Knocked && !miss && !played)
        {
            songPlayer.PlayNoteHitEffectSound(voice);
            return played = true;
        }
        return false;
    }
    bool DoNotPlayHitEffect(long knockTime, long playTime, long insertTime)
    {
        return false;
    }

    /// <summary>  初始化  </summary>
    public void Reset()
    {
        if (songPlayer == null)
        {
            songPlayer = longNote.bmsPlayer as UIH_SongPlayer;
            noteFactory = songPlayer.noteFactory;
            comboScript = songPlayer.comboScript;
            trans = transform;
            headTeans = headAnimator.transform;
        }
        played = false;
        knocking = false;
        miss = false;
        endKnock = false;
        subCheck = false;
        longNoteEffectScript.SetLongNote(longNote);
        // Holding ends one sixteenth of a beat early: with BeatTime 0.5 the point is 0.5 *
        // 10,000,000 / 16 = 312,500 ticks before EndTime.
        checkEndTime = longNote.EndTime - (long)(songPlayer.BeatTime * 10000000 / 16f);
        comboStartTime = longNote.InsertTime + 900000;
        fingers = null;
        subCheckI = 0;
        waitToDisappearTime = (long)(300 / songPlayer.GetSpeedL(longNote.EndTime));
        maskNearClipPlane = -713 - songPlayer.DeadLine;
        longNoteSubSheaths = new LongNoteSubSheath[longNote.SubCount];
        for (int i = 0; i < longNote.SubCount; i++)
        {
            longNoteSubSheaths[i] = new LongNoteSubSheath(longNote.SubList[i]);
        }

        headTeans.localPosition = Vector3.zero;
        headAnimator.StopPlayback();
        endAnimator.StopPlayback();
        trans.position = new Vector3(songPlayer.TrackX[longNote.Track], songPlayer.GetDistance(longNote.InsertTime), 0);
    }
    void Update()
    {
        if (longNote == null)
        {
            return;
        }
        // Before checkEndTime the body is placed from the note's time each frame; after it, the
        // body just moves down by SpeedF per second.
        if (songPlayer.PlayTicks < checkEndTime)
        {
            trans.position = new Vector3(trans.position.x, songPlayer.GetDistance(longNote.InsertTime), 0);
        }
        else
        {
            trans.Translate(0, Time.deltaTime * -songPlayer.SpeedF, 0);
        }

        playByMode(longNote.KnockTime, songPlayer.PlayTicks, longNote.InsertTime);
        if (longNote.Knocked)
        {
            if (knocking && fingers != null)
            {
                TouchButtonClass.FingerTouch finger = null;
                for (int i = 0; i < fingers.Count; i++)
                {
                    // Keeps the last finger in the list that is still on screen, or null if none
                    // is.
                    finger = fingers[i].onScreen ? fingers[i] : finger;
                }
                fingerPosition = finger != null ? finger.touch.position : fingerPosition;
                // Losing every finger lifts the note only before checkEndTime; in the last
                // sixteenth of a beat the hold continues without a finger.
                if (finger == null && songPlayer.PlayTicks < checkEndTime)
                {
                    LiftUp();
                }

                else
                {
                    if (subCheckI < longNote.SubCount)
                    {
                        // Direction check opens 1,500,000 ticks before the sub's time. subCheckI
                        // is at least 1 here because Knock judges sub 0 before setting knocking.
                        if (!subCheck && longNote.SubList[subCheckI].InsertTime < songPlayer.PlayTicks + 1500000)
                        {
                            int lastTrack = longNote.SubList[subCheckI - 1].MoveTrack;
                            if (lastTrack == 0)
                            {
                                subCheck = true;
                            }
                            else
                            {
                                float px = fingerPosition.x - lastPosition.x;
                                // Finger x movement since the last judged sub must share the sign
                                // of MoveTrack: MoveTrack -1 with px -20 gives 20 > 0 and passes,
                                // while px +20 fails.
                                if (px / lastTrack > 0)
                                {
                                    subCheck = true;
                                }
                            }
                        }
                        // With the direction confirmed, the sub is knocked once its time is within
                        // ScriptDelay; its combo is added, the effect flashes and the next lost
                        // deadline is set.
                        if (subCheck && longNote.SubList[subCheckI].InsertTime < songPlayer.PlayTicks + JudgeGrade.ScriptDelay)
                        {
                            lastPosition = fingerPosition;
                            comboScript.ComboCombo(longNoteSubSheaths[subCheckI].Combo);
                            longNoteSubSheaths[subCheckI++].Knock(songPlayer.PlayTicks);
                            songPlayer.judgeMessageScript.Play(longNoteSubSheaths[subCheckI - 1].longNoteSub.KnockGrade, longNote.Track);
                            longNoteEffectScript.CheckPoint();
                            CcSubLostTime();
                            inARow = true;
                            subCheck = false;
                        }
                        else if (!subCheck && subLostTime < songPlayer.PlayTicks)
                        {
                            // Reached when the direction was not confirmed by subLostTime: the sub
                            // is lost and the hold combo pauses until another sub is knocked.
                            longNoteSubSheaths[subCheckI++].Lost(songPlayer.PlayTicks);
                            CcSubLostTime();
                            inARow = false;
                        }
                    }
                    if (inARow && comboStartTime < songPlayer.PlayTicks && !endKnock)
                    {
                        // comboCheckShift counts down in seconds; each time it passes zero, Combo
                        // is added, the grade is shown and the timer is refilled with
                        // ComboInterval.
                        comboCheckShift -= Time.deltaTime;
                        if (comboCheckShift < 0)
                        {
                            comboCheckShift = longNote.ComboInterval;
                            songPlayer.judgeMessageScript.Play(longNote.KnockGrade, longNote.Track);
                            comboScript.ComboCombo(longNote.Combo);
                        }
                    }
                }
            }
            else
            {
                // Reached while knocked but not holding: the value rises by SpeedF per second and
                // is capped at 0, so the near plane shrinks toward 262, e.g. -100 gives sqrt(262²
                // + 100²) ≈ 280.
                maskNearClipPlane -= Time.deltaTime * -songPlayer.SpeedF;
                maskNearClipPlane = maskNearClipPlane > 0 ? 0 : maskNearClipPlane;
                maskCamera.nearClipPlane = Mathf.Sqrt(262 * 262 + maskNearClipPlane * maskNearClipPlane);
            }
            if (longNote.EndTime < songPlayer.PlayTicks)
            {
                EndKnock();
            }
        }
        else
        {
            // Auto-miss: 2,500,000 ticks after the head time with no knock, the note is flagged
            // and sent through Knock with the current time.
            if (!longNote.Knocked && !miss && longNote.InsertTime < songPlayer.PlayTicks - 2500000)
            {
                miss = true;
                if (songPlayer.MissVibrate && Application.platform != RuntimePlatform.WindowsEditor)
                {
                    Handheld.Vibrate();
                }
                Knock(songPlayer.PlayTicks);
            }
        }
    }
    /// <summary>
    /// Judges the head press. When longNote.Knock rejects the time nothing else happens and the
    /// current Knocked state is returned. Grades below 4 start holding; grade 4 and above count as
    /// a miss and break the combo.
    /// </summary>
    public bool Knock(long knockTime)
    {
        if (!longNote.Knock(knockTime))
        {
            return longNote.Knocked;
        }
        headAnimator.Play(songPlayer.GetJudgeGradeAnimStateName(longNote.KnockGrade));
        songPlayer.judgeMessageScript.Play(longNote.KnockGrade, longNote.Track);
        comboCheckShift = songPlayer.BeatTime / 6;
        if (longNote.KnockGrade < 4)
        {
            // The newest touch on the track becomes both the current and the reference finger
            // position for the first direction check.
            fingers = TouchButtonClass.GetFingerTouchs(longNote.Track);
            if (fingers.Count > 0)
            {
                lastPosition = fingerPosition = fingers[fingers.Count - 1].touch.position;
            }
            headTeans.parent = null;
            headTeans.position = new Vector3(songPlayer.TrackX[longNote.Track], songPlayer.DeadLine, headTeans.position.z);
            longNoteEffectScript.Play();
            knocking = true;
            longNote.Knocking = true;
            inARow = true;
            // Head and sub 0 are scored together as one combo plus sub 0's own, which needs at
            // least one sub.
            comboScript.ComboCombo(1 + longNoteSubSheaths[subCheckI].Combo);
            longNoteSubSheaths[subCheckI++].Knock(songPlayer.PlayTicks);
            // Grades 0 and 1 also catch up on subs whose EndTime has already passed, knocking them
            // at once.
            if (longNote.KnockGrade < 2)
            {
                while (subCheckI < longNote.SubCount && longNote.SubList[subCheckI].EndTime < songPlayer.PlayTicks)
                {
                    comboScript.ComboCombo(longNoteSubSheaths[subCheckI].Combo);
                    longNoteSubSheaths[subCheckI++].Knock(songPlayer.PlayTicks);
                }
            }
            CcSubLostTime();
        }
        else
        {
            miss = true;
            comboScript.BreakCombo();
        }
        // Called again here so Enhance and Standard play the sound on the knock frame.
        playByMode(longNote.KnockTime, songPlayer.PlayTicks, longNote.InsertTime);
        return longNote.Knocked;
    }
    public void Lost(long lostTime)
    {
    }
    void EndKnock()
    {
        if (endKnock)
        {
            return;
        }
        endKnock = true;
        // Default delay for an unheld end, in seconds; a held hit uses 0.6 s instead so the end
        // animation can play.
        float resetTime = waitToDisappearTime / 10000000.0f;
        if (knocking && longNote.KnockGrade < 4)
        {
            songPlayer.judgeMessageScript.Play(longNote.KnockGrade, longNote.Track);
            comboScript.ComboCombo(longNote.RemainingCombo + 1);
            longNoteEffectScript.Stop();
            Transform transa = endAnimator.transform;
            // Detached from the body so the end animation stays at DeadLine while the body keeps
            // moving.
            transa.parent = null;
            transa.position = new Vector3(endAnimator.transform.position.x, songPlayer.DeadLine, transa.position.z);
            endAnimator.Play(songPlayer.GetJudgeGradeAnimStateName(longNote.KnockGrade));
            resetTime = 0.6f;
        }
        StartCoroutine(Recycle(resetTime));
    }
    /// <summary>
    /// Clearing knocking sends later Updates into the mask branch and stops sub and hold combo
    /// judging.
    /// </summary>
    public void LiftUp()
    {
        fingers = null;
        knocking = false;
        longNote.Knocking = false;
        longNoteEffectScript.Stop();
    }
    void CcSubLostTime()
    {
        // Sub lost deadline: 900,000 ticks after the next sub's time, capped at EndTime; left
        // unchanged once no sub remains.
        if (subCheckI < longNote.SubCount)
        {
            subLostTime = longNote.SubList[subCheckI].InsertTime + 900000;
            subLostTime = subLostTime < longNote.EndTime ? subLostTime : longNote.EndTime;
        }
    }
    System.Collections.IEnumerator Recycle(float time)
    {
        yield return new WaitForSeconds(time);
        if (longNote.KnockGrade < 4)
        {
            longNoteEffectScript.Stop();
        }
        for (int i = 0; i < longNoteSubSheaths.Length; i++)
        {
            // Sub scripts still parented under longNoteSubParentTrans are detached so they do not
            // go inactive with this object.
            if (longNoteSubSheaths[i].longNoteSubScript.Trans.parent == longNoteSubParentTrans)
            {
                longNoteSubSheaths[i].longNoteSubScript.Trans.parent = null;
            }
        }
        // Head and end animators were detached during play; they are reattached before the object
        // returns to the pool.
        headTeans.parent = trans;
        endAnimator.transform.parent = trans;
        noteFactory.RecycleMaskCamera(maskCamera);
        noteFactory.RecycleLongNote(this);
        gameObject.SetActive(false);
    }
    bool PlayMode0(long knockTime, long playTime, long insertTime)
    {
        if (!played && insertTime < playTime + JudgeGrade.ScriptDelay)
        {
            longNote.Play();
            return played = true;
        }
        return false;
    }
    bool PlayMode1(long knockTime, long playTime, long insertTime)
    {
        if (!played)
        {
            if (longNote.Knocked || insertTime < playTime + JudgeGrade.ScriptDelay)
            {
                longNote.Play();
                return played = true;
            }
        }
        return false;
    }
    bool PlayMode2(long knockTime, long playTime, long insertTime)
    {
        if (longNote.Knocked && !miss && !played)
        {
            if (insertTime < playTime + JudgeGrade.ScriptDelay || insertTime < knockTime)
            {
                longNote.Play();
                return played = true;
            }
        }
        return false;
    }
    bool PlayMode3(long knockTime, long playTime, long insertTime)
    {
        if (longNote.Knocked && !miss && !played)
        {
            longNote.Play();
            return played = true;
        }
        return false;
    }
}
