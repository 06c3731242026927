/*
 * Draws and animates one sub segment of a long note. Reset computes the start X and the horizontal
 * travel from track positions and clears the flags. While the parent note is held, Update takes
 * the fraction of the sub's time already passed, then slides and shrinks the loop and recycles
 * detail objects in proportion. The parent's sheath calls Knock or Lost, which play the checkpoint
 * effect and push subRecycleTime forward. Update recycles the sub once that time passes, whether
 * or not it was held.
 */
using System.Collections.Generic;
using UnityEngine;
using BMSLib;

/// <summary>
/// 表示一个子长音
/// </summary>
public class UII_LongNoteSubScript : MonoBehaviour, INoteEntityScript
{
    private Transform trans;

    public Transform longNoteLoopTrans;
    public Transform detailParentTrans;
    public Animator checkPointAnimator;
    public Transform checkPointFaceTrans;

    private Transform checkPointTrans;
    internal LongNoteSub longNoteSub;
    private UII_SongPlayer songPlayer;
    private UII_NoteFactory noteFactory;

    private float startX;
    private float moveX;
    private float subHeight;

    private bool played;
    private bool knocking;
    private bool lost;

    private PlayModeJudge playByMode;

    /// <summary>
    /// The first sub has no checkpoint: Reset hides it and Knock skips the checkpoint effect.
    /// </summary>
    internal bool isFirst;
    internal bool isLast;
    /// <summary>
    /// Must be set before Reset, which adds it to EndTime to get the recycle time.
    /// </summary>
    internal long longNoteDisappearTime;
    private long subRecycleTime;
    /// <summary>
    /// Ticks the checkpoint effect is kept after a hit: 1,330,000 (0.133 s) normally, and 5,000,000
    /// after Lost.
    /// </summary>
    private long effectElapsedTime;

    public Transform subHeadTrans;
    public SpriteRenderer subHeadRenderer;

    /// <summary>
    /// Lazy, so Trans works even before Reset has cached the transform.
    /// </summary>
    internal Transform Trans
    {
        get
        {
            if (trans == null)
            {
                trans = base.transform;
            }
            return trans;
        }
    }

    internal Transform CheckPointTrans
    {
        get
        {
            if (checkPointTrans == null)
            {
                checkPointTrans = checkPointAnimator.transform;
            }
            return checkPointTrans;
        }
    }

    /// <summary>
    /// Needs songPlayer, which is first set in Reset.
    /// </summary>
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

    private System.Boolean PlayHitEffectAuto(long knockTime, long playTime, long insertTime)
    {
        float v = 0.3f;
        if (!played && insertTime < playTime + JudgeGrade.ScriptDelay)
        {
            songPlayer.PlayLongNoteSubHitEffectSound(v);
            return played = true;
        }
        return false;
    }

    /// <summary>
    /// Enhance and Standard need a hit, and either the sub's time within ScriptDelay or a hit after
    /// the sub's time.
    /// </summary>
    private System.Boolean PlayHitEffectEnhance(long knockTime, long playTime, long insertTime)
    {
        float v = 0.55f;
        if (longNoteSub.Knocked && !played)
        {
            if (insertTime < playTime + JudgeGrade.ScriptDelay || insertTime < knockTime)
            {
                songPlayer.PlayLongNoteSubHitEffectSound(v);
                return played = true;
            }
        }
        return false;
    }

    private System.Boolean PlayHitEffectStandard(long knockTime, long playTime, long insertTime)
    {
        float v = 0.3f;
        if (longNoteSub.Knocked && !played)
        {
            if (insertTime < playTime + JudgeGrade.ScriptDelay || insertTime < knockTime)
            {
                songPlayer.PlayLongNoteSubHitEffectSound(v);
                return played = true;
            }
        }
        return false;
    }

    private System.Boolean DoNotPlayHitEffect(long knockTime, long playTime, long insertTime)
    {
        return false;
    }

    /// <summary>
    /// Here knocking means the sub is still live and animating; Update and Recycle clear it.
    /// </summary>
    internal void Reset()
    {
        if (songPlayer == null)
        {
            songPlayer = longNoteSub.bmsPlayer as UII_SongPlayer;
            noteFactory = songPlayer.noteFactory;
            trans = base.transform;
        }

        startX = songPlayer.TrackX[longNoteSub.Track];
        moveX = songPlayer.TrackX[longNoteSub.EndTrack] - songPlayer.TrackX[longNoteSub.Track];
        knocking = true;
        lost = false;
        played = false;

        CheckPointTrans.localPosition = Vector3.zero;
        CheckPointTrans.localScale = Vector3.one;
        // A fixed tilt; Knock adds a random yaw.
        checkPointFaceTrans.localRotation = Quaternion.Euler(285.5f, 0.0f, 0.0f);
        checkPointAnimator.gameObject.SetActive(!isFirst);
        subRecycleTime = longNoteSub.EndTime + longNoteDisappearTime;
        effectElapsedTime = 1330000;

        longNoteLoopTrans.gameObject.SetActive(true);

        removeDetailIndex = 0;
    }

    private int totalDetails;
    private int removeDetailIndex;
    private int detailIndex;
    /// <summary>
    /// Sets how many detail objects Update removes in proportion as the sub passes.
    /// </summary>
    internal void AssemblePreFinish(int totalDetails)
    {
        this.totalDetails = totalDetails;
    }

    private void Update()
    {
        if (longNoteSub == null) { return; }

        if (longNoteSub.LongNoteKnocking && knocking)
        {
            if (!isFirst)
            {
                // The checkpoint is parked far off screen once the sub's time has passed, so it no
                // longer scrolls with the note.
                if (longNoteSub.InsertTime < longNoteSub.bmsPlayer.PlayTicks
                    && CheckPointTrans.parent != null
                    )
                {
                    CheckPointTrans.parent = null;
                    CheckPointTrans.position = new Vector3(startX, -1000, 0);
                }
            }

            if (longNoteSub.InsertTime < longNoteSub.bmsPlayer.PlayTicks)
            {
                // Example: an InsertTime of 10,000,000, an ElapsedTime of 2,000,000 and PlayTicks
                // at 10,500,000 give a lerp of 0.25.
                float lerp = (longNoteSub.bmsPlayer.PlayTicks - longNoteSub.InsertTime) / (float)longNoteSub.ElapsedTime;

                // 连击细节
                if (totalDetails > 0)
                {
                    // With 8 details and a lerp of 0.25, (int)2 + 1 = 3 are removed, capped at the
                    // total.
                    int needRemove = (int)(totalDetails * lerp) + 1;
                    needRemove = needRemove < totalDetails ? needRemove : totalDetails;
                    while (removeDetailIndex < needRemove)
                    {
                        noteFactory.RecycleLongNoteDetail(detailsList[removeDetailIndex]);
                        detailsList[removeDetailIndex].gameObject.SetActive(false);
                        removeDetailIndex++;
                    }
                }

                // The loop moves by the lerp fraction of its travel and height, and its Y scale
                // shrinks to (1 - lerp) of subHeight, which is 0.75 of it at a lerp of 0.25.
                longNoteLoopTrans.localPosition = new Vector3(moveX * lerp / 10000, subHeight * lerp / 100, 0f);
                longNoteLoopTrans.localScale = new Vector3(longNoteLoopTrans.localScale.x, 
                    subHeight * (1f - lerp), 
                    1f);

                // Past EndTime the loop is hidden, all remaining details are recycled, and
                // knocking is cleared so this block stops running.
                if (longNoteSub.EndTime < longNoteSub.bmsPlayer.PlayTicks)
                {
                    longNoteLoopTrans.gameObject.SetActive(false);
                    // 连击细节
                    while (removeDetailIndex < totalDetails)
                    {
                        noteFactory.RecycleLongNoteDetail(detailsList[removeDetailIndex]);
                        detailsList[removeDetailIndex].gameObject.SetActive(false);
                        removeDetailIndex++;
                    }

                    knocking = false;
                }
            }
        }

        // Runs whether or not the note is held, so missed subs are recycled too.
        if (subRecycleTime < songPlayer.PlayTicks)
        {
            Recycle();
        }
    }

    public System.Boolean Knock(long knockTime)
    {
        // Passes when the data accepts the hit, or when Lost already forced it, and only while the
        // sub is still live.
        if ((longNoteSub.Knock(knockTime) || lost) && knocking)
        {
            knocking = true;
            subHeadRenderer.sprite = null;

            playByMode(longNoteSub.KnockTime, songPlayer.PlayTicks, longNoteSub.InsertTime);

            if (!isFirst)
            {
                // 到头特效
                CheckPointTrans.parent = null;
                CheckPointTrans.position = new Vector3(startX, songPlayer.DeadLine, 0);

                checkPointFaceTrans.localRotation = Quaternion.Euler(285.5f, Random.Range(0, 360), 0.0f);

                long t = songPlayer.PlayTicks + effectElapsedTime;
                // The sub stays at least until its EndTime, or longer until the effect time runs
                // out.
                subRecycleTime = t < longNoteSub.EndTime ? longNoteSub.EndTime : t;

                // The hit animation plays only for grades below 3.
                if(longNoteSub.KnockGrade < 3)
                {
                    checkPointAnimator.Play("Play State");
                }
            }
        }
        return longNoteSub.Knocked;
    }

    /// <summary>
    /// Marks the sub lost, then calls Knock at EndTime. The lost flag lets that call pass even if
    /// the data's Knock refuses. A randomly mirrored lost animation then plays.
    /// </summary>
    public void Lost(long lostTime)
    {
        if (longNoteSub.Lost(lostTime) && knocking)
        {
            lost = true;

            effectElapsedTime = 5000000;
            Knock(longNoteSub.EndTime);
            checkPointAnimator.Play("Lost State" + (Random.Range(0, 2) == 0 ? " Mirror" : string.Empty));
        }
    }

    internal void SetSubHeight(float subHeight)
    {
        this.subHeight = subHeight;
    }

    List<Transform> detailsList = new List<Transform>();
    internal void AddDetail(Transform detail)
    {
        detailsList.Add(detail);
    }

    /// <summary>
    /// The activeSelf guard stops a second call from returning the sub to the factory twice. The
    /// list and counters are cleared so the next use starts empty.
    /// </summary>
    internal void Recycle()
    {
        if (!gameObject.activeSelf) return;
        CheckPointTrans.parent = trans;
        knocking = false;
        while (removeDetailIndex < detailsList.Count)
        {
            noteFactory.RecycleLongNoteDetail(detailsList[removeDetailIndex]);
            detailsList[removeDetailIndex].gameObject.SetActive(false);
            removeDetailIndex++;
        }
        detailsList.Clear();
        totalDetails = 0;
        removeDetailIndex = 0;
        noteFactory.RecycleLongNoteSub(this);
        gameObject.SetActive(false);
    }

    private System.Boolean PlayMode0(long knockTime, long playTime, long insertTime)
    {
        if (!played && insertTime < playTime + JudgeGrade.ScriptDelay)
        {
            longNoteSub.Play();
            return played = true;
        }
        return false;
    }

    private System.Boolean PlayMode2(long knockTime, long playTime, long insertTime)
    {
        if (longNoteSub.Knocked && !isFirst && !played && (insertTime < playTime + JudgeGrade.ScriptDelay || insertTime < knockTime))
        {
            longNoteSub.Play();
            return played = true;
        }
        return false;
    }
}
