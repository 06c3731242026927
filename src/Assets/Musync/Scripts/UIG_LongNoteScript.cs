/*
 * Drives one pooled long (hold) note from spawn to recycle. Reset caches the player's services,
 * clears state, wraps each sub-segment in a LongNoteSubSheath for the factory to fill, and places
 * the note. Update scrolls the note, lets the chosen hit-sound mode fire, and while the note is
 * held follows the finger. Lifting early releases the hold; each sub passes when finger movement
 * matches its direction, or is lost after a timeout, and periodic combo ticks accrue while no sub
 * has been lost. An unhit head forces a Knock 2,500,000 ticks late, and passing EndTime runs
 * EndKnock, which schedules Recycle.
 */
using BMSLib;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UIG_LongNoteScript : MonoBehaviour, INoteEntityScript
{
    Transform trans;
    Transform headTeans;

    public SpriteRenderer longNoteHeadRenderer;
    public SpriteRenderer longNoteEndRenderer;
    public Animator headAnimator;
    public Animator endAnimator;
    public UIG_LongNoteEffectScript longNoteEffectScript;

    public Transform longNoteSubParentTrans;

    internal LongNote longNote;
    UIG_SongPlayer songPlayer;
    UIG_NoteFactory noteFactory;

    UIG_JudgeMessageScript judgeMessageScript;
    UIG_ComboScript comboScript;

    /// <summary>
    /// Index-aligned with longNote.SubList; the head knock consumes entry 0.
    /// </summary>
    internal LongNoteSubSheath[] longNoteSubSheaths { get; private set; }

    /// <summary>
    /// Chosen once in Start from the player's hit-effect setting. Update and Knock ignore its
    /// return value.
    /// </summary>
    PlayModeJudge playByMode;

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
        }
    }

    bool played;
    bool miss;
    bool knocking;
    bool PlayHitEffectAuto(long knockTime, long playTime, long insertTime)
    {
        var hitEffectVolume = 0.3f;
        // Auto mode plays the sound when the note comes within ScriptDelay of the clock, whether
        // or not it was hit.
        if (!played && insertTime < playTime + JudgeGrade.ScriptDelay)
        {
            songPlayer.PlayNoteHitEffectSound(hitEffectVolume);
            return played = true;
        }
        return false;
    }

    /// <summary>
    /// Enhance and Standard differ only in volume (0.55 against 0.3). Both sound once, after a
    /// knock that is not a miss.
    /// </summary>
    bool PlayHitEffectEnhance(long knockTime, long playTime, long insertTime)
    {
        var hitEffectVolume = 0.55f;
        if (longNote.Knocked && !miss && !played)
        {
            songPlayer.PlayNoteHitEffectSound(hitEffectVolume);
            return played = true;
        }
        return false;
    }

    bool PlayHitEffectStandard(long knockTime, long playTime, long insertTime)
    {
        var hitEffectVolume = 0.3f;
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
    /// Pairs a data sub with the script that shows it. Knock and Lost go through longNoteSubScript,
    /// so it must be set before either runs.
    /// </summary>
    internal class LongNoteSubSheath
    {
        internal LongNoteSub longNoteSub;
        internal UIG_LongNoteSubScript longNoteSubScript;
        internal LongNoteSubSheath(LongNoteSub longNoteSub)
        {
            this.longNoteSub = longNoteSub;
        }

        internal long InsertTime { get { return longNoteSub.InsertTime; } }
        internal bool Knocked { get { return longNoteSub.Knocked; } }
        internal int Track { get { return longNoteSub.Track; } }
        internal NoteEntity.NoteType Type { get { return longNoteSub.Type; } }
        internal int Combo { get { return longNoteSub.Combo; } }

        internal void Knock(long knockTime)
        {
            longNoteSubScript.Knock(knockTime);
        }

        internal void Lost(long lostTime)
        {
            longNoteSubScript.Lost(lostTime);
        }
    }

    public void Reset()
    {
        // Services are looked up on the first Reset only; later Resets reuse them.
        if (songPlayer == null)
        {
            songPlayer = longNote.bmsPlayer as UIG_SongPlayer;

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
        // BeatTime is in seconds, since Knock sets comboCheckShift from it and Update counts that
        // down with deltaTime. Times 1e7 gives ticks, so checkEndTime sits 1/16 beat before
        // EndTime. For example, a 0.5 s beat puts it 312,500 ticks early.
        checkEndTime = longNote.EndTime - (long)(songPlayer.BeatTime * 1e7f / 16);

        // Combo ticks begin only 900,000 ticks after the head time.
        comboStartTime = longNote.InsertTime + 300 * 3000L;
        fingers = null;
        subCheckI = 0;
        subCheck = false;

        // Recycle delay in ticks, used when the end is not held; EndKnock divides it by 1e7 to get
        // seconds.
        waitToDisappearTime = (long)(300f / songPlayer.GetSpeedL(longNote.EndTime));

        longNoteSubSheaths = new LongNoteSubSheath[longNote.SubCount];
        for (int i = 0; i < longNote.SubCount; i++)
        {
            longNoteSubSheaths[i] = new LongNoteSubSheath(longNote.SubList[i]);
        }

        // The factory needs the sheath array built just above.
        noteFactory.AssembleLongNote(this);

        headTeans.localPosition = Vector3.zero;
        trans.position = new Vector3(songPlayer.TrackX[longNote.Track], songPlayer.GetDistance(longNote.InsertTime), 0);
    }

    void Update()
    {
        if (longNote == null)
        {
            return;
        }

        // Before checkEndTime, y comes from the time lookup; after it, the note keeps moving at
        // SpeedF per second instead of being pinned to the line.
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
                TouchButtonClass.FingerTouch onScreenFinger = null;
                for (int i = 0; i < fingers.Count; i++)
                {
                    // Takes the last on-screen finger in the list; if none is on screen, the last
                    // known position is kept.
                    onScreenFinger = fingers[i].onScreen ? fingers[i] : onScreenFinger;
                }
                fingerPosition = onScreenFinger != null ? onScreenFinger.touch.position : fingerPosition;
                // Lifting before checkEndTime ends the hold; within the final 1/16 beat a lifted
                // finger is tolerated.
                if (onScreenFinger == null && songPlayer.PlayTicks < checkEndTime)
                {
                    LiftUp();
                }
                else
                {
                    if (subCheckI < longNote.SubCount)
                    {
                        // A sub is pre-checked once it is within 1,500,000 ticks. subCheckI is at
                        // least 1 here because the head knock advanced it.
                        if (!subCheck && longNote.SubList[subCheckI].InsertTime < songPlayer.PlayTicks + 150L * 10000L)
                        {
                            // The previous sub's MoveTrack sets the direction: 0 always passes,
                            // and otherwise finger dx since lastPosition must share its sign. For
                            // example, -1 with dx -40 gives 40, which passes.
                            var lastMoveTrack = longNote.SubList[subCheckI - 1].MoveTrack;
                            if (lastMoveTrack == 0)
                            {
                                subCheck = true;
                            }
                            else
                            {
                                var tempMoveX = fingerPosition.x - lastPosition.x;
                                if (tempMoveX / lastMoveTrack > 0)
                                {
                                    subCheck = true;
                                }
                            }
                        }
                        // 判定线每次movetrack的时间久则方向误差越大 因此在绝对判定上加入相对判定
                        if (subCheck && longNote.SubList[subCheckI].InsertTime < songPlayer.PlayTicks + JudgeGrade.ScriptDelay)
                        {
                            // A passed sub resets the direction baseline to the finger, adds its
                            // combo, knocks it, shows the judgment and moves the lost deadline on.
                            lastPosition = fingerPosition;
                            comboScript.ComboCombo(longNoteSubSheaths[subCheckI].Combo);

                            longNoteSubSheaths[subCheckI++].Knock(songPlayer.PlayTicks);

                            judgeMessageScript.Play(longNoteSubSheaths[subCheckI - 1].longNoteSub);
                            CcSubLostTime();

                            inARow = true;

                            subCheck = false;
                        }
                        else if (!subCheck && subLostTime < songPlayer.PlayTicks)
                        {
                            // A sub not matched by its deadline is lost, and inARow goes false,
                            // which pauses combo ticks until a later sub passes.
                            longNoteSubSheaths[subCheckI++].Lost(songPlayer.PlayTicks);

                            CcSubLostTime();

                            inARow = false;
                        }
                    }

                    // Awards longNote.Combo every ComboInterval seconds while held, after
                    // comboStartTime, until the end is judged.
                    if (inARow && comboStartTime < songPlayer.PlayTicks && !endKnock)
                    {
                        comboCheckShift -= Time.deltaTime;
                        if (comboCheckShift < 0)
                        {
                            comboCheckShift = longNote.ComboInterval;
                            comboScript.ComboCombo(longNote.Combo);
                            judgeMessageScript.Play(longNote);
                        }
                    }
                }
            }

            // Runs whether or not the note is still held; EndKnock's flag makes it act once.
            if (longNote.EndTime < songPlayer.PlayTicks)
            {
                EndKnock();
            }
        }
        else if (!longNote.Knocked && !miss && longNote.InsertTime < songPlayer.PlayTicks - 250L * 10000L)
        {
            // miss is set before the forced Knock so that Enhance and Standard stay silent.
            miss = true;
            if (songPlayer.MissVibrate && Application.platform != RuntimePlatform.WindowsEditor)
            {
                // Vibration is skipped when running in the Windows editor.
                Handheld.Vibrate();
            }

            Knock(songPlayer.PlayTicks);
        }
    }

    /// <summary>code随时发生 trueKnock 只有开始头判时才算是true</summary>
    public bool Knock(long knockTime)
    {
        // longNote decides whether the knock counts; if it refuses, only the current knocked state
        // is reported.
        if (!longNote.Knock(knockTime))
        {
            return longNote.Knocked;
        }

        // animation 动画
        longNoteHeadRenderer.sprite = null;
        headAnimator.Play(songPlayer.GetJudgeGradeAnimStateName(longNote.KnockGrade));
        judgeMessageScript.Play(longNote);

        // Seconds until the first combo tick.
        comboCheckShift = songPlayer.BeatTime / 6;//1/24

        if (longNote.KnockGrade < 4)
        {
            // The last finger on this track seeds both the current position and the direction
            // baseline.
            fingers = TouchButtonClass.GetFingerTouchs(longNote.Track);
            if (fingers.Count > 0)
            {
                lastPosition = fingerPosition = fingers[fingers.Count - 1].touch.position;
            }

            // The head is detached and pinned at DeadLine, so its hit animation stays on the line
            // while the body scrolls.
            headTeans.parent = null;
            headTeans.position = new Vector3(songPlayer.TrackX[longNote.Track], songPlayer.DeadLine, headTeans.position.z);

            knocking = true;
            longNote.Knocking = true;
            inARow = true;

            // The head counts 1 plus sub 0's combo, and sub 0 is then knocked.
            comboScript.ComboCombo(1 + longNoteSubSheaths[subCheckI].Combo);

            longNoteEffectScript.Play();

            longNoteSubSheaths[subCheckI++].Knock(songPlayer.PlayTicks);

            // Grades 0 and 1 credit every sub whose EndTime has already passed, catching up after
            // a late head hit.
            if (longNote.KnockGrade < 2)
            {
                while (subCheckI < longNote.SubCount && longNote.SubList[subCheckI].EndTime < songPlayer.PlayTicks)
                {
                    comboScript.ComboCombo(longNoteSubSheaths[subCheckI].Combo);
                    longNoteSubSheaths[subCheckI++].Knock(songPlayer.PlayTicks);
                }
            }
            CcSubLostTime();
            // The judgment-line flash plays for grades 0 to 2 only.
            if (longNote.KnockGrade < 3)
            {
                songPlayer.judgeLineScript.Play();
            }
        }
        else
        {
            // Grade 4 and above is a miss: the combo breaks and no hold tracking begins.
            miss = true;

            comboScript.BreakCombo();
        }

        // Running the mode check again lets the hit sound fire on the same frame as the knock.
        playByMode(longNote.KnockTime, songPlayer.PlayTicks, longNote.InsertTime);

        return longNote.Knocked;
    }

    bool endKnock;
    private void EndKnock()
    {
        if (endKnock)
        {
            return;
        }
        endKnock = true;
        // Default wait: waitToDisappearTime converted from ticks to seconds.
        var waitTime = waitToDisappearTime / 1e+07f;
        // animation 动画
        if (knocking && longNote.KnockGrade < 4)
        {
            // If still held at the end with a non-miss grade, this awards the remaining combo plus
            // one, plays the end animation detached at DeadLine, and waits 0.6 s.
            judgeMessageScript.Play(longNote);
            comboScript.ComboCombo(longNote.RemainingCombo + 1);
            longNoteEffectScript.Stop();
            Transform endTrans = endAnimator.transform;
            endTrans.parent = null;
            endTrans.position = new Vector3(endAnimator.transform.position.x, songPlayer.DeadLine, endTrans.position.z);
            longNoteEndRenderer.sprite = null;
            endAnimator.Play(songPlayer.GetJudgeGradeAnimStateName(longNote.KnockGrade));
            waitTime = 0.6f;
        }

        StartCoroutine(Recycle(waitTime));
    }

    /// <summary>抬起</summary>
    public void LiftUp()
    {
        // With knocking false, Update stops judging subs and ticking combo, and EndKnock later
        // skips the end award.
        fingers = null;
        knocking = false;
        longNote.Knocking = false;
        longNoteEffectScript.Stop();
    }

    /// <summary>中间部分判定和判定线</summary>
    float comboCheckShift;
    long checkEndTime;

    long subLostTime;
    int subCheckI;

    bool subCheck;
    bool inARow;
    long comboStartTime;

    List<TouchButtonClass.FingerTouch> fingers;

    Vector2 fingerPosition;
    Vector2 lastPosition;

    private void CcSubLostTime()
    {
        if (subCheckI < longNote.SubCount)
        {
            // The deadline is the sub time plus 900,000 ticks, capped at EndTime. For example, a
            // sub at 10,000,000 with the end at 10,500,000 gives 10,900,000, which is capped to
            // 10,500,000.
            subLostTime = longNote.SubList[subCheckI].InsertTime + 300 * 3000L;
            subLostTime = subLostTime < longNote.EndTime ? subLostTime : longNote.EndTime;
        }
    }

    /// <summary>
    /// After the wait, releases sub scripts still parented here, re-attaches the head and end
    /// animators to this note, returns the note to the factory and deactivates it.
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

    internal long waitToDisappearTime;

    /// <summary>
    /// Alternative key-sound triggers that call longNote.Play once. Mode 0 fires on time alone,
    /// mode 1 fires on time or knock, mode 2 fires after a good knock once the time window or knock
    /// time is past, and mode 3 fires on a good knock.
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
}
