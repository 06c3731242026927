/*
 * Drives one pooled long note made of sliding segments. Reset places the head at the note's track
 * and time and the tail where the last segment ends; Start picks the hit-sound rule and needs the
 * songPlayer that only Reset sets. Knock judges the head, and on a hit it pins the head to the
 * judge line and follows the newest held finger in that track's half. Update then judges each
 * segment in order, pays hold combos while segments keep being hit, and at EndTime calls EndKnock,
 * which pays the rest and recycles the object.
 */
using BMSLib;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// UIC 的长条：头、尾与按住特效（UIC_LongNoteEffectScript）；子长条只有判定，没有自己的物体
/// </summary>
public class UIC_LongNoteScript : MonoBehaviour, INoteEntityScript
{
    public Animator headAnimator;
    public Animator endAnimator;
    public SpriteRenderer longNoteHeadRenderer;
    public SpriteRenderer longNoteEndRenderer;
    public UIC_LongNoteEffectScript longNoteEffectScript;

    internal LongNote longNote;

    private Transform trans;
    private Transform headTrans;
    private Transform endTrans;
    private UIC_SongPlayer songPlayer;
    private UIC_NoteFactory noteFactory;
    private UIC_ComboScript comboScript;
    private PlayModeJudge playByMode;

    private bool played;
    private bool miss;
    private bool knocking;
    private bool endKnock;

    private float comboCheckShift;
    private long checkEndTime;
    private long subLostTime;
    private int subCheckI;
    private bool subCheck;
    private bool inARow;
    private long comboStartTime;
    private List<TouchButtonClass.FingerTouch> fingers;
    private Vector2 fingerPosition;
    private Vector2 lastPosition;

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

    /// <summary>
    /// Auto mode sounds once the note's time is within ScriptDelay of the play time, whether or not
    /// the note was hit; the played flag makes each rule fire at most once.
    /// </summary>
    bool PlayHitEffectAuto(long knockTime, long playTime, long insertTime)
    {
        if (!played && insertTime < playTime + JudgeGrade.ScriptDelay)
        {
            songPlayer.PlayNoteHitEffectSound(0.3f);
            return played = true;
        }
        return false;
    }

    bool PlayHitEffectEnhance(long knockTime, long playTime, long insertTime)
    {
        if (longNote.Knocked && !miss && !played)
        {
            songPlayer.PlayNoteHitEffectSound(0.55f);
            return played = true;
        }
        return false;
    }

    bool PlayHitEffectStandard(long knockTime, long playTime, long insertTime)
    {
        if (longNote.Knocked && !miss && !played)
        {
            songPlayer.PlayNoteHitEffectSound(0.3f);
            return played = true;
        }
        return false;
    }

    bool DoNotPlayHitEffect(long knockTime, long playTime, long insertTime)
    {
        return false;
    }

    public void Reset()
    {
        // References are cached only once per pooled object; the rest of Reset runs on every reuse
        // and needs longNote already set, with at least one segment.
        if (songPlayer == null)
        {
            songPlayer = longNote.bmsPlayer as UIC_SongPlayer;
            noteFactory = songPlayer.noteFactory;
            comboScript = songPlayer.comboScript;
            trans = transform;
            headTrans = headAnimator.transform;
            endTrans = endAnimator.transform;
        }
        played = false;
        miss = false;
        knocking = false;
        endKnock = false;
        fingers = null;
        subCheckI = 0;
        subCheck = false;
        longNoteEffectScript.SetLongNote(longNote);
        // Hold checks stop a sixteenth of a beat before the end: BeatTime is in seconds and ticks
        // run at 10,000,000 per second, so a 0.5 s beat gives 312,500 ticks.
        checkEndTime = longNote.EndTime - (long)(songPlayer.BeatTime * 10000000 / 16);
        // Hold combos start 900,000 ticks (0.09 s) after the head's time.
        comboStartTime = longNote.InsertTime + 900000;

        // 头尾用该轨的音符面
        longNoteHeadRenderer.sprite = noteFactory.noteFaceSprites[longNote.Track * 2 - 2];
        // Sprites come in pairs per track, so track 1 uses index 0 and track 3 uses index 4; the
        // tail uses the track where the last segment ends.
        longNoteEndRenderer.sprite = noteFactory.noteFaceSprites[longNote.SubList[longNote.SubCount - 1].EndTrack * 2 - 2];

        trans.position = new Vector3(songPlayer.TrackX[longNote.Track], songPlayer.GetDistance(longNote.InsertTime), 0);
        headTrans.localPosition = Vector3.zero;
        // The tail is a child of the note, so its offset is the difference in track X and in
        // distance between the end and the start.
        endTrans.localPosition = new Vector3(songPlayer.TrackX[longNote.SubList[longNote.SubCount - 1].EndTrack] - songPlayer.TrackX[longNote.Track],
            songPlayer.GetDistance(longNote.EndTime) - songPlayer.GetDistance(longNote.InsertTime), 0);
    }

    void Update()
    {
        if (longNote == null)
        {
            return;
        }

        // Before checkEndTime the note's height comes from the chart distance; after that, the
        // note slides down at SpeedF units per second.
        if (songPlayer.PlayTicks < checkEndTime)
        {
            trans.position = new Vector3(trans.position.x, songPlayer.GetDistance(longNote.InsertTime), 0);
        }
        else
        {
            trans.Translate(0, Time.deltaTime * -songPlayer.SpeedF, 0);
        }

        // This is called every frame, and the played flag keeps the sound to a single play.
        playByMode(longNote.KnockTime, songPlayer.PlayTicks, longNote.InsertTime);

        if (longNote.Knocked)
        {
            if (knocking && fingers != null)
            {
                TouchButtonClass.FingerTouch onScreen = null;
                // The last on-screen entry is the newest held finger, because the list keeps press
                // order; fingerPosition keeps its old value when no finger is held.
                for (int i = 0; i < fingers.Count; i++)
                {
                    onScreen = fingers[i].onScreen ? fingers[i] : onScreen;
                }
                fingerPosition = onScreen == null ? fingerPosition : onScreen.touch.position;

                // Letting go before checkEndTime ends the hold for good, because LiftUp clears
                // fingers and knocking, so no more segments or hold combos are judged; lifting
                // after checkEndTime is allowed.
                if (onScreen == null && songPlayer.PlayTicks < checkEndTime)
                {
                    LiftUp();
                    return;
                }

                if (subCheckI < longNote.SubCount)
                {
                    LongNoteSub longNoteSub = longNote.SubList[subCheckI];
                    // From 1,500,000 ticks (0.15 s) before a segment starts, the check is retried
                    // every frame until it passes; subCheckI is at least 1 here because the head
                    // already took segment 0.
                    if (!subCheck && longNoteSub.InsertTime < songPlayer.PlayTicks + 1500000)
                    {
                        // 上一段斜向时，手指要跟着移动
                        int move = longNote.SubList[subCheckI - 1].MoveTrack;
                        // The finger must have moved along the previous segment's slant since
                        // lastPosition: a MoveTrack of 2 with a move of +40 px gives 20 > 0 and
                        // passes, while no movement gives 0 and fails; a straight segment passes
                        // at once.
                        subCheck = move == 0 || (fingerPosition.x - lastPosition.x) / move > 0;
                    }
                    if (subCheck && longNoteSub.InsertTime < songPlayer.PlayTicks + JudgeGrade.ScriptDelay)
                    {
                        // The position at this hit becomes the baseline for the next segment's
                        // direction check.
                        lastPosition = fingerPosition;
                        comboScript.ComboCombo(longNoteSub.Combo);
                        longNoteSub.Knock(songPlayer.PlayTicks);
                        subCheckI++;
                        songPlayer.judgeMessageScript.Play(longNoteSub.KnockGrade);
                        CcSubLostTime();
                        inARow = true;
                        subCheck = false;
                    }
                    else if (!subCheck && subLostTime < songPlayer.PlayTicks)
                    {
                        longNoteSub.Lost(songPlayer.PlayTicks);
                        subCheckI++;
                        CcSubLostTime();
                        inARow = false;
                    }
                }
                // Hold combos come every ComboInterval seconds, the first one about BeatTime / 6
                // seconds after comboStartTime.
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
            // EndTime ends the note whether or not it is still held; EndKnock ignores repeat
            // calls.
            if (longNote.EndTime < songPlayer.PlayTicks)
            {
                EndKnock();
            }
        }
        else if (!miss && longNote.InsertTime < songPlayer.PlayTicks - 2500000)
        {
            miss = true;
            if (songPlayer.MissVibrate && Application.platform != RuntimePlatform.WindowsEditor)
            {
                Handheld.Vibrate();
            }
            Knock(songPlayer.PlayTicks);
        }
    }

    public bool Knock(long knockTime)
    {
        // A refused knock changes nothing and only reports whether the note was already knocked.
        if (!longNote.Knock(knockTime))
        {
            return longNote.Knocked;
        }
        headAnimator.Play(songPlayer.GetJudgeGradeAnimStateName(longNote.KnockGrade));
        songPlayer.judgeMessageScript.Play(longNote.KnockGrade);
        comboCheckShift = songPlayer.BeatTime / 6;

        // Grades below 4 count as a hit; a grade of 4 or above is a miss that breaks the combo.
        if (longNote.KnockGrade < 4)
        {
            // This is the live list for the track's half and is kept for the whole hold; its
            // newest finger gives the starting position.
            fingers = TouchButtonClass.GetFingerTouchs(longNote.Track);
            if (fingers.Count > 0)
            {
                lastPosition = fingerPosition = fingers[fingers.Count - 1].touch.position;
            }
            // The head is unparented and pinned at the judge line while the body keeps moving;
            // Recycle reparents it.
            headTrans.parent = null;
            headTrans.position = new Vector3(songPlayer.TrackX[longNote.Track], songPlayer.DeadLine, headTrans.position.z);
            longNoteEffectScript.Play();
            knocking = true;
            longNote.Knocking = true;
            inARow = true;
            // 头部同时击中第一个子长条
            comboScript.ComboCombo(1 + longNote.SubList[subCheckI].Combo);
            longNote.SubList[subCheckI++].Knock(songPlayer.PlayTicks);
            // For grades 0 and 1, segments whose EndTime has already passed are credited at once
            // as well.
            if (longNote.KnockGrade < 2)
            {
                while (subCheckI < longNote.SubCount && longNote.SubList[subCheckI].EndTime < songPlayer.PlayTicks)
                {
                    comboScript.ComboCombo(longNote.SubList[subCheckI].Combo);
                    longNote.SubList[subCheckI++].Knock(songPlayer.PlayTicks);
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

    private void EndKnock()
    {
        if (endKnock)
        {
            return;
        }
        endKnock = true;
        float recycleTime = 0.1f;
        // Only a head still held at the end gets the tail judgement, RemainingCombo + 1 combos and
        // the longer 0.6 s recycle delay; otherwise the object is recycled after 0.1 s.
        if (knocking && longNote.KnockGrade < 4)
        {
            songPlayer.judgeMessageScript.Play(longNote.KnockGrade);
            comboScript.ComboCombo(longNote.RemainingCombo + 1);
            longNoteEffectScript.Stop();
            endTrans.parent = null;
            endTrans.position = new Vector3(endTrans.position.x, songPlayer.DeadLine, endTrans.position.z);
            endAnimator.Play(songPlayer.GetJudgeGradeAnimStateName(longNote.KnockGrade));
            recycleTime = 0.6f;
        }
        StartCoroutine(Recycle(recycleTime));
    }

    public void LiftUp()
    {
        fingers = null;
        knocking = false;
        longNote.Knocking = false;
        longNoteEffectScript.Stop();
    }

    /// <summary>
    /// Sets the next segment's deadline to its InsertTime plus 0.09 s, capped at the note's
    /// EndTime: a segment at 10,000,000 with an EndTime of 10,050,000 gives 10,050,000. After the
    /// last segment the old value stays.
    /// </summary>
    private void CcSubLostTime()
    {
        if (subCheckI < longNote.SubCount)
        {
            subLostTime = longNote.SubList[subCheckI].InsertTime + 900000;
            subLostTime = subLostTime < longNote.EndTime ? subLostTime : longNote.EndTime;
        }
    }

    IEnumerator Recycle(float time)
    {
        yield return new WaitForSeconds(time);
        longNoteEffectScript.Stop();
        // The head and tail were unparented on hit; putting them back before pooling keeps the
        // local positions set by the next Reset valid.
        headTrans.parent = trans;
        endTrans.parent = trans;
        noteFactory.RecycleLongNote(this);
        gameObject.SetActive(false);
    }

    public void Lost(long lostTime)
    {
    }
}
