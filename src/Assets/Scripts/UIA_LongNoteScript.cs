/*
 * Drives one pooled hold note on screen. Reset binds the object to the BMSLib.LongNote in longNote
 * and rearms its visuals. Each frame, Update scrolls the note, detects a missed head, follows the
 * holding finger and judges each sub segment in turn through subCheckI. Knock starts the hold when
 * the head is hit. EndKnock runs once when EndTime passes and schedules Recycle, which puts the
 * detached head and end pieces back under this object and returns it to noteFactory. Reset must
 * run before Start, because Start reads songPlayer and only Reset assigns it.
 */
using BMSLib;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class UIA_LongNoteScript : MonoBehaviour, INoteEntityScript {
    /// <summary>
    /// Pairs a LongNoteSub's data with the script that shows it. The properties read the data,
    /// while Knock and Lost go to the script, so longNoteSubScript must be assigned before a sub is
    /// judged.
    /// </summary>
    internal class LongNoteSubSheath {
        internal BMSLib.LongNoteSub longNoteSub;
        internal UIA_LongNoteSubScript longNoteSubScript;
        internal LongNoteSubSheath(BMSLib.LongNoteSub longNoteSub) {
            this.longNoteSub = longNoteSub;
        }
        internal long InsertTime { get { return longNoteSub.InsertTime; } }
        internal bool Knocked { get { return longNoteSub.Knocked; } }
        internal int Track { get { return longNoteSub.Track; } }
        internal NoteEntity.NoteType Type { get { return longNoteSub.Type; } }
        internal int Combo { get { return longNoteSub.Combo; } }
        internal void Knock(long knockTime) {
            longNoteSubScript.Knock(knockTime);
        }
        internal void Lost(long lostTime) {
            longNoteSubScript.Lost(lostTime);
        }
    };
    /// <summary>
    /// headTeans is the head animator's transform. Knock detaches it, and Recycle puts it back
    /// under trans.
    /// </summary>
    private Transform trans, headTeans;

    public Transform longNoteDetailTrans;
    public SpriteRenderer longNoteHeadRenderer;
    public Transform headEffectLightTrans;
    public SpriteRenderer longNoteEndRenderer;

    public Animator headAnimator;
    public Animator endAnimator;
    public UIA_LongNoteEffectScript longNoteEffectScript;
    /// <summary>
    /// Update returns early while this is null, and Reset dereferences it, so it has to be set
    /// before Reset.
    /// </summary>
    internal BMSLib.LongNote longNote;
    private UIA_SongPlayer songPlayer;
    internal LongNoteSubSheath[] longNoteSubSheaths { get; private set; }
    internal UIA_NoteFactory noteFactory;

    private UIA_JudgeMessageScript judgeMessageScript;
    private UIA_ComboScript comboScript;

    /// <summary>
    /// Hit-effect sound rule chosen in Start from the player's setting. It is called every frame in
    /// Update and once more at the end of Knock.
    /// </summary>
    private PlayModeJudge playByMode;
    /// <summary>
    /// played means the sound has fired for this use, miss means the head was missed or graded 4 or
    /// more, knocking means the hold is in progress, and endKnock means EndKnock has run. Reset
    /// clears all four.
    /// </summary>
    private bool played, miss, knocking, endKnock;

    internal long waitToDisappearTime;

    /// <summary>
    /// Seconds left until the next repeating hold combo. Knock first sets it to BeatTime / 6, and
    /// after each award it is set to ComboInterval.
    /// </summary>
    private float comboCheckShift;
    private long checkEndTime;
    private long subLostTime;
    /// <summary>
    /// subCheckI is the index of the next sub to judge. subCheck turns true once the finger has met
    /// that sub's direction requirement.
    /// </summary>
    private int subCheckI;

    /// <summary>
    /// inARow lets the repeating combo accrue. It is cleared when a sub is lost and set again when
    /// a later sub is knocked.
    /// </summary>
    private bool subCheck, inARow;
    private long comboStartTime;

    private List<TouchButtonClass.FingerTouch> fingers;
    /// <summary>
    /// fingerPosition is the holding finger's latest screen position, and lastPosition is where it
    /// was at the previous sub knock, which is the baseline for the direction test.
    /// </summary>
    private Vector2 fingerPosition;
    private Vector2 lastPosition;

    public Transform[] transforms;
    private Transform[] destroyOnKnocks;
    private Transform[] destroyOnEndKnocks;

    internal float longNoteWidth = 90;

    /// <summary>
    /// Reads songPlayer, which only Reset assigns, so Reset must have run before this object's
    /// first frame.
    /// </summary>
    private void Start() {
        switch (songPlayer.HitEffectSetting) {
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
    /// Plays once at 0.3 volume as soon as the head is within ScriptDelay of the play time, whether
    /// or not it was hit.
    /// </summary>
    private bool PlayHitEffectAuto(long knockTime, long playTime, long insertTime) {
        float volume = 0.3f;
        if (!played && insertTime < playTime + JudgeGrade.ScriptDelay) {
            songPlayer.PlayNoteHitEffectSound(volume);
            return played = true;
        }
        return false;
    }

    /// <summary>
    /// Plays once at the louder 0.55 volume, and only after a knock that did not set miss. Knock
    /// sets miss for grades of 4 or more.
    /// </summary>
    private bool PlayHitEffectEnhance(long knockTime, long playTime, long insertTime) {
        float volume = 0.55f;
        if (longNote.Knocked && !miss && !played) {
            songPlayer.PlayNoteHitEffectSound(volume);
            return played = true;
        }
        return false;
    }

    /// <summary>
    /// Same rule as the enhanced mode, at 0.3 volume.
    /// </summary>
    private bool PlayHitEffectStandard(long knockTime, long playTime, long insertTime) {
        float volume = 0.3f;
        if (longNote.Knocked && !miss && !played) {
            //The knock check will be the first to return true
            songPlayer.PlayNoteHitEffectSound(volume);
            return played = true;
        }
        return false;
    }

    private bool DoNotPlayHitEffect(long p1, long p2, long p3) {
        return false;
    }

    public void Reset() {

        if (songPlayer == null) {
            songPlayer = longNote.bmsPlayer as UIA_SongPlayer;
            judgeMessageScript = songPlayer.judgeMessageScript;
            comboScript = songPlayer.comboScript;
            trans = transform;
            headTeans = headAnimator.transform;
            // Splits transforms into the pieces hidden at the head hit (indices 0, 1 and 4 to 8)
            // and those hidden at the end (2 and 3), so at least nine entries are needed.
            destroyOnKnocks = new Transform[] { transforms[0], transforms[1], transforms[4], transforms[5], transforms[6], transforms[7], transforms[8] };
            destroyOnEndKnocks = new Transform[] { transforms[2], transforms[3] };
        }

        played = knocking = miss = endKnock = false;

        longNoteEffectScript.SetLongNote(longNote);
        // After this point Update stops recomputing y from the insert time, and losing every
        // finger no longer triggers LiftUp. It lies BeatTime × 10,000,000 / 16 before EndTime;
        // with BeatTime 0.5 that is 312,500 ticks early.
        checkEndTime = longNote.EndTime - (long)(songPlayer.BeatTime * 10000000 / 16);
        // The repeating combo can start 900,000 ticks after the head's insert time.
        comboStartTime = longNote.InsertTime + 900000;
        // Sentinel value; Knock overwrites it with the finger position when the hold begins.
        lastPosition = new Vector2(-1, -1);
        subCheckI = 0;
        subCheck = false;

        // Recycle delay used when the hold did not end while held. EndKnock divides it by
        // 10,000,000 to get seconds; for example, a speed of 0.001 gives 300,000, which is 0.03 s.
        waitToDisappearTime = (long)(300 / songPlayer.GetSpeedL(longNote.EndTime));
        // New wrappers are made on every reuse, and longNoteSubScript starts unset in each of
        // them.
        longNoteSubSheaths = new LongNoteSubSheath[longNote.SubCount];
        for (int i = 0; i < longNote.SubCount; i++) {
            longNoteSubSheaths[i] = new LongNoteSubSheath(longNote.SubList[i]);
        }

        // Undoes the head position Knock set before it was detached.
        headTeans.localPosition = Vector3.zero;
        for(int i = 0; destroyOnKnocks != null && i < destroyOnKnocks.Length; i++) {
            destroyOnKnocks[i].gameObject.SetActive(true);
        }
        for (int i = 0; destroyOnEndKnocks != null && i < destroyOnEndKnocks.Length; i++) {
            destroyOnEndKnocks[i].gameObject.SetActive(true);
        }
        trans.position = new Vector3(songPlayer.TrackX[longNote.Track], songPlayer.GetDistance(longNote.InsertTime), 0);
    }

    private void Update() {
        if (longNote == null) {
            return;
        }

        // Before checkEndTime, y is taken from the insert time's distance. After it, the note
        // moves down by SpeedF per second, so it keeps sliding past the deadline.
        if (songPlayer.PlayTicks < checkEndTime) {
            trans.position = new Vector3(trans.position.x, songPlayer.GetDistance(longNote.InsertTime), 0);
        } else {
            trans.Translate(0, Time.deltaTime * -songPlayer.SpeedF, 0);
        }
        playByMode(longNote.KnockTime, songPlayer.PlayTicks, longNote.InsertTime);//Play note hit effect sound

        if (longNote.Knocked) {
            // With no on-screen finger before checkEndTime the hold counts as released. Past
            // checkEndTime, judging goes on with the last known finger position.
            if (knocking && fingers != null) {
                TouchButtonClass.FingerTouch fingerTouch = null;
                for (int i = 0; i < fingers.Count; i++) {
                    // Keeps the last on-screen finger in list order.
                    fingerTouch = fingers[i].onScreen ? fingers[i] : fingerTouch;
                }
                fingerPosition = fingerTouch != null ? fingerTouch.touch.position : fingerPosition;
                if (fingerTouch == null) {
                    if (songPlayer.PlayTicks < checkEndTime) {
                        LiftUp();
                        return;
                    }
                }
                if (subCheckI < longNote.SubCount) {
                    // A sub becomes eligible 1,500,000 ticks before its insert time. subCheckI is
                    // at least 1 here, because Knock takes sub 0 before it sets knocking, so the
                    // previous sub's MoveTrack gives the required direction.
                    if (!subCheck && longNote.SubList[subCheckI].InsertTime < songPlayer.PlayTicks + 1500000) {
                        int dir = longNote.SubList[subCheckI - 1].MoveTrack;
                        if (dir == 0) {
                            subCheck = true;
                        } else {
                            float a = fingerPosition.x - lastPosition.x;
                            // Passes when the finger's x moved with the same sign as dir since the
                            // last knock. For example, dir −1 and a move of −40 give 40 > 0 and
                            // pass, while no move gives 0 and fails.
                            if (a / dir > 0) {
                                subCheck = true;
                            }
                        }
                    }
                    // The index is incremented on the knock, so the judge message reads subCheckI
                    // - 1 to get the same sub.
                    if (subCheck && longNote.SubList[subCheckI].InsertTime < songPlayer.PlayTicks + JudgeGrade.ScriptDelay) {
                        lastPosition = fingerPosition;
                        comboScript.ComboCombo(longNoteSubSheaths[subCheckI].Combo);
                        longNoteSubSheaths[subCheckI++].Knock(songPlayer.PlayTicks);
                        judgeMessageScript.Play(longNoteSubSheaths[subCheckI - 1].longNoteSub);
                        CcSubLostTime();
                        inARow = true;
                        subCheck = false;
                    } else if (!subCheck && subLostTime < songPlayer.PlayTicks) {
                        longNoteSubSheaths[subCheckI++].Lost(songPlayer.PlayTicks);
                        CcSubLostTime();
                        inARow = false;
                    }
                }
                // While the hold is unbroken, each ComboInterval seconds after comboStartTime adds
                // longNote.Combo, until EndKnock.
                if (inARow && comboStartTime < songPlayer.PlayTicks && !endKnock) {
                    comboCheckShift -= Time.deltaTime;

                    if (comboCheckShift < 0) {
                        comboCheckShift = longNote.ComboInterval;

                        judgeMessageScript.Play(longNote);
                        comboScript.ComboCombo(longNote.Combo);
                    }
                }
            }
            // Reached even after LiftUp, so a released hold still gets EndKnock and its recycle
            // delay.
            if (longNote.EndTime < songPlayer.PlayTicks) {
                EndKnock();
            }
        } else if (!longNote.Knocked && !miss) {
            // A head still not hit 2,500,000 ticks after its insert time is marked missed and sent
            // through Knock at the current time. Setting miss keeps this branch from running
            // again.
            if (longNote.InsertTime < songPlayer.PlayTicks - 2500000) {
                miss = true;
                if (songPlayer.MissVibrate && Application.platform != RuntimePlatform.WindowsEditor) {
                    Handheld.Vibrate();
                }
                Knock(songPlayer.PlayTicks);
            }
        }
    }

    /// <summary>
    /// If BMSLib rejects the knock, nothing changes. A grade below 4 starts the hold: the track's
    /// fingers are followed, the head is pinned at the deadline, and sub 0 is knocked with one
    /// extra combo. A higher grade sets miss and breaks the combo.
    /// </summary>
    public bool Knock(long knockTime) {

        if (longNote.Knock(knockTime) == false) {
            return longNote.Knocked;
        }
        longNoteHeadRenderer.sprite = null;
        headAnimator.Play(songPlayer.GetJudgeGradeAnimStateName(longNote.KnockGrade));
        judgeMessageScript.Play(longNote);
        // Update only counts this down once comboStartTime has passed.
        comboCheckShift = songPlayer.BeatTime / 6;
        if (longNote.KnockGrade < 4) {
            fingers = TouchButtonClass.GetFingerTouchs(longNote.Track);
            if (fingers.Count > 0) {
                lastPosition = fingerPosition = fingers[fingers.Count - 1].touch.position;
            }
            // Detached so the head stays at the deadline while the body scrolls.
            headTeans.parent = null;
            headTeans.position = new Vector3(songPlayer.TrackX[longNote.Track], songPlayer.DeadLine, headTeans.position.z);
            longNoteEffectScript.Play();
            knocking = true;
            longNote.Knocking = true;
            inARow = true;

            //Knock first subnote
            comboScript.ComboCombo(1 + longNoteSubSheaths[subCheckI].Combo);//Knock first subnote
            longNoteSubSheaths[subCheckI++].Knock(songPlayer.PlayTicks);

            if (longNote.KnockGrade < 2) {//Two subnote may be knock together
                // For grades below 2, also knocks every following sub whose EndTime has already
                // passed, stopping at the first one still ahead.
                while (subCheckI < longNote.SubCount && longNote.SubList[subCheckI].EndTime < songPlayer.PlayTicks) {
                    comboScript.ComboCombo(longNoteSubSheaths[subCheckI].Combo);
                    longNoteSubSheaths[subCheckI++].Knock(songPlayer.PlayTicks);
                }
            }
            CcSubLostTime();

            for (int i = 0; destroyOnKnocks != null && i < destroyOnKnocks.Length; i++) {
                destroyOnKnocks[i].gameObject.SetActive(false);
            }
        } else {
            miss = true;
            comboScript.BreakCombo();
        }

        // Lets the hit sound fire on the knock frame itself.
        playByMode(longNote.KnockTime, songPlayer.PlayTicks, longNote.InsertTime);

        return longNote.Knocked;
    }

    /// <summary>
    /// Runs once per use. A hold still held with a grade below 4 awards the remaining combo plus
    /// one, pins the end animator at the deadline and recycles after 0.6 s. Otherwise Recycle waits
    /// for waitToDisappearTime, converted to seconds.
    /// </summary>
    private void EndKnock() {
        if (endKnock)
            return;
        endKnock = true;

        float recylceTime = waitToDisappearTime / 10000000f;
        if (knocking && longNote.KnockGrade < 4) {

            judgeMessageScript.Play(longNote);
            comboScript.ComboCombo(longNote.RemainingCombo + 1);
            longNoteEffectScript.Stop();

            Transform trans = endAnimator.transform;
            trans.parent = null;
            trans.position = new Vector3(endAnimator.transform.position.x, songPlayer.DeadLine, trans.position.z);
            endAnimator.Play(songPlayer.GetJudgeGradeAnimStateName(longNote.KnockGrade));
            for (int i = 0; destroyOnEndKnocks != null && i < destroyOnEndKnocks.Length; i++) {
                destroyOnEndKnocks[i].gameObject.SetActive(false);
            }
            recylceTime = 0.6f;
        }
        StartCoroutine(Recycle(recylceTime));
    }

    /// <summary>
    /// Stops sub judging and the repeating combo in Update, and sends the camera to PositionA with
    /// the note's MoveTrack and MoveCount.
    /// </summary>
    public void LiftUp() {
        knocking = false;
        longNote.Knocking = false;

        songPlayer.cameraMoveScript.PositionA(longNote.MoveTrack, longNote.MoveCount);
        longNoteEffectScript.Stop();
    }

    /// <summary>
    /// The next sub is lost 900,000 ticks after its insert time, capped at EndTime. For example,
    /// insert 5,000,000 with EndTime 5,050,000 gives 5,050,000.
    /// </summary>
    private void CcSubLostTime() {
        if (subCheckI < longNote.SubCount) {//Update subLostTime
            subLostTime = longNote.SubList[subCheckI].InsertTime + 900000;
            subLostTime = subLostTime < longNote.EndTime ? subLostTime : longNote.EndTime;
        }
    }

    /// <summary>
    /// Frees sub scripts still parented under longNoteDetailTrans and puts the head and end
    /// animator back under this object so Reset can rearm them. It then hands the object to
    /// noteFactory and deactivates it.
    /// </summary>
    private IEnumerator Recycle(float time) {
        yield return new WaitForSeconds(time);

        if (longNote.KnockGrade < 4) {
            longNoteEffectScript.Stop();
        }
        for (int i = 0; i < longNoteSubSheaths.Length; i++) {
            if (longNoteSubSheaths[i].longNoteSubScript.Trans.parent == longNoteDetailTrans) {
                longNoteSubSheaths[i].longNoteSubScript.Trans.parent = null;
            }
        }
        headTeans.parent = trans;
        endAnimator.transform.parent = trans;
        noteFactory.RecycleLongNote(this);
        gameObject.SetActive(false);
    }

    private bool PlayMode0(long knockTime, long playTime, long insertTime) {
        if (!played && insertTime < playTime + JudgeGrade.ScriptDelay) {
            longNote.Play();
            return played = true;
        }
        return false;
    }
    private bool PlayMode1(long knockTime, long playTime, long insertTime) {
        if (!played) {
            if (longNote.Knocked || insertTime < playTime + JudgeGrade.ScriptDelay) {
                longNote.Play();
                return played = true;
            }
        }
        return false;
    }
    private bool PlayMode2(long knockTime, long playTime, long insertTime) {
        if (longNote.Knocked && !miss && !played) {
            if (insertTime < playTime + JudgeGrade.ScriptDelay || insertTime < knockTime) {
                longNote.Play();
                return played = true;
            }
        }
        return false;
    }
    private bool PlayMode3(long knockTime, long playTime, long insertTime) {
        if (longNote.Knocked && !miss && !played) {
            //The knock check will be the first to return true
            longNote.Play();
            return played = true;
        }
        return false;
    }

    public void Lost(long lostTime) {
    }
}
