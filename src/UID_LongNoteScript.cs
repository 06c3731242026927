/*
 * Drives one long (hold) note from spawn to recycle. Reset binds it to its player and factory and
 * rebuilds per-sub wrappers; Update scrolls it, judges the held finger against each sub segment
 * and adds periodic hold combo. Knock judges the head: a grade below 4 starts the hold with the
 * fingers on the note's track and the follow effect, while a worse grade breaks the combo. While
 * held, each sub must be reached with the finger moving the way the previous sub moves, or it is
 * marked lost at its deadline. Passing EndTime triggers EndKnock once, which schedules Recycle to
 * hand the object back to the factory.
 */
using BMSLib;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UID_LongNoteScript : MonoBehaviour, INoteEntityScript {

    /// <summary>
    /// Pairs a sub segment's data with its display script. The properties read the data, while
    /// Knock and Lost forward to longNoteSubScript, which the constructor leaves unset and which
    /// must be assigned before either is called.
    /// </summary>
    internal class LongNoteSubSheath
    {

        internal LongNoteSub longNoteSub;
        internal UID_LongNoteSubScript longNoteSubScript;

        internal LongNoteSubSheath(LongNoteSub longNoteSub)
        {
            this.longNoteSub = longNoteSub;
        }

        internal long InsertTime
        {
            get { return longNoteSub.InsertTime; }
        }
        internal bool Knocked
        {
            get { return longNoteSub.Knocked; }
        }
        internal int Track
        {
            get { return longNoteSub.Track; }
        }
        internal NoteEntity.NoteType Type
        {
            get { return longNoteSub.Type; }
        }
        internal int Combo
        {
            get { return longNoteSub.Combo; }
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

    internal LongNoteSubSheath[] longNoteSubSheaths { get; private set; }

    private Transform trans;
    private Transform headTeans;
    public LongNote longNote;

    private UID_SongPlayer songPlayer;
    private UID_NoteFactory noteFactory;
    private UID_ComboScript comboScript;

    public UID_LongNoteEffectScript longNoteEffectScript;
    public Transform longNoteSubParentTrans;

    public Animator headAnimator, endAnimator;
    public SpriteRenderer longNoteHeadRenderer, longNoteEndRenderer;

    private PlayModeJudge playByMode;

    private bool played;
    private bool miss;
    private bool knocking;
    private bool endKnock;

    /// <summary>
    /// Ticks (10,000,000 per second, as EndKnock's conversion shows) to wait before recycling when
    /// the end is not judged as a held hit.
    /// </summary>
    internal long waitToDisappearTime; 
    /// <summary>
    /// Seconds left before the next periodic hold combo; it starts at a sixth of a beat, then
    /// refills with ComboInterval.
    /// </summary>
    private float comboCheckShift;
    /// <summary>
    /// Last tick at which lifting the finger still ends the hold; also where the note stops
    /// following GetDistance and scrolls by SpeedF.
    /// </summary>
    private long checkEndTime;
    /// <summary>
    /// Deadline for the sub at subCheckI before it is marked lost.
    /// </summary>
    private long subLostTime;
    /// <summary>
    /// Index of the next sub to judge; the head's own Knock consumes index 0.
    /// </summary>
    private int subCheckI;
    /// <summary>
    /// Set once the finger has moved the right way for the upcoming sub; cleared after each sub is
    /// knocked.
    /// </summary>
    private bool subCheck;
    /// <summary>
    /// True while subs keep being hit; gates the periodic hold combo.
    /// </summary>
    private bool inARow;
    private long comboStartTime;
    private List<TouchButtonClass.FingerTouch> fingers;
    private Vector2 fingerPosition, lastPosition;


    // Use this for initialization
    void Start () {
        switch (songPlayer.HitEffectSetting)
        {
            case HitEffectMode.Auto:
                playByMode = PlayHitEffectAuto; break;
            case HitEffectMode.Enhance:
                playByMode = PlayHitEffectEnhance; break;
            case HitEffectMode.Standard:
                playByMode = PlayHitEffectStandard; break;
            case HitEffectMode.Off:
                playByMode = DoNotPlayHitEffect; break;
        }
    }

    /// <summary>
    /// Plays the sound at 0.3 once the head is within ScriptDelay of now, hit or not; returns true
    /// only on the call that plays it.
    /// </summary>
    bool PlayHitEffectAuto(long knockTime, long playTime, long insertTime)
    {
        float hitEffectVolume = 0.3f;
        if (!played && insertTime < playTime + JudgeGrade.ScriptDelay)
        {
            songPlayer.PlayNoteHitEffectSound(hitEffectVolume);
            return played = true;
        }
        return false;
    }

    /// <summary>
    /// Enhance and Standard differ only in volume: both wait for a non-missed knock and play once.
    /// </summary>
    bool PlayHitEffectEnhance(long knockTime, long playTime, long insertTime)
    {
        float hitEffectVolume = 0.55f;
        if (longNote.Knocked && !miss && !played)
        {
            songPlayer.PlayNoteHitEffectSound(hitEffectVolume);
            return played = true;
        }
        return false;
    }
    bool PlayHitEffectStandard(long knockTime, long playTime, long insertTime)
    {
        float hitEffectVolume = 0.3f;
        if (longNote.Knocked && !miss && !played)
        {
            songPlayer.PlayNoteHitEffectSound(hitEffectVolume);
            return played = true;
        }
        return false;
    }
    bool DoNotPlayHitEffect(long knockTime, long playTime, long insertTime)
    {
        return false;
    }

    /// <summary>
    /// Prepares the object for a new note, so longNote must be set first. The first call caches the
    /// player, factory, combo display and transforms. The sub wrappers are rebuilt before
    /// AssembleLongNote receives this object.
    /// </summary>
    public void Reset()
    {
        if (songPlayer == null)
        {
            songPlayer = longNote.bmsPlayer as UID_SongPlayer;
            noteFactory = songPlayer.noteFactory;

            comboScript = songPlayer.comboScript;
            trans = transform;
            headTeans = headAnimator.transform;
        }
        played = false;
        knocking = false;
        miss = false;
        endKnock = false;
        longNoteEffectScript.SetLongNote(longNote);
        // One sixteenth of a beat before the end: a BeatTime of 0.5 s gives 5,000,000 / 16 =
        // 312,500 ticks.
        checkEndTime = longNote.EndTime - (long)(songPlayer.BeatTime * 10000000 / 16);
        // Periodic hold combo starts 900,000 ticks (0.09 s) after the head.
        comboStartTime = longNote.InsertTime + 900000;
        fingers = null;

        subCheckI = 0;
        subCheck = false;

        waitToDisappearTime = (long)(300 / songPlayer.GetSpeedL(longNote.EndTime));

        longNoteSubSheaths = new LongNoteSubSheath[longNote.SubCount];
        for (int i = 0; i < longNote.SubCount; i++)
        {
            longNoteSubSheaths[i] = new LongNoteSubSheath(longNote.SubList[i]);
        }

        noteFactory.AssembleLongNote(this);

        headTeans.localPosition = Vector3.zero;
        trans.position = new Vector3(songPlayer.TrackX[longNote.Track], songPlayer.GetDistance(longNote.InsertTime), 0);
    }

    // Update is called once per frame
    void Update ()
    {

        {
            if (longNote == null)
                return;

            

            // Until checkEndTime the head follows the scroll distance of its insert time; after
            // that, the body moves down at SpeedF per second.
            if (songPlayer.PlayTicks < checkEndTime)
            {
                trans.position = new Vector3(trans.position.x,
                    songPlayer.GetDistance(longNote.InsertTime), 0);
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
                    // Takes the last on-screen finger in the list; if none is on screen, the
                    // previous position is kept.
                    TouchButtonClass.FingerTouch onScreen = null;
                    for (int i = 0; i < fingers.Count; i++)
                    {
                        onScreen = fingers[i].onScreen ? fingers[i] : onScreen;
                    }
                    fingerPosition = onScreen == null ? fingerPosition : onScreen.touch.position;

                    // Lifting is tolerated only in the last sixteenth of a beat before EndTime.
                    if (onScreen == null && songPlayer.PlayTicks < checkEndTime)
                    {
                        LiftUp();
                        return;
                    }

                    if (subCheckI < longNote.SubCount)
                    {
                        // The direction check opens 1,500,000 ticks before the sub. subCheckI is
                        // at least 1 here because the head's Knock already consumed sub 0.
                        if (!subCheck && longNote.SubList[subCheckI].InsertTime <
                            songPlayer.PlayTicks + 1500000)
                        {
                            int move = longNote.SubList[subCheckI - 1].MoveTrack;
                            if (move == 0)
                            {
                                subCheck = true;
                            }
                            else
                            {
                                float fingerMove = fingerPosition.x - lastPosition.x;
                                // Signs must agree: a move of -1 and a finger shift of -30 give
                                // 30, which passes; no horizontal shift gives 0, which does not.
                                if (fingerMove / move > 0)
                                    subCheck = true;
                            }
                        }
                        // A sub that passed the check is knocked once it is within ScriptDelay. An
                        // unchecked one is marked lost when subLostTime passes, which also stops
                        // the periodic combo.
                        if (subCheck && longNote.SubList[subCheckI].InsertTime <
                            songPlayer.PlayTicks + JudgeGrade.ScriptDelay)
                        {
                            lastPosition = fingerPosition;
                            comboScript.ComboCombo(longNoteSubSheaths[subCheckI].Combo);
                            longNoteSubSheaths[subCheckI++].Knock(songPlayer.PlayTicks);
                            songPlayer.judgeMessageScript.Play(longNoteSubSheaths[subCheckI - 1].longNoteSub.KnockGrade);
                            CcSubLostTime();
                            inARow = true;
                            subCheck = false;
                        }
                        else if (!subCheck && subLostTime < songPlayer.PlayTicks)
                        {
                            longNoteSubSheaths[subCheckI++].Lost(songPlayer.PlayTicks);
                            CcSubLostTime();
                            inARow = false;
                        }
                    }
                    // Each time the countdown drops below zero it is refilled with ComboInterval
                    // and longNote.Combo is added.
                    if (inARow && comboStartTime < songPlayer.PlayTicks && !endKnock)
                    {
                        comboCheckShift -= Time.deltaTime;
                        if (comboCheckShift < 0)
                        {
                            comboCheckShift = longNote.ComboInterval;
                            songPlayer.judgeMessageScript.Play(longNote.KnockGrade);
                            comboScript.ComboCombo(longNote.Combo);
                        }

                    }
                }
                // Runs whenever the head was knocked, held or not; EndKnock ignores repeat calls.
                if (longNote.EndTime < songPlayer.PlayTicks)
                {
                    EndKnock();
                }
            }
            else
            {
                if (!longNote.Knocked && !miss)
                {
                    // If the note is still unhit 2,500,000 ticks past its insert time, it is
                    // judged late through Knock at the current tick, with an optional vibration
                    // outside the Windows editor.
                    if (longNote.InsertTime < songPlayer.PlayTicks - 2500000)
                    {
                        miss = true;
                        if (songPlayer.MissVibrate && Application.platform != RuntimePlatform.WindowsEditor)
                            Handheld.Vibrate();
                        Knock(songPlayer.PlayTicks);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Judges the head; if longNote.Knock rejects the time, nothing else changes and the current
    /// Knocked state is returned.
    /// </summary>
    public bool Knock(long knockTime)
    {
        if (!longNote.Knock(knockTime))
        {
            return longNote.Knocked;
        }
        headAnimator.SetBool(longNote.KnockGrade.ToString(), true);
        songPlayer.judgeMessageScript.Play(longNote.KnockGrade);
        comboCheckShift = songPlayer.BeatTime / 6;

        // Grades below 4 start the hold; the rest mark a miss and break the combo.
        if (longNote.KnockGrade < 4)
        {
            
            fingers = TouchButtonClass.GetFingerTouchs(longNote.Track);
            if (fingers.Count > 0)
            {
                // Both positions start at the last finger on the track, so the first direction
                // check measures movement from the press.
                lastPosition = fingerPosition = fingers[fingers.Count - 1].touch.position;
            }
            headTeans.parent = null;
            headTeans.position = new Vector3(songPlayer.TrackX[longNote.Track],
                songPlayer.DeadLine, headTeans.position.z);
            longNoteEffectScript.Play();
            knocking = true;
            longNote.Knocking = true;
            inARow = true;
            // Adds the head's own hit plus sub 0's combo; the note needs at least one sub for this
            // index.
            comboScript.ComboCombo(1 + longNoteSubSheaths[subCheckI].Combo);
            longNoteSubSheaths[subCheckI++].Knock(songPlayer.PlayTicks);
            // For grades 0 and 1, subs whose end already lies before the knock tick are knocked at
            // once.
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
        // Lets Enhance and Standard play their sound on the knock frame.
        playByMode(longNote.KnockTime, songPlayer.PlayTicks, longNote.InsertTime);
        return longNote.Knocked;
    }

    /// <summary>
    /// Runs once. A held hit adds RemainingCombo + 1, shows the end animation at the dead line and
    /// recycles after 0.6 s; otherwise recycling waits waitToDisappearTime converted to seconds.
    /// </summary>
    private void EndKnock()
    {
        if (endKnock)
            return;
        endKnock = true;

        float recycleTime = waitToDisappearTime / 10000000f;

        if (knocking && longNote.KnockGrade < 4)
        {
            songPlayer.judgeMessageScript.Play(longNote.KnockGrade);
            comboScript.ComboCombo(longNote.RemainingCombo + 1);
            longNoteEffectScript.Stop();

            Transform endTrans = endAnimator.transform;
            endTrans.parent = null;
            endTrans.position = new Vector3(endAnimator.transform.position.x, songPlayer.DeadLine, endTrans.position.z);
            endAnimator.SetBool(longNote.KnockGrade.ToString(), true);

            recycleTime = 0.6f;
        }
        StartCoroutine(Recycle(recycleTime));
    }

    /// <summary>
    /// With fingers cleared, Update skips the whole hold block, so remaining subs are neither
    /// knocked nor marked lost and no periodic combo is added; EndKnock still runs after EndTime.
    /// </summary>
    public void LiftUp()
    {
        fingers = null;
        knocking = false;
        longNote.Knocking = false;

        longNoteEffectScript.Stop();

    }

    /// <summary>
    /// Sets the next sub's deadline to 900,000 ticks after it, capped at EndTime: a sub at
    /// 10,000,000 and an end at 10,500,000 give 10,500,000. Leaves subLostTime unchanged once all
    /// subs are consumed.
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
    /// After the delay, sub scripts still under longNoteSubParentTrans are detached, head and end
    /// go back under the root, and the grade's animator flags are cleared. The object then returns
    /// to the factory inactive. A second Stop after EndKnock has no effect.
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
        headAnimator.SetBool(longNote.KnockGrade.ToString(), false);
        endAnimator.SetBool(longNote.KnockGrade.ToString(), false);
        noteFactory.RecycleLongNote(this);
        gameObject.SetActive(false);
    }

    /// <summary>
    /// These variants call longNote.Play() instead of a sound. Mode 0 plays once when the head
    /// comes within ScriptDelay, regardless of input.
    /// </summary>
    bool PlayMode0(long knockTime, long playTime, long insertTime)
    {
        if (!played && insertTime < playTime + JudgeGrade.ScriptDelay)
        {
            longNote.Play();
            return played = true;
        }
        return false;
    }
    /// <summary>
    /// Mode 1 also plays as soon as the head is knocked, even early.
    /// </summary>
    bool PlayMode1(long knockTime, long playTime, long insertTime)
    {
        if (!played && (longNote.Knocked || insertTime <
            playTime + JudgeGrade.ScriptDelay))
        {
            longNote.Play();
            return played = true;
        }
        return false;
    }
    /// <summary>
    /// Mode 2 needs a non-missed knock, then plays once the head is due or the knock came after the
    /// insert time.
    /// </summary>
    bool PlayMode2(long knockTime, long playTime, long insertTime)
    {
        if (longNote.Knocked && !miss && !played && (insertTime < playTime +
            JudgeGrade.ScriptDelay || insertTime < knockTime))
        {
            longNote.Play();
            return played = true;
        }
        return false;
    }
    /// <summary>
    /// Mode 3 plays on any non-missed knock.
    /// </summary>
    bool PlayMode3(long knockTime, long playTime, long insertTime)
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


}
