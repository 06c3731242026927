/*
 * Drives one long note on screen from the moment it is reset to the moment it is recycled. Reset
 * caches the player's shared scripts and builds one LongNoteSubSheath per sub. It also hands
 * itself to the note factory for assembly and places the note. Each Update moves the note, plays
 * the hit sound through the delegate chosen in Start, and tracks the held finger. While the note
 * is held, it knocks or loses the subs in order and adds timed combo ticks. Knock starts the hold,
 * LiftUp ends it early, and EndKnock plays the result and schedules Recycle, which detaches
 * children and returns the object to the factory. Times are in ticks, 10,000,000 per second, as
 * the division in EndKnock shows.
 */
using BMSLib;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UIE_LongNoteScript : MonoBehaviour, INoteEntityScript
{
    /// <summary>
    /// Cached in Reset; Knock and EndKnock unparent the head and end animator objects, and Recycle
    /// reparents them to this transform.
    /// </summary>
    Transform trans;
    Transform headTeans;
    Transform headRendererTrans;
    public SpriteRenderer longNoteHeadRenderer;
    public SpriteRenderer longNoteEndRenderer;
    public Animator headAnimator;
    public Animator endAnimator;

    /// <summary>
    /// Receives the long note in Reset and is started, ticked and stopped as the hold begins,
    /// advances and ends.
    /// </summary>
    public UIE_LongNoteEffectScript longNoteEffectScript;
    public Transform longNoteSubParentTrans;

    internal LongNote longNote;
    UIE_SongPlayer songPlayer;
    UIE_NoteFactory noteFactory;
    UIE_JudgeMessageScript judgeMessageScript;
    UIE_ComboScript comboScript;

    internal LongNoteSubSheath[] longNoteSubSheaths { get; private set; }
    PlayModeJudge playByMode;

    /// <summary>
    /// Set once the hit sound has played, so the delegate plays it at most once per Reset.
    /// </summary>
    bool played;
    bool miss;

    /// <summary>
    /// True from a successful Knock until LiftUp; the finger, sub and combo checks in Update run
    /// only while it is true and fingers is non-null.
    /// </summary>
    bool knocking;
    bool endKnock;

    internal long waitToDisappearTime;
    float comboCheckShift;

    /// <summary>
    /// Past this tick the note stops tracking InsertTime and slides down on its own, and a lifted
    /// finger no longer ends the hold.
    /// </summary>
    long checkEndTime;
    long subLostTime;

    /// <summary>
    /// Index of the next sub to judge; Knock moves it past the first sub, so the sub loop always
    /// sees a value of at least 1.
    /// </summary>
    int subCheckI;
    /// <summary>
    /// Set when the finger's sideways movement has been accepted for the current sub, and cleared
    /// after that sub is knocked.
    /// </summary>
    bool subCheck;

    /// <summary>
    /// True while no sub has been lost since the last knock; it gates the periodic combo ticks.
    /// </summary>
    bool inARow;
    long comboStartTime;

    List<TouchButtonClass.FingerTouch> fingers;
    Vector2 fingerPosition;
    Vector2 lastPosition;

    /// <summary>
    /// Reads songPlayer, which Reset assigns, so Reset must run before the first frame of this
    /// component.
    /// </summary>
    private void Start()
    {
        switch (songPlayer.HitEffectSetting)
        {
            case HitEffectMode.Auto: playByMode = PlayHitEffectAuto; break;
            case HitEffectMode.Enhance: playByMode = PlayHitEffectEnhance; break;
            case HitEffectMode.Standard: playByMode = PlayHitEffectStandard; break;
            case HitEffectMode.Off: playByMode = DoNotPlayHitEffect;break;
        }
        headRendererTrans = longNoteHeadRenderer.transform;
    }

    bool PlayHitEffectAuto(long knockTime, long playTime, long insertTime)
    {
        float vol = 0.3f;

        if (!played && insertTime < playTime + JudgeGrade.ScriptDelay)
        {
            songPlayer.PlayNoteHitEffectSound(vol);
            return played = true;
        }
        return false;
    }

    bool PlayHitEffectEnhance(long knockTime, long playTime, long insertTime)
    {
        float vol = 0.55f;

        if (longNote.Knocked && !miss && !played)
        {
            songPlayer.PlayNoteHitEffectSound(vol);
            return played = true;
        }
        return false;
    }

    bool PlayHitEffectStandard(long knockTime, long playTime, long insertTime)
    {
        float vol = 0.3f;
        if (longNote.Knocked && !miss && !played)
        {
            songPlayer.PlayNoteHitEffectSound(vol);
            return played = true;
        }
        return false;
    }

    bool DoNotPlayHitEffect(long knockTime, long playTime, long insertTime)
    {
        return false;
    }

    /// <summary>
    /// The player's shared scripts are fetched only on the first reset; the rest of the state is
    /// cleared on every reuse from the pool.
    /// </summary>
    public void Reset()
    {
        if (songPlayer == null)
        {
            songPlayer = longNote.bmsPlayer as UIE_SongPlayer;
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

        longNoteEffectScript.SetLongNote(longNote);

        // One sixteenth of BeatTime, converted to ticks, before the end; for example, a BeatTime
        // of 0.5 gives 312,500 ticks.
        checkEndTime = longNote.EndTime- (long)(songPlayer.BeatTime * 10000000f / 16f);
        // Combo ticks begin 0.09 s (900,000 ticks) after the note's start.
        comboStartTime = longNote.InsertTime + 900000L;

        fingers = null;
        subCheckI = 0;
        subCheck = false;

        // The disappear delay is in ticks and shrinks as the speed at EndTime grows; EndKnock
        // converts it to seconds.
        waitToDisappearTime = (long)(300f / songPlayer.GetSpeedL(longNote.EndTime));

        longNoteSubSheaths = new LongNoteSubSheath[longNote.SubCount];
        for (int i=0;i<longNote.SubCount;i++)
        {
            longNoteSubSheaths[i] = new LongNoteSubSheath(longNote.SubList[i]);
        }

        // Runs after the sheaths exist, because the factory receives this script with the array
        // already filled.
        noteFactory.AssembleLongNote(this);

        headTeans.localPosition = Vector3.zero;

        trans.position = new Vector3(songPlayer.TrackX[longNote.Track], songPlayer.GetDistance(longNote.InsertTime), 0);
    }

    private void Update()
    {
        if (longNote == null) { return; }

        // Until checkEndTime the note is placed each frame at the distance of its start time.
        // After that it falls at SpeedF units per second, so the tail keeps moving as the hold
        // finishes.
        if (songPlayer.PlayTicks < checkEndTime)
        {
            trans.position = new Vector3(trans.position.x, songPlayer.GetDistance(longNote.InsertTime), 0);
        }
        else
        {
            trans.Translate(0, Time.deltaTime * -songPlayer.SpeedF, 0);
        }

        // Until the head is hit, it keeps camera-distance scaling, enlarged by 1.2, and stays
        // registered with the touch controller.
        if (!longNote.Knocked)
        {
            float uieLookScale;
            uieLookScale = songPlayer.GetUIELookScale1(Vector3.Distance(Camera.main.transform.position, trans.position))*1.2f;
            headRendererTrans.localScale = new Vector3(uieLookScale, uieLookScale, 1);

            songPlayer.touchController.Carrying(longNote);
        }

        playByMode(longNote.KnockTime, songPlayer.PlayTicks, longNote.InsertTime);

        if (longNote.Knocked)
        {
            // Takes the last finger in the list that is still on screen; if none is,
            // fingerPosition keeps its previous value.
            if (knocking && fingers != null)
            {
                TouchButtonClass.FingerTouch fingerTouch = null;
                for (int i = 0; i < fingers.Count; i++)
                {
                    fingerTouch = fingers[i].onScreen ? fingers[i] : fingerTouch;
                }
                fingerPosition = fingerTouch != null ? fingerTouch.touch.position : fingerPosition;

                //KnockingStopCkeck
                if (fingerTouch == null && songPlayer.PlayTicks < checkEndTime)
                {
                    LiftUp();
                    return;
                }

                //SubNoteCheck
                if (subCheckI < longNote.SubCount)
                {
                    // From 0.15 s before a sub's time, the finger must move sideways in the same
                    // direction as the previous sub's MoveTrack. For example, a MoveTrack of -1
                    // and a finger moving -40 px give 40 > 0, which passes.
                    if (!subCheck&&longNote.SubList[subCheckI].InsertTime < songPlayer.PlayTicks + 1500000L)
                    {
                        int prevT = longNote.SubList[subCheckI - 1].MoveTrack;
                        if (prevT == 0)
                        {
                            //횡축 이동이 없으면 다음 인덱스 노트 바로 체크
                            subCheck = true;
                        }
                        else
                        {
                            //핑거가 횡축 이동을 제대로 하는 지 체크
                            float fingerXMove = fingerPosition.x - lastPosition.x;
                            if (fingerXMove / prevT > 0)
                            {
                                subCheck = true;
                            }
                        }
                    }

                    // An accepted sub is knocked once its time comes within ScriptDelay. Knocking
                    // it records the finger position as the base for the next direction test and
                    // restores inARow.
                    if (subCheck && longNote.SubList[subCheckI].InsertTime < songPlayer.PlayTicks + JudgeGrade.ScriptDelay)
                    {
                        lastPosition = fingerPosition;
                        comboScript.ComboCombo(longNoteSubSheaths[subCheckI].Combo);
                        longNoteEffectScript.CheckPointEffect();
                        
                        longNoteSubSheaths[subCheckI++].Knock(songPlayer.PlayTicks);
                        judgeMessageScript.Play(longNoteSubSheaths[subCheckI - 1].longNoteSub);
                        CcSubLostTime();
                        inARow = true;
                        subCheck = false;
                    }
                    else if(!subCheck && subLostTime < songPlayer.PlayTicks)
                    {
                        longNoteSubSheaths[subCheckI++].Lost(songPlayer.PlayTicks);
                        CcSubLostTime();
                        inARow = false;
                    }
                }

                //Combo Check
                if (inARow && comboStartTime < songPlayer.PlayTicks && !endKnock)
                {
                    comboCheckShift -= Time.deltaTime;
                    if (comboCheckShift < 0)
                    {
                        comboCheckShift = longNote.ComboInterval;
                        comboScript.ComboCombo(longNote.Combo);
                        judgeMessageScript.Play(longNote);
                        longNoteEffectScript.LongEffectKnock();
                    }
                }
            }

            //EndingCheck
            if (longNote.EndTime < songPlayer.PlayTicks)
            {
                EndKnock();
            }
            return;
        }

        // A head that is still unhit 0.25 s (2,500,000 ticks) after its time is marked missed and
        // pushed through Knock. Vibration is skipped in the Windows editor.
        if (!longNote.Knocked && !miss && longNote.InsertTime < songPlayer.PlayTicks - 2500000L)
        {
            miss = true;
            if (songPlayer.MissVibrate && Application.platform != RuntimePlatform.WindowsEditor)
            {
                Handheld.Vibrate();
            }
            Knock(songPlayer.PlayTicks);
        }
    }

    /// <summary>
    /// If the model refuses the knock, nothing visual changes and the current Knocked state is
    /// returned.
    /// </summary>
    public bool Knock(long knockTime)
    {
        if (!longNote.Knock(knockTime)) return longNote.Knocked;

        longNoteHeadRenderer.sprite = null;
        headAnimator.Play(songPlayer.GetJudgeGradeAnimStateName((JudgeGrade.Grade)longNote.KnockGrade));
        judgeMessageScript.Play(longNote);
        // Seconds until the first combo tick, counted down in Update.
        comboCheckShift = songPlayer.BeatTime / 6f;

        // Grades below 4 start a hold. Grades of 4 or more set miss and break the combo, which
        // also stops the Enhance and Standard sounds.
        if (longNote.KnockGrade < 4)
        {
            fingers = TouchButtonClass.GetFingerTouchs(longNote.Track);
            if(fingers.Count > 0)
            {
                // Both positions start at the latest finger on the track, so the first direction
                // test measures movement from the press point.
                lastPosition = fingerPosition = fingers[fingers.Count-1].touch.position;
            }

            // The head is detached and pinned to the dead line, so it stays there while the body
            // keeps moving.
            headTeans.parent = null;
            headTeans.position = new Vector3(
                songPlayer.TrackX[longNote.Track], songPlayer.DeadLine, headTeans.position.z
                );

            knocking = true;
            longNote.Knocking = true;
            inARow = true;
            // The head's hit counts for one combo plus the first sub's combo, and that sub is
            // knocked at once.
            comboScript.ComboCombo(1 + longNoteSubSheaths[subCheckI].Combo);
            longNoteEffectScript.Play();

            longNoteSubSheaths[subCheckI++].Knock(songPlayer.PlayTicks);

            songPlayer.touchController.KnockingJump(this);

            // With grades below 2, subs that already ended before a late hit are knocked at once
            // instead of being lost.
            if (longNote.KnockGrade < 2)
            {
                while (subCheckI < longNote.SubCount && 
                    longNote.SubList[subCheckI].EndTime < songPlayer.PlayTicks)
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
        playByMode(longNote.KnockTime, songPlayer.PlayTicks, longNote.InsertTime);
        return longNote.Knocked;
    }

    /// <summary>
    /// On a held note, the end animation is detached to the dead line, the remaining combo is
    /// added, and recycling waits 0.6 s. Otherwise recycling waits waitToDisappearTime.
    /// </summary>
    void EndKnock()
    {
        if (endKnock) { return; }
        endKnock = true;

        float time = waitToDisappearTime / 10000000f;

        if (knocking && longNote.KnockGrade < 4)
        {
            judgeMessageScript.Play(longNote);
            comboScript.ComboCombo(longNote.RemainingCombo + 1);

            //결과 에니메이션 처리
            longNoteEffectScript.Stop();

            Transform endAnimTrans = endAnimator.transform;
            endAnimTrans.parent = null;
            endAnimTrans.position = new Vector3(
                endAnimator.transform.position.x, songPlayer.DeadLine, endAnimTrans.position.z
                );
            longNoteEndRenderer.sprite = null;
            endAnimator.Play(songPlayer.GetJudgeGradeAnimStateName((JudgeGrade.Grade)longNote.KnockGrade));

            time = 0.6f;
        }

        StartCoroutine(Recycle(time));
    }

    /// <summary>
    /// Clears fingers, so Update skips all hold checks until the note ends.
    /// </summary>
    public void LiftUp()
    {
        fingers = null;
        knocking = false;
        longNote.Knocking = false;
        longNoteEffectScript.Stop();
    }

    /// <summary>
    /// Sets the deadline for the next sub to its time plus 0.09 s, capped at EndTime. For a sub at
    /// 5,000,000 with EndTime 5,050,000, the deadline is 5,050,000, not 5,090,000. When no sub is
    /// left, the old value stays.
    /// </summary>
    void CcSubLostTime()
    {
        if (subCheckI < longNote.SubCount)
        {
            subLostTime = longNote.SubList[subCheckI].InsertTime + 900000L;
            subLostTime = subLostTime < longNote.EndTime ? subLostTime : longNote.EndTime;
        }
    }

    /// <summary>
    /// Subs still parented here are detached first, so disabling this object does not disable them.
    /// </summary>
    IEnumerator Recycle(float time)
    {
        yield return new WaitForSeconds(time);

        if (longNote.KnockGrade < 4) { longNoteEffectScript.Stop(); }

        for (int i = 0; i < longNoteSubSheaths.Length; i++)
        {
            //서브노트가 자식으로 남아 있으면 제거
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

    public void Lost(long lostTime)
    {
    }

    /// <summary>
    /// Pairs a sub's data with its scene script. longNoteSubScript must be set before Knock or Lost
    /// are forwarded to it.
    /// </summary>
    internal class LongNoteSubSheath
    {
        internal LongNoteSub longNoteSub;
        internal UIE_LongNoteSubScript longNoteSubScript;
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
}
