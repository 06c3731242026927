/*
 * Shows and judges one segment of a hold note, running from one track to another between its
 * insert and end times. Reset rearms the pooled object, and AssemblePreFinish records the side
 * positions and the detail count. While the parent hold is held, Update moves the camera once,
 * shrinks and slides the two sides and recycles detail pieces in step with elapsed time, then
 * hides the end pieces. The parent calls Knock and Lost through its sheath, and Recycle returns
 * the object to noteFactory once subRecycleTime passes. Reset must run before Start, which reads
 * songPlayer.
 */
using BMSLib;
using UnityEngine;
using System.Collections.Generic;

public class UIA_LongNoteSubScript : MonoBehaviour, INoteEntityScript {

    private UIA_SongPlayer songPlayer;
    private Transform trans;

    internal UIA_NoteFactory noteFactory;
    internal BMSLib.LongNoteSub longNoteSub;

    public Animator checkPointAnimator;
    private Transform checkPointTrans;
    internal Transform CheckPointTrans {
        get {
            if (checkPointTrans == null) {
                checkPointTrans = checkPointAnimator.transform;
            }
            return checkPointTrans;
        }
    }

    /// <summary>
    /// startX is the start track's x, and moveX is the x distance to EndTrack, which Update uses to
    /// slide the sides as the segment is traversed.
    /// </summary>
    private float startX, moveX;

    /// <summary>
    /// knocking marks the segment as live. Reset sets it, it clears when the segment ends while
    /// held or in Recycle, and Knock and Lost do nothing while it is false.
    /// </summary>
    private bool played, knocking, lost;
    private PlayModeJudge playByMode;
    /// <summary>
    /// isFirst hides the checkpoint and skips its moves. isLast makes the segment's end undo the
    /// accumulated camera shift.
    /// </summary>
    internal bool isFirst, isLast;

    /// <summary>
    /// Not assigned here; Reset adds it to EndTime to get the default recycle point.
    /// </summary>
    internal long longNoteDisappearTime;
    private long subRecycleTime;
    /// <summary>
    /// Ticks the checkpoint effect stays after a knock: 2,330,000 normally, and 5,230,000 after
    /// Lost.
    /// </summary>
    private long effectElapsedTime;

    public Transform subHeadTrans;
    public SpriteRenderer subHeadRenderer;

    /// <summary>
    /// Detail pieces along the segment, recycled in the order they were added. removeDetailIndex is
    /// the first one not yet returned.
    /// </summary>
    private List<Transform> detailsList = new List<Transform>();
    private int totalDetails;
    private int removeDetailIndex;
    private int detailIndex;

    //Whether to move camera
    private UIA_CameraMoveScript cameraMoveScript;
    private bool cameraMoved;
    /// <summary>
    /// Initial local x of the two sides, captured in AssemblePreFinish as the base for the slide.
    /// </summary>
    private float sideLx, sideRx;

    public Transform uiaSideLTrans;
    public Transform uiaSideRTrans;
    public Transform[] transforms;
    /// <summary>
    /// subLength is the sides' full y scale. subHeight is how far they rise by the segment's end,
    /// divided by 100 in Update.
    /// </summary>
    private float subLength, subHeight;

    private GameObject[] destroyOnKnocks;
    private GameObject[] destroyOnEndKnocks;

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
    /// Plays once at 0.3 volume once the segment is within ScriptDelay, hit or not.
    /// </summary>
    private bool PlayHitEffectAuto(long knockTime, long playTime, long insertTime) {
        float volume = 0.3f;
        if (!played && insertTime < playTime + JudgeGrade.ScriptDelay) {
            songPlayer.PlayLongNoteSubHitEffectSound(volume);
            return played = true;
        }
        return false;
    }

    /// <summary>
    /// After a knock, plays once when the segment is within ScriptDelay or was knocked after its
    /// insert time. It is louder than the standard mode.
    /// </summary>
    private bool PlayHitEffectEnhance(long knockTime, long playTime, long insertTime) {
        float volume = 0.55f;
        if (longNoteSub.Knocked && !played) {
            //The knock check will be the first to return true
            if (insertTime < playTime + JudgeGrade.ScriptDelay || insertTime < knockTime) {
                songPlayer.PlayLongNoteSubHitEffectSound(volume);
                return played = true;
            }
        }
        return false;
    }

    private bool PlayHitEffectStandard(long knockTime, long playTime, long insertTime) {
        float volume = 0.3f;
        if (longNoteSub.Knocked && !played) {
            //The knock check will be the first to return true
            if (insertTime < playTime + JudgeGrade.ScriptDelay || insertTime < knockTime) {
                songPlayer.PlayLongNoteSubHitEffectSound(volume);
                return played = true;
            }
        }
        return false;
    }

    private bool DoNotPlayHitEffect(long p1, long p2, long p3) {
        return false;
    }

    internal void Reset() {

        if (songPlayer == null) {
            songPlayer = longNoteSub.bmsPlayer as UIA_SongPlayer;
            cameraMoveScript = songPlayer.cameraMoveScript;
            trans = transform;
            // transforms needs at least four entries: 0 and 1 hide when traversal starts, and 2
            // and 3 hide at the segment's end.
            destroyOnKnocks = new GameObject[] { transforms[0].gameObject, transforms[1].gameObject };
            destroyOnEndKnocks = new GameObject[] { transforms[2].gameObject, transforms[3].gameObject };
        }

        // For example, TrackX values of 100 and 300 give startX 100 and moveX 200.
        startX = songPlayer.TrackX[longNoteSub.Track];
        moveX = songPlayer.TrackX[longNoteSub.EndTrack] - songPlayer.TrackX[longNoteSub.Track];

        knocking = true;
        played = lost = false;

        CheckPointTrans.localPosition = Vector3.zero;
        // The first segment shows no checkpoint.
        checkPointAnimator.gameObject.SetActive(!isFirst);

        subRecycleTime = longNoteSub.EndTime + longNoteDisappearTime;
        effectElapsedTime = 2330000;
        for (int i = 0; destroyOnKnocks != null && i < destroyOnKnocks.Length; i++) {
            destroyOnKnocks[i].SetActive(true);
        }

        for (int i = 0; destroyOnEndKnocks != null && i < destroyOnEndKnocks.Length; i++) {
            destroyOnEndKnocks[i].SetActive(true);
        }

        CheckPointTrans.localScale = Vector3.one;

        removeDetailIndex = 0;
        cameraMoved = false;
    }

    /// <summary>
    /// Must run after the sides are placed and the details are added, because Update scales from
    /// these x values and recycles up to totalDetails entries.
    /// </summary>
    internal void AssemblePreFinish(int totalDetails) {
        sideRx = uiaSideRTrans.localPosition.x;
        sideLx = uiaSideLTrans.localPosition.x;
        this.totalDetails = totalDetails;
    }

    private void Update() {
        if (longNoteSub == null) {
            return;
        }

        playByMode(longNoteSub.KnockTime, songPlayer.PlayTicks, longNoteSub.InsertTime);

        // Runs only while the parent hold is held and this segment is still live.
        if (longNoteSub.LongNoteKnocking && knocking) {

            // Once the segment starts, a non-first segment's checkpoint that is still attached is
            // detached and parked at y -1000.
            if (!isFirst && longNoteSub.InsertTime < longNoteSub.bmsPlayer.PlayTicks
                && CheckPointTrans.parent != null) {
                CheckPointTrans.parent = null;
                CheckPointTrans.position = new Vector3(startX, -1000, 0);
            }
            if (longNoteSub.InsertTime < longNoteSub.bmsPlayer.PlayTicks && totalDetails > 0) {
                // On the first frame of traversal, adds this segment's MoveTrack and one count to
                // the running totals on longNoteSub, then moves the camera by MoveTrack over the
                // time from knock to segment end.
                if (!cameraMoved) {
                    //Knocking the main notebar, so disable subNoteblock and detailblock at the same time
                    for (int i = 0; destroyOnKnocks != null && i < destroyOnEndKnocks.Length; i++) {
                        destroyOnKnocks[i].SetActive(false);
                    }
                    longNoteSub.LongNoteMoveCount++;
                    longNoteSub.LongNoteMoveTrack += longNoteSub.MoveTrack;


                    cameraMoveScript.MoveAndAnchor(longNoteSub.MoveTrack,
                        longNoteSub.EndTime - longNoteSub.KnockTime);
                    cameraMoved = true;
                }

                // Fraction of the segment passed. For example, ElapsedTime 2,000,000 with 500,000
                // ticks in gives m 0.25, so sides with subLength 4 scale to 3 and shift by a
                // quarter of moveX / 100 and subHeight / 100.
                float m = (longNoteSub.bmsPlayer.PlayTicks - longNoteSub.InsertTime) / (float)longNoteSub.ElapsedTime;
                uiaSideRTrans.localScale = new Vector3(1, subLength * (1 - m), 1);
                uiaSideRTrans.localPosition = new Vector3(sideRx + moveX * m / 100,
                    subHeight * m / 100, 0);
                uiaSideLTrans.localScale = new Vector3(1, subLength * (1 - m), 1);
                uiaSideLTrans.localPosition = new Vector3(sideLx + moveX * m / 100,
                    subHeight * m / 100, 0);

                // Recycles details up to int(totalDetails × m) + 1, capped at totalDetails; with
                // 10 details and m 0.25, the first 3 go.
                int i1 = (int)(totalDetails * m) + 1;
                i1 = i1 < totalDetails ? i1 : totalDetails;
                while (removeDetailIndex < i1) {
                    noteFactory.RecycleLongNoteDetail(detailsList[removeDetailIndex]);
                    detailsList[removeDetailIndex].gameObject.SetActive(false);
                    removeDetailIndex++;
                }

                // Segment finished: the last segment reverses the camera by the accumulated track
                // shift, the sides collapse, the remaining details go back, and the segment stops
                // being live.
                if (longNoteSub.EndTime < longNoteSub.bmsPlayer.PlayTicks) {


                    //Make camera recover if it was last
                    if (isLast) {
                        cameraMoveScript.PositionA(-longNoteSub.LongNoteMoveTrack, longNoteSub.LongNoteMoveCount);
                        cameraMoved = false;
                    }

                    uiaSideRTrans.localScale = new Vector3(1, 0, 1);
                    uiaSideLTrans.localScale = new Vector3(1, 0, 1);
                    while (removeDetailIndex < totalDetails) {
                        noteFactory.RecycleLongNoteDetail(detailsList[removeDetailIndex]);
                        detailsList[removeDetailIndex].gameObject.SetActive(false);
                        removeDetailIndex++;
                    }

                    for (int i = 0; destroyOnEndKnocks != null && i < destroyOnEndKnocks.Length; i++) {
                        destroyOnEndKnocks[i].SetActive(false);
                    }

                    knocking = false;
                }
            }
        }
        // Checked every frame whether the segment was held or not.
        if (subRecycleTime < songPlayer.PlayTicks) {
            Recycle();
        }
    }

    /// <summary>
    /// Goes on only if longNoteSub accepts the knock or Lost has already marked the segment, and
    /// only while the segment is live. A non-first segment pins its checkpoint at the deadline and
    /// delays recycling to the later of EndTime and now plus effectElapsedTime. For example, now
    /// 10,000,000 with 2,330,000 and EndTime 11,000,000 gives 12,330,000.
    /// </summary>
    public bool Knock(long knockTime) {
        if ((!longNoteSub.Knock(knockTime) && !lost) || !knocking) {
            return longNoteSub.Knocked;
        }

        knocking = true;
        subHeadRenderer.sprite = null;
        playByMode(longNoteSub.KnockTime, songPlayer.PlayTicks, longNoteSub.InsertTime);
        if (!isFirst) {
            CheckPointTrans.parent = null;
            CheckPointTrans.position = new Vector3(startX, songPlayer.DeadLine, 0);
            checkPointAnimator.Play("Play State");
            long time = songPlayer.PlayTicks + effectElapsedTime;
            subRecycleTime = time < longNoteSub.EndTime ? longNoteSub.EndTime : time;
        }
        return longNoteSub.Knocked;
    }

    /// <summary>
    /// Sets lost first so the Knock below passes its guard even if longNoteSub refuses the knock,
    /// with the longer effect time. "Lost State" then replaces the "Play State" that Knock started.
    /// </summary>
    public void Lost(long lostTime) {
        if (!longNoteSub.Lost(lostTime) || !knocking) {
            return;
        }
        lost = true;
        effectElapsedTime = 5230000;

        Knock(longNoteSub.EndTime);
        checkPointAnimator.Play("Lost State");
    }

    internal void SetSubLengthAndHeight(float subLength, float subHeight) {
        this.subLength = subLength;
        this.subHeight = subHeight;
    }

    internal Transform Trans {
        get {
            if (trans == null) {
                trans = transform;
            }
            return trans;
        }
    }

    /// <summary>
    /// Update and Recycle return the details in the order they are added here.
    /// </summary>
    internal void AddDetail(Transform detail) {
        detailsList.Add(detail);
    }

    /// <summary>
    /// A second call is ignored because the object is already inactive. Details not yet returned
    /// are recycled, and the list and counters are cleared so AddDetail can refill them on reuse.
    /// </summary>
    internal void Recycle() {
        if (!gameObject.activeSelf) {
            return;
        }
        CheckPointTrans.parent = trans;
        knocking = false;
        while (removeDetailIndex < detailsList.Count) {
            noteFactory.RecycleLongNoteDetail(detailsList[removeDetailIndex]);
            detailsList[removeDetailIndex].gameObject.SetActive(false);
            removeDetailIndex++;
        }
        detailsList.Clear();
        totalDetails = removeDetailIndex = 0;
        noteFactory.RecycleLongNoteSub(this);
        gameObject.SetActive(false);
    }


    private bool PlayMode0(long knockTime, long playTime, long insertTime) {
        if (!played && insertTime < playTime + JudgeGrade.ScriptDelay) {
            longNoteSub.Play();
            return played = true;
        }
        return false;
    }

    private bool PlayMode2(long knockTime, long playTime, long insertTime) {
        if (longNoteSub.Knocked && !isFirst && !played) {//Please notice here! the first subNote will not be play!
            if (insertTime < playTime + JudgeGrade.ScriptDelay || insertTime < knockTime) {
                longNoteSub.Play();
                return played = true;
            }
        }
        return false;
    }
}
