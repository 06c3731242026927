/*
 * Drives one pooled long note on screen. Reset binds it to its LongNote data and the song player.
 * Update scrolls it, follows the holding finger, judges its sub notes in order and awards hold
 * combos. EndKnock then ends it and schedules Recycle. Knock handles the first hit, or is called
 * by Update itself once the head is 0.25 s late; a grade below 4 starts the hold, and any other
 * grade breaks the combo. Flags such as knocking, miss and endKnock are cleared only in Reset, so
 * Reset must run before each reuse. Times are in ticks of 10,000,000 per second, as EndKnock's
 * conversion to seconds shows.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using BMSLib;
using System.Collections;

/// <summary>
/// 表示一个长条
/// </summary>
public class UII_LongNoteScript : MonoBehaviour, INoteEntityScript
{
    private Transform trans;
    /// <summary>
    /// Cached transform of the head animator. Knock detaches it so it stays pinned on the dead line
    /// while the note is held, and Recycle parents it back under this note.
    /// </summary>
    private Transform headTeans;
    public SpriteRenderer longNoteHeadRenderer;
    public SpriteRenderer longNoteEndRenderer;
    public Animator headAnimator;
    public Animator endAnimator;
    public UII_LongNoteEffectScript longNoteEffectScript;
    public Transform longNoteSubParentTrans;

    /// <summary>
    /// Must be assigned before Reset, which reads it on every reuse.
    /// </summary>
    internal LongNote longNote;
    private UII_SongPlayer songPlayer;
    private UII_NoteFactory noteFactory;
    private UII_JudgeMessageScript judgeMessageScript;
    private UII_ComboScript comboScript;

    /// <summary>
    /// Chosen once in Start from the hit effect setting and called every frame from Update and once
    /// more from Knock.
    /// </summary>
    private PlayModeJudge playByMode;
    /// <summary>
    /// Set once the hit sound has played for this use, so each sound mode plays it at most once.
    /// </summary>
    private bool played;
    private bool miss;
    /// <summary>
    /// True from a hit graded below 4 until LiftUp; Update judges subs and ticks hold combos only
    /// while it is set.
    /// </summary>
    private bool knocking;
    private bool endKnock;
    /// <summary>
    /// Ticks to wait after the end before recycling when the note is not held at its end.
    /// </summary>
    internal long waitToDisappearTime;
    /// <summary>
    /// Seconds left until the next hold combo tick; Knock starts it at BeatTime / 6 and Update
    /// refills it with ComboInterval.
    /// </summary>
    private float comboCheckShift;

    /// <summary>
    /// One sixteenth of a beat before EndTime. Before it, the note follows GetDistance and a lifted
    /// finger ends the hold; after it, the note drifts down at SpeedF and lifting is tolerated.
    /// </summary>
    private long checkEndTime;

    /// <summary>
    /// Tick after which the current sub is lost if the finger has not been aimed at it; see
    /// CcSubLostTime.
    /// </summary>
    private long subLostTime;
    /// <summary>
    /// Index of the next sub to judge; it only moves forward.
    /// </summary>
    private int subCheckI;
    /// <summary>
    /// Set when the finger has moved in the direction the next sub needs; a set flag also keeps
    /// that sub from being lost.
    /// </summary>
    private bool subCheck;
    /// <summary>
    /// False after a sub is lost; hold combos tick only while it is true.
    /// </summary>
    private bool inARow;

    /// <summary>
    /// Hold combos start 900,000 ticks (0.09 s) after the head's time.
    /// </summary>
    private long comboStartTime;

    private List<TouchButtonClass.FingerTouch> fingers;
    private Vector2 fingerPosition;
    private Vector2 lastPosition;

    /// <summary>
    /// One sheath per sub entry, rebuilt in each Reset.
    /// </summary>
    internal LongNoteSubSheath[] longNoteSubSheaths { get; private set; }

    private void Start()
    {
        switch (songPlayer.HitEffectSetting)
        {
            case HitEffectMode.Auto: playByMode = PlayHitEffectAuto; break;
            case HitEffectMode.Enhance: playByMode = PlayHitEffectEnhance; break;
            case HitEffectMode.Standard: playByMode = PlayHitEffectStandard; break;
            case HitEffectMode.Off: playByMode = DoNotPlayHitEffect; break;
        }
    }

    /// <summary>
    /// Auto mode plays the sound when the head's time comes within ScriptDelay, whether or not it
    /// was hit.
    /// </summary>
    private System.Boolean PlayHitEffectAuto(long knockTime, long playTime, long insertTime)
    {
        float v = 0.3f;
        if (!played && insertTime < playTime + JudgeGrade.ScriptDelay)
        {
            songPlayer.PlayNoteHitEffectSound(v);
            return played = true;
        }
        return false;
    }

    private System.Boolean PlayHitEffectEnhance(long knockTime, long playTime, long insertTime)
    {
        float v = 0.55f;
        // Enhance and Standard differ only in volume (0.55 against 0.3); both need a hit that is
        // not a miss.
        if (longNote.Knocked && !miss && !played)
        {
            songPlayer.PlayNoteHitEffectSound(v);
            return played = true;
        }
        return false;
    }

    private System.Boolean PlayHitEffectStandard(long knockTime, long playTime, long insertTime)
    {
        float v = 0.3f;
        if (longNote.Knocked && !miss && !played)
        {
            songPlayer.PlayNoteHitEffectSound(v);
            return played = true;
        }
        return false;
    }

    private System.Boolean DoNotPlayHitEffect(long knockTime, long playTime, long insertTime)
    {
        return false;
    }

    /// <summary>
    /// Start reads songPlayer, which is first set here, so Reset has to run before this object's
    /// first Start.
    /// </summary>
    public void Reset()
    {
        // References are cached on the first use only; later calls just reset state.
        if (songPlayer == null)
        {
            songPlayer = longNote.bmsPlayer as UII_SongPlayer;
            judgeMessageScript = songPlayer.judgeMessageScript;
            comboScript = songPlayer.comboScript;
            noteFactory = songPlayer.noteFactory;
            trans = base.transform;
            headTeans = headAnimator.transform;
        }

        played = false;
        knocking = false;
        miss = false;
        endKnock = false;
        subCheck = false;

        // 初始化特效
        longNoteEffectScript.SetLongNote(longNote);

        // Example: BeatTime 0.5 gives 0.5 * 10,000,000 / 16 = 312,500 ticks before EndTime.
        checkEndTime = longNote.EndTime - (long)(songPlayer.BeatTime * 10000000 / 16);
        comboStartTime = longNote.InsertTime + 900000L;

        fingers = null;

        subCheckI = 0;

        // The wait gets shorter as the speed at the end rises; a speed of 0.0001 gives 3,000,000
        // ticks, which is 0.3 s.
        waitToDisappearTime = (long)(300f / songPlayer.GetSpeedL(longNote.EndTime));

        longNoteSubSheaths = new LongNoteSubSheath[longNote.SubCount];
        for (int i = 0; i < longNote.SubCount; i++)
        {
            longNoteSubSheaths[i] = new LongNoteSubSheath(longNote.SubList[i]);
        }

        // Knock moves the head, so it is put back at its local origin for reuse.
        headTeans.localPosition = Vector3.zero;
        trans.position = new Vector3(
            songPlayer.TrackX[longNote.Track], 
            songPlayer.GetDistance(longNote.InsertTime), 
            0.0f);
    }

    private void Update()
    {
        if (longNote == null) return;

        // Until near the end, position is recomputed each frame so the note follows the song's
        // distance curve exactly.
        if (songPlayer.PlayTicks < checkEndTime)
        {
            trans.position = new Vector3(trans.position.x, songPlayer.GetDistance(longNote.InsertTime), 0f);
        }
        else
        {
            trans.Translate(0.0f, Time.deltaTime * (-songPlayer.SpeedF), 0.0f);
        }

        // Run every frame so that Auto mode can sound on time even without a hit.
        playByMode(longNote.KnockTime, songPlayer.PlayTicks, longNote.InsertTime);

        if (longNote.Knocked)
        {
            if (knocking && fingers != null)
            {
                // 检查手指是否还在按住
                TouchButtonClass.FingerTouch firstTouch = null;
                // Keeps the last finger in the list that is still on screen.
                for (int i = 0; i < fingers.Count ; i++)
                {
                    firstTouch = fingers[i].onScreen ? fingers[i] : firstTouch;
                }

                // With no finger on screen, the last known position is kept.
                fingerPosition = firstTouch != null ? firstTouch.touch.position : fingerPosition;

                // Lifting before checkEndTime ends the hold. After it, the note still finishes
                // through EndKnock below.
                if (firstTouch == null && songPlayer.PlayTicks < checkEndTime)
                {
                    // 手指已抬起
                    LiftUp();
                    return;
                }

                // 子长条
                if (subCheckI < longNote.SubCount)
                {
                    // The direction check opens 1,500,000 ticks (0.15 s) before the sub's time.
                    if (!subCheck && longNote.SubList[subCheckI].InsertTime < songPlayer.PlayTicks + 1500000L)
                    {
                        // The direction comes from the previous sub. subCheckI is at least 1 here,
                        // because Knock already advanced it past sheath 0.
                        int nextMoveTrack = longNote.SubList[subCheckI - 1].MoveTrack;

                        // 如果是横向长条，检查游标是否移动到正确的方向
                        if (nextMoveTrack == 0)
                        {
                            subCheck = true;
                        }
                        else
                        {
                            float moveOffset = fingerPosition.x - lastPosition.x;

                            // The ratio is positive only when the finger moved the same way as
                            // MoveTrack. For example, a MoveTrack of -2 with a move of -30 px
                            // gives 15, which passes. No movement at all gives 0, which fails.
                            if (moveOffset / nextMoveTrack > 0f)
                            {
                                subCheck = true;
                            }
                        }
                    }

                    // A sub counts as hit once it is aimed and its time is within ScriptDelay.
                    if (subCheck && longNote.SubList[subCheckI].InsertTime < songPlayer.PlayTicks + JudgeGrade.ScriptDelay)
                    {
                        // 子长条命中
                        lastPosition = fingerPosition;
                        comboScript.ComboCombo(longNoteSubSheaths[subCheckI].Combo);
                        // Post-increment: the judge message below reads the sheath just knocked at
                        // subCheckI - 1.
                        longNoteSubSheaths[subCheckI++].Knock(songPlayer.PlayTicks);

                        // 反馈音符分数
                        judgeMessageScript.Play(longNoteSubSheaths[subCheckI - 1].longNoteSub.KnockGrade);

                        // Moves the lost deadline to the next sub.
                        CcSubLostTime();
                        inARow = true;
                        subCheck = false;
                    }
                    else
                    {
                        // A sub that was never aimed is lost after its deadline. Grade 3 is shown,
                        // and inARow stops the hold combo until a later sub is hit.
                        if (!subCheck && subLostTime < songPlayer.PlayTicks)
                        {
                            // 反馈音符分数
                            judgeMessageScript.Play(3);

                            longNoteSubSheaths[subCheckI++].Lost(songPlayer.PlayTicks);

                            CcSubLostTime();
                            inARow = false;
                        }
                    }
                }

                // Hold combo ticks come every ComboInterval seconds, starting BeatTime / 6 seconds
                // after the hit, and stop once the end is judged.
                if (inARow && comboStartTime < songPlayer.PlayTicks && !endKnock)
                {
                    comboCheckShift -= Time.deltaTime;

                    if (comboCheckShift < 0.0f)
                    {
                        comboCheckShift = longNote.ComboInterval;

                        // 长条连击
                        comboScript.ComboCombo(longNote.Combo);
                        
                        // 反馈音符分数
                        judgeMessageScript.Play(longNote.KnockGrade);
                    }
                }
            }

            // EndKnock guards itself, so calling it every frame after EndTime is harmless.
            if (longNote.EndTime < songPlayer.PlayTicks)
            {
                // 结束判定
                EndKnock();
            }
        }
        else
        {
            // 长条miss
            if (!longNote.Knocked && !miss && longNote.InsertTime < songPlayer.PlayTicks - 2500000L)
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
    /// Does its work only when longNote.Knock succeeds, then returns whether the note counts as
    /// knocked.
    /// </summary>
    public System.Boolean Knock(long knockTime)
    {
        if (longNote.Knock(knockTime))
        {
            longNoteHeadRenderer.sprite = null;

            // 反馈特效动画
            headAnimator.Play(songPlayer.GetJudgeGradeAnimStateName(longNote.KnockGrade));

            // 反馈音符分数
            judgeMessageScript.Play(longNote.KnockGrade);

            // The first hold combo tick comes BeatTime / 6 seconds after the hit.
            comboCheckShift = songPlayer.BeatTime / 6.0f;

            // Grades below 4 count as hits and start the hold; higher grades mark a miss.
            if (longNote.KnockGrade < 4)
            {
                // 找到要按住这个长条的手指
                fingers = TouchButtonClass.GetFingerTouchs(longNote.Track);
                if(fingers.Count > 0)
                {
                    // The last finger on the note's track becomes the one tracked, and its
                    // position is also the start point for the first direction check.
                    lastPosition = fingerPosition = fingers[fingers.Count - 1].touch.position;
                }

                // Detaching the head keeps it on the dead line while the body scrolls past.
                headTeans.parent = null;
                headTeans.position = new Vector3(
                    songPlayer.TrackX[longNote.Track],
                    songPlayer.DeadLine,
                    headTeans.position.z);
                knocking = true;
                longNote.Knocking = true;
                inARow = true;

                // 特效
                comboScript.ComboCombo(1 + longNoteSubSheaths[subCheckI].Combo);
                longNoteEffectScript.Play();

                longNoteSubSheaths[subCheckI++].Knock(songPlayer.PlayTicks);

                // Only grades 0 and 1 also credit subs whose EndTime has already passed at a late
                // hit.
                if (longNote.KnockGrade < 2)
                {
                    // 补完subnote，Great和Good才会判定子长条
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

                // 断连击
                comboScript.BreakCombo();
            }

            // Run again so that Enhance and Standard sound in the same frame as the hit.
            playByMode(longNote.KnockTime, songPlayer.PlayTicks, longNote.InsertTime);
        }
        return longNote.Knocked;
    }

    /// <summary>
    /// Runs once per use. It waits waitToDisappearTime, converted to seconds, before recycling. A
    /// note still held with a hit grade instead gets RemainingCombo + 1 combos, its end animation
    /// on the dead line, and a fixed 0.6 s wait.
    /// </summary>
    private void EndKnock()
    {
        if (endKnock) return;
        endKnock = true;

        float time = waitToDisappearTime / 10000000f;

        if (knocking)
        {
            if (longNote.KnockGrade < 4)
            {
                judgeMessageScript.Play(longNote.KnockGrade);
                comboScript.ComboCombo(longNote.RemainingCombo + 1);

                // 停止特效
                longNoteEffectScript.Stop();

                // 播放结尾特效
                Transform endAnimatorTrans = endAnimator.transform;
                // Detached so the end animation stays on the dead line instead of moving with the
                // body.
                endAnimatorTrans.parent = null;
                endAnimatorTrans.position = new Vector3(
                    endAnimator.transform.position.x,
                    songPlayer.DeadLine,
                    endAnimatorTrans.position.z);

                endAnimator.Play(songPlayer.GetJudgeGradeAnimStateName(longNote.KnockGrade));

                time = 0.6f;
            }
        }
        StartCoroutine(Recycle(time));
    }

    /// <summary>
    /// After this, knocking is false, so Update no longer judges subs or ticks combos, and EndKnock
    /// uses the plain disappear wait.
    /// </summary>
    public void LiftUp()
    {
        fingers = null;
        knocking = false;
        longNote.Knocking = false;

        // 停止特效
        longNoteEffectScript.Stop();
    }

    /// <summary>
    /// Example: an InsertTime of 20,000,000 gives 20,900,000, which is capped to an EndTime of
    /// 20,500,000. Past the last sub the old deadline stays, but Update no longer reads it.
    /// </summary>
    private void CcSubLostTime()
    {
        if (subCheckI < longNote.SubCount)
        {
            subLostTime = longNote.SubList[subCheckI].InsertTime + 900000L;
            subLostTime = subLostTime < longNote.EndTime ? subLostTime : longNote.EndTime;
        }
    }

    /// <summary>
    /// Sub objects parented under longNoteSubParentTrans are detached first, because deactivating
    /// this object would also deactivate them. The head and end animators are then parented back
    /// before the note returns to the factory.
    /// </summary>
    private IEnumerator Recycle(float time)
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

    private System.Boolean PlayMode0(long knockTime, long playTime, long insertTime)
    {
        if (!played && insertTime < playTime + JudgeGrade.ScriptDelay)
        {
            longNote.Play();
            return played = true;
        }
        return false;
    }

    private System.Boolean PlayMode1(long knockTime, long playTime, long insertTime)
    {
        if (!played && (longNote.Knocked || insertTime < playTime + JudgeGrade.ScriptDelay))
        {
            longNote.Play();
            return played = true;
        }
        return false;
    }

    private System.Boolean PlayMode2(long knockTime, long playTime, long insertTime)
    {
        if (longNote.Knocked && !miss && !played && (insertTime < playTime + JudgeGrade.ScriptDelay || insertTime < knockTime))
        {
            longNote.Play();
            return played = true;
        }
        return false;
    }

    private System.Boolean PlayMode3(long knockTime, long playTime, long insertTime)
    {
        if (longNote.Knocked && !miss && !played)
        {
            longNote.Play();
            return played = true;
        }
        return false;
    }

    /// <summary>
    /// Pairs a sub's data with its on-screen script; Knock and Lost forward to that script.
    /// </summary>
    internal class LongNoteSubSheath
    {
        internal LongNoteSub longNoteSub;
        internal UII_LongNoteSubScript longNoteSubScript;

        internal LongNoteSubSheath(LongNoteSub longNoteSub)
        {
            this.longNoteSub = longNoteSub;
        }

        internal long InsertTime
        {
            get { return longNoteSub.InsertTime; }
        }

        internal System.Boolean Knocked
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

    public void Lost(long lostTime){}
}
