/*
 * Drives one pooled long (hold) note from spawn to recycle. Reset caches the player objects,
 * builds a LongNoteSubSheath per sub-note and asks the factory to assemble the visual chain of
 * segments. Update then moves the note and judges the hold each frame, and EndKnock hands off to
 * the Recycle coroutine. Knock handles the head hit: it pins the head at the dead line, captures
 * the fingers on the note's track and starts the hold. While the note is held, finger drift is
 * checked against each sub's move direction, and combo is added per sub-note and on a timer.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ALVOVIO_LongNoteScript : MonoBehaviour, INoteEntityScript {
    private Transform trans;
    private Transform headTeans;
    public SpriteRenderer longNoteHeadRenderer;
    public SpriteRenderer longNoteEndRenderer;
    public Animator headAnimator;
    public Animator endAnimator;
    public ALVOVIO_LongNoteEffectScript longNoteEffectScript;
    public Transform longNoteSubParentTrans;
    internal LongNoteSubSheath[] longNoteSubSheaths { get; private set; }//副ノーツの追従するリスト
    internal BMSLib.LongNote longNote;
    private ALVOVIO_SongPlayer songPlayer;
    private ALVOVIO_NoteFactory noteFactory;
    private ALVOVIO_JudgeMessageScript judgeMessageScript;
    private ALVOVIO_ComboScript comboScript;
    private BMSLib.PlayModeJudge playByMode = null;
    private bool played;
    private bool miss;
    private bool knocking;
    private bool endKnock;
    /// <summary>
    /// Delay in ticks before recycling when the end was not held. Reset derives it, the factory
    /// copies it into each sub so they disappear on the same schedule, and EndKnock divides it by
    /// 1e7 to get seconds.
    /// </summary>
    internal long waitToDisappearTime;
    /// <summary>
    /// Seconds left until the next timer combo. A good head hit starts it at BeatTime / 6; after
    /// that it counts down from ComboInterval.
    /// </summary>
    private float comboCheckShift = 0;
    /// <summary>
    /// Tick after which the position stops following GetDistance and lifting the finger no longer
    /// drops the hold.
    /// </summary>
    private long checkEndTime;
    /// <summary>
    /// Tick by which the next sub-note must be armed, or it is lost; CcSubLostTime sets it.
    /// </summary>
    private long subLostTime;
    /// <summary>
    /// Index of the next sub-note to judge. It only grows, and Knock already consumes index 0.
    /// </summary>
    private int subCheckI;
    /// <summary>
    /// Set once the finger has moved the right way for the next sub; cleared after that sub is
    /// knocked.
    /// </summary>
    private bool subCheck;
    /// <summary>
    /// Goes false when a sub is lost, which pauses the timer combo until a sub is hit again.
    /// </summary>
    private bool inARow;
    private long comboStartTime;
    private List<TouchButtonClass.FingerTouch> fingers;
    /// <summary>
    /// Last known position of the tracked finger. lastPosition is the position at the previous sub
    /// hit, and the x difference between the two gives the drift direction.
    /// </summary>
    private Vector2 fingerPosition;
    private Vector2 lastPosition;

    /// <summary>
    /// Unity calls Start before the first Update, which comes after the factory's first Reset, so
    /// songPlayer is already set here.
    /// </summary>
    void Start() {
        switch(songPlayer.HitEffectSetting)
        {
            case HitEffectMode.Auto: playByMode = PlayHitEffectAuto; break;
            case HitEffectMode.Enhance: playByMode = PlayHitEffectEnhance; break;
            case HitEffectMode.Standard: playByMode = PlayHitEffectStandard; break;
            case HitEffectMode.Off: playByMode = DoNotPlayHitEffect; break;
        }
    }

    /// <summary>
    /// Plays by time alone once the insert time is within ScriptDelay of the play position, whether
    /// or not the note was hit. played limits it to once per reuse.
    /// </summary>
    bool PlayHitEffectAuto(long knockTime, long playTime, long insertTime)
    {
        float hitEffectVolume = 0.3f;
        if (!played && insertTime < playTime + BMSLib.JudgeGrade.ScriptDelay)
        {
            songPlayer.PlayNoteHitEffectSound(hitEffectVolume);
            return played = true;
        }
        return false;
    }
    /// <summary>
    /// Enhance and Standard differ only in volume. Both play once, and only after a knock that is
    /// not a miss.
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
    /// 長押しスクリプトの変数を初期化します。
    /// 再生時にオブジェクトプールから取り出してもらって使います。
    /// </summary>
    /// <remarks>
    /// 再生時と同時に変数のbmsPlayerを直接、組み込んでいるのでリセットが無いと初回再生で使うようにエラーを出すんだよね
    /// 全ノーツが先に作られるからそれより前にとれないってわけ
    /// </remarks>
    public void Reset() {
        // First-use setup. The player is reachable only through longNote.bmsPlayer, so longNote
        // must be assigned before Reset, as EnterLongNote does.
        if (songPlayer == null) {
            songPlayer = longNote.bmsPlayer as ALVOVIO_SongPlayer;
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
        // Example: with BeatTime 0.5 the offset is 0.5 * 1e7 / 16 = 312500 ticks, so checkEndTime
        // sits 312500 ticks before EndTime.
        checkEndTime = longNote.EndTime - (long)(songPlayer.BeatTime * 1e7f / 16);
        // The timer combo starts no earlier than 900000 ticks after the insert time.
        comboStartTime = longNote.InsertTime + 900000;
        fingers = null;
        subCheckI = 0;
        subCheck = false;
        // Example: if GetSpeedL returned 0.0001, the wait is 3,000,000 ticks, which becomes 0.3 s
        // once EndKnock divides by 1e7.
        waitToDisappearTime = (long)(300 / songPlayer.GetSpeedL(longNote.EndTime));
        // The sheaths hold only the sub data at this point. Their script slots are filled later,
        // one per frame, by the assembly coroutine started just below.
        longNoteSubSheaths = new LongNoteSubSheath[longNote.SubCount];
        for (int i = 0; i < longNote.SubCount; i++) {
            longNoteSubSheaths[i] = new LongNoteSubSheath(longNote.SubList[i]);
        }
        noteFactory.AssembleLongNote(this);
        // The head may have been detached and pinned at the dead line during the previous use, so
        // it is put back at the note's origin.
        headTeans.localPosition = Vector3.zero;
        trans.position = new Vector3(songPlayer.TrackX[longNote.Track], songPlayer.GetDistance(longNote.InsertTime));
    }

    void Update() {
        if (longNote == null) {
            return;
        }
        // Until checkEndTime the note is placed from chart time. After that it just scrolls down
        // at SpeedF per second and keeps moving off screen.
        if (songPlayer.PlayTicks < checkEndTime) {
            trans.position = new Vector3(trans.position.x, songPlayer.GetDistance(longNote.InsertTime));
        }
        else {
            trans.Translate(0, Time.deltaTime * -songPlayer.SpeedF, 0);
        }
        // Called every frame; each strategy sets played, so the sound happens at most once.
        playByMode(longNote.KnockTime, songPlayer.PlayTicks, longNote.InsertTime);

        if (longNote.Knocked) {
            if (knocking && fingers != null) {
                TouchButtonClass.FingerTouch target = null;
                // The last finger still on screen wins. If none is on screen, the previous
                // position is kept.
                for (int i = 0; i < fingers.Count; i++) {
                    target = fingers[i].onScreen ? fingers[i] : target;
                }
                fingerPosition = target == null ? fingerPosition : target.touch.position;
                // Lifting before checkEndTime ends the hold. After checkEndTime the hold is still
                // completed by EndKnock.
                if (target == null) {
                    if (songPlayer.PlayTicks < checkEndTime) {
                        LiftUp();
                        return;
                    }
                }
                if (subCheckI < longNote.SubCount) {
                    // Arms the next sub once it is within 1500000 ticks ahead. subCheckI is at
                    // least 1 here because Knock consumed sub 0, so index - 1 is the segment
                    // leading into this sub. Example: MoveTrack -1 and finger x going from 400 to
                    // 370 gives -30 / -1 = 30 > 0, so the sub is armed; MoveTrack 0 arms it
                    // without a check.
                    if (!subCheck && longNote.SubList[subCheckI].InsertTime < songPlayer.PlayTicks + 1500000) {
                        int dir = longNote.SubList[subCheckI - 1].MoveTrack;
                        if (dir == 0) {
                            subCheck = true;
                        }
                        else {
                            float moveDir = fingerPosition.x - lastPosition.x;
                            if (moveDir / dir > 0) {
                                subCheck = true;
                            }
                        }
                    }
                    // An armed sub is knocked when it comes within ScriptDelay. lastPosition is
                    // reset so the next direction check measures from this point.
                    if (subCheck && longNote.SubList[subCheckI].InsertTime < songPlayer.PlayTicks + BMSLib.JudgeGrade.ScriptDelay) {
                        lastPosition = fingerPosition;
                        comboScript.ComboCombo(longNoteSubSheaths[subCheckI].Combo);
                        longNoteSubSheaths[subCheckI++].Knock(songPlayer.PlayTicks);
                        // subCheckI was already advanced by the knock above, hence the - 1.
                        judgeMessageScript.Play(longNoteSubSheaths[subCheckI-1].longNoteSub);
                        CcSubLostTime();
                        inARow = true;
                        subCheck = false;
                    }
                    else if (!subCheck && subLostTime < songPlayer.PlayTicks) {
                        longNoteSubSheaths[subCheckI++].Lost(songPlayer.PlayTicks);
                        CcSubLostTime();
                        inARow = false;
                    }
                }
                // The timer combo needs the last sub to have been hit, the start delay to have
                // passed and the end not yet judged.
                if (inARow && comboStartTime < songPlayer.PlayTicks && !endKnock) {
                    comboCheckShift -= Time.deltaTime;
                    if (comboCheckShift < 0) {
                        comboCheckShift = longNote.ComboInterval;
                        comboScript.ComboCombo(longNote.Combo);
                        judgeMessageScript.Play(longNote);
                    }
                }
            }
            // Runs every frame once past EndTime, even after LiftUp; the endKnock flag turns the
            // repeats into no-ops.
            if (longNote.EndTime < songPlayer.PlayTicks ) {
                EndKnock();
            }
        }
        else {
            // An unhit note 2500000 ticks past its insert time is judged at the current tick
            // through Knock. miss is set first, so the Enhance and Standard sounds are skipped.
            if (!longNote.Knocked && !miss && longNote.InsertTime < songPlayer.PlayTicks - 2500000) {
                miss = true;
                if (songPlayer.MissVibrate && Application.platform != RuntimePlatform.WindowsEditor) {
                    Handheld.Vibrate();
                }
                Knock(songPlayer.PlayTicks);
            }
        }
    }
    /// <summary>
    /// 叩く
    /// </summary>
    public bool Knock(long knockTime) {
        // If the data note refuses the knock, nothing visual changes and the current Knocked state
        // is returned, so repeated calls change nothing here.
        if (!longNote.Knock(knockTime))
        {
            return longNote.Knocked;
        }
        longNoteHeadRenderer.sprite = null;
        headAnimator.Play(songPlayer.GetJudgeGradeAnimStateName(longNote.KnockGrade));
        judgeMessageScript.Play(longNote);
        comboCheckShift = songPlayer.BeatTime / 6;
        // Grades below 4 count as a hit and start the hold; any other grade is a miss that breaks
        // the combo.
        if (longNote.KnockGrade < 4) {
            // The finger list for the note's track is captured now, and Update re-reads it each
            // frame to follow the hold.
            fingers = TouchButtonClass.GetFingerTouchs(longNote.Track);
            if (fingers.Count > 0) {
                lastPosition = fingerPosition = fingers[fingers.Count - 1].touch.position;
            }
            // The head is detached so it stays at the dead line while the body keeps scrolling;
            // Recycle re-parents it.
            headTeans.parent = null;
            headTeans.position = new Vector3(songPlayer.TrackX[longNote.Track], songPlayer.DeadLine, headTeans.position.z);
            knocking = true;
            longNote.Knocking = true;
            inARow = true;
            // The head hit scores 1 plus the first sub's combo. It then knocks sub 0, which
            // advances subCheckI to 1.
            comboScript.ComboCombo(1 + longNoteSubSheaths[subCheckI].Combo);
            longNoteEffectScript.Play();

            longNoteSubSheaths[subCheckI++].Knock(songPlayer.PlayTicks);
            // For grades below 2, sub-notes whose end has already passed are credited at once,
            // with their combo, instead of being lost.
            if (longNote.KnockGrade < 2) {
                //知らない間に通過してしまった副ノーツを
                while (subCheckI < longNote.SubCount && longNote.SubList[subCheckI].EndTime < songPlayer.PlayTicks) {
                    comboScript.ComboCombo(longNoteSubSheaths[subCheckI].Combo);
                    longNoteSubSheaths[subCheckI++].Knock(songPlayer.PlayTicks);
                }
            }
            // Sets the lost deadline for the sub now at subCheckI.
            CcSubLostTime();
        }
        else {
            miss = true;
            comboScript.BreakCombo();
        }
        // Gives the hit sound a chance right at knock time instead of waiting for the next Update.
        playByMode(longNote.KnockTime, songPlayer.PlayTicks, longNote.InsertTime);
        return longNote.Knocked;
    }

    void EndKnock() {
        if (endKnock) {
            return;
        }
        endKnock = true;
        float time = waitToDisappearTime / 1e7f;//UIFの勝手仕様
        // When the note is held with a hit grade, the end is judged: remaining combo plus one, the
        // end animator detached and pinned at the dead line, and a fixed 0.6 s wait for the
        // animation. Otherwise the computed wait applies.
        if (knocking && longNote.KnockGrade < 4) {
            judgeMessageScript.Play(longNote);
            comboScript.ComboCombo(longNote.RemainingCombo + 1 );
            longNoteEffectScript.Stop();
            Transform trans = endAnimator.transform;
            trans.parent = null;
            trans.position = new Vector3(endAnimator.transform.position.x, songPlayer.DeadLine, trans.position.z);
            longNoteEndRenderer.sprite = null;
            endAnimator.Play(songPlayer.GetJudgeGradeAnimStateName(longNote.KnockGrade));
            time = 0.6f;
        }
        StartCoroutine(Recycle(time));
    }

    /// <summary>
    /// Ends the hold without judging the end. Update then stops sub checks and the timer combo,
    /// because both need knocking and fingers.
    /// </summary>
    public void LiftUp() {
        fingers = null;
        knocking = false;
        longNote.Knocking = false;
        longNoteEffectScript.Stop();
    }

    /// <summary>
    /// The deadline is the sub's insert time plus 900000 ticks, capped at the long note's end.
    /// Example: a sub at 4,000,000 with EndTime 4,500,000 gives min(4,900,000, 4,500,000) =
    /// 4,500,000. Past the last sub the old value stays, and Update does not read it.
    /// </summary>
    private void CcSubLostTime() {
        if (subCheckI < longNote.SubCount) {
            subLostTime = longNote.SubList[subCheckI].InsertTime + 900000;
            subLostTime = (subLostTime < longNote.EndTime) ? subLostTime : longNote.EndTime;
        }
    }

    /// <summary>
    /// Subs still under the note's sub parent are detached, so the note can be pooled while each
    /// sub recycles itself on its own timer. The head and end are re-parented so the next Reset
    /// finds them in place.
    /// </summary>
    private IEnumerator Recycle(float time)
    {
        yield return new WaitForSeconds(time);
        if (longNote.KnockGrade < 4) {
            longNoteEffectScript.Stop();
        }
        for (int i = 0; i < longNoteSubSheaths.Length; i++) {
            if (longNoteSubSheaths[i].longNoteSubScript.Trans.parent == longNoteSubParentTrans) {
                longNoteSubSheaths[i].longNoteSubScript.Trans.parent = null;
            }
        }
        headTeans.parent = trans;
        endAnimator.transform.parent = trans;
        noteFactory.RecycleLongNote(this);
        gameObject.SetActive(false);
    }

    bool PlayMode0 (long knockTime, long playTime, long insertTime) {
        if (!played && insertTime < playTime + BMSLib.JudgeGrade.ScriptDelay) {
            longNote.Play();
            return played = true;
        }
        return false;
    }
    bool PlayMode1 (long knockTime, long playTime, long insertTime) {
        if (!played) {
            if (longNote.Knocked || insertTime < playTime + BMSLib.JudgeGrade.ScriptDelay) {
                longNote.Play();
                return played = true;
            }
        }
        return false;
    }
    bool PlayMode2 (long knockTime, long playTime, long insertTime) {
        if (longNote.Knocked && !miss && !played) {
            if (insertTime < playTime + BMSLib.JudgeGrade.ScriptDelay || insertTime < knockTime) {
                longNote.Play();
                return played = true;
            }
        }
        return false;
    }
    bool PlayMode3 (long knockTime, long playTime, long insertTime) {
        if (longNote.Knocked && !miss && !played) {
            longNote.Play();
            return played = true;
        }
        return false;
    }

    public void Lost(long lostTime) {
    }
    /// <summary>
    /// インデックスを持つんじゃなくてScriptをもつんだったわ
    /// </summary>
    internal class LongNoteSubSheath
    {
        /// <summary>
        /// longNoteSubScript stays null until the factory's assembly coroutine assigns it.
        /// </summary>
        internal BMSLib.LongNoteSub longNoteSub;
        internal ALVOVIO_LongNoteSubScript longNoteSubScript;

        internal LongNoteSubSheath(BMSLib.LongNoteSub longNoteSub)
        {
            this.longNoteSub = longNoteSub;
        }
        internal long InsertTime {
            get { return longNoteSub.InsertTime; }
        }
        internal bool Knocked {
            get { return longNoteSub.Knocked; }
        }
        internal int Track {
            get { return longNoteSub.Track; }
        }
        internal BMSLib.NoteEntity.NoteType Type {
            get { return longNoteSub.Type; }
        }
        internal int Combo {
            get { return longNoteSub.Combo; }
        }
        /// <summary>
        /// Forwards to the segment script, which judges the sub data itself.
        /// </summary>
        internal void Knock(long knockTime) {
            longNoteSubScript.Knock(knockTime);
        }
        internal void Lost(long lostTime) {
            longNoteSubScript.Lost(lostTime);
        }
    }
}
