/*
 * Drives one segment of a long note from the moment the factory places it until it returns to the
 * pool. The factory sets the segment's data, calls Reset and then activates it. After that, Update
 * plays the hit sound through the delegate chosen in Start, shrinks the loop sprite while the
 * segment is held, and recycles the object once subRecycleTime has passed. Knock and Lost come
 * from outside; they move the check-point effect into world space at the judge line and push the
 * recycle time later. The flags knocking, played and lost carry state between these calls, and
 * Reset clears them for each reuse.
 */
using UnityEngine;
using BMSLib;

public class UIJ_LongNoteSubScript : MonoBehaviour, INoteEntityScript {

    Transform trans;
    /// <summary>
    /// Looks up the transform on first access and keeps it, so the factory can reparent the segment
    /// before Reset has run.
    /// </summary>
    internal Transform Trans {
        get {
            if (trans == null) {
                trans = transform;
            }
            return trans;
        }
    }
    public Transform longNoteLoopTrans;
    public Transform checkPointEffectTrans;
    public Animator checkPointAnimator;  // 长条判定特效
    /// <summary>
    /// Cached the same way as Trans; Knock and Update detach this effect from its parent, and
    /// Recycle reattaches it.
    /// </summary>
    internal Transform CheckPointTrans {
        get {
            if (checkPointTrans == null) {
                checkPointTrans = checkPointAnimator.transform;
            }
            return checkPointTrans;
        }
    }
    Transform checkPointTrans; // 长条判定特效

    public Sprite[] longNoteRenderer;

    internal LongNoteSub longNoteSub;

    UIJ_SongPlayer songPlayer;
    UIJ_NoteFactory noteFactory;

    float startX;
    float moveX;
    float subHeight;

    bool played;
    bool knocking;
    bool lost;

    PlayModeJudge playByMode;

    internal bool isFirst = false;
    internal bool isLast = false;

    internal long longNoteDisappearTime;

    long subRecycleTime;
    long effectElapsedTime;

    /// <summary>
    /// Reads songPlayer, which only Reset assigns, so Reset must run before the object's first
    /// active frame; the factory calls Reset before SetActive(true).
    /// </summary>
    void Start() {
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
    /// The player and factory are looked up only on the first reuse. Callers must set longNoteSub,
    /// isFirst and longNoteDisappearTime before calling this.
    /// </summary>
    internal void Reset() {
        if (songPlayer == null) {
            songPlayer = longNoteSub.bmsPlayer as UIJ_SongPlayer;
            noteFactory = songPlayer.noteFactory;
            trans = transform;

        }
        startX = songPlayer.TrackX[longNoteSub.Track];
        // Horizontal distance from the start track to the end track, used by Update to slide the
        // loop sprite sideways as the segment is played.
        moveX = songPlayer.TrackX[longNoteSub.EndTrack] - songPlayer.TrackX[longNoteSub.Track];
        knocking = true;
        lost = false;
        played = false;
        CheckPointTrans.localPosition = Vector3.zero;
        // The first segment shows no check-point effect, so Knock also skips the effect for it.
        checkPointAnimator.gameObject.SetActive(!isFirst);
        // Default recycle time; Knock moves it to the later of EndTime and now plus
        // effectElapsedTime.
        subRecycleTime = longNoteSub.EndTime + longNoteDisappearTime;
        // Lost raises this to 4670 * 1000 so the lost animation stays on screen longer.
        effectElapsedTime = 670 * 1000;
        longNoteLoopTrans.gameObject.SetActive(true);
    }

    /// <summary>
    /// Plays once, whether or not the player hits, as soon as PlayTicks goes past InsertTime -
    /// ScriptDelay.
    /// </summary>
    bool PlayHitEffectAuto(long knockTime, long playTime, long insertTime) {
        float volume = 0.3f;
        if (!played && insertTime < playTime + JudgeGrade.ScriptDelay) {
            songPlayer.PlayLongNoteSubHitEffectSound(volume);
            return played = true;
        }
        return false;
    }

    /// <summary>
    /// Same test as Standard but louder; it needs the sub to be knocked, and it fires when play
    /// time reaches the insert window or when the knock came after InsertTime.
    /// </summary>
    bool PlayHitEffectEnhance(long knockTime, long playTime, long insertTime) {
        float volume = 0.55f;
        if (longNoteSub.Knocked && !played) {
            if (insertTime < playTime + JudgeGrade.ScriptDelay || insertTime < knockTime) {
                songPlayer.PlayLongNoteSubHitEffectSound(volume);
                return played = true;
            }
        }
        return false;
    }

    bool PlayHitEffectStandard(long knockTime, long playTime, long insertTime) {
        float volume = 0.3f;
        if (longNoteSub.Knocked && !played) {
            if (insertTime < playTime + JudgeGrade.ScriptDelay || insertTime < knockTime) {
                songPlayer.PlayLongNoteSubHitEffectSound(volume);
                return played = true;
            }
        }
        return false;
    }

    bool DoNotPlayHitEffect(long knockTime, long playTime, long insertTime) {
        return false;
    }

    void Update() {
        if (longNoteSub == null) { return; }
        playByMode(longNoteSub.KnockTime, songPlayer.PlayTicks, longNoteSub.InsertTime);

        // Sprite 0 is the idle look; sprite 1 replaces it only while the segment is held and still
        // knocking.
        longNoteLoopTrans.GetComponent<SpriteRenderer>().sprite = longNoteRenderer[0];
        if (longNoteSub.LongNoteKnocking && knocking) {
            longNoteLoopTrans.GetComponent<SpriteRenderer>().sprite = longNoteRenderer[1];

            // Once play passes InsertTime, the effect is unparented and parked at y -1000. The
            // parent check makes this happen only once per use.
            if (!isFirst && longNoteSub.InsertTime < longNoteSub.bmsPlayer.PlayTicks && CheckPointTrans.parent != null) {
                CheckPointTrans.parent = null;
                CheckPointTrans.position = new Vector3(startX, -1000, 0);
            }

            if (longNoteSub.InsertTime < longNoteSub.bmsPlayer.PlayTicks) {
                // Fraction of the segment already played. For example, InsertTime 1000,
                // ElapsedTime 4000 and PlayTicks 2000 give 0.25: the loop moves moveX*0.25/10000
                // sideways and subHeight*0.25/100 up, and its y scale drops to subHeight*0.75.
                float playedPercent = (float)(longNoteSub.bmsPlayer.PlayTicks - longNoteSub.InsertTime) / (float)longNoteSub.ElapsedTime;
                longNoteLoopTrans.localPosition = new Vector3((moveX * playedPercent) / 10000, (subHeight * playedPercent) / 100, 0);
                longNoteLoopTrans.localScale = new Vector3(0.008f, subHeight * (1 - playedPercent), 1);
                // Past EndTime the loop is hidden and knocking is cleared, which stops this block
                // and blocks later Knock and Lost calls.
                if (longNoteSub.EndTime < longNoteSub.bmsPlayer.PlayTicks) {
                    longNoteLoopTrans.gameObject.SetActive(false);
                    knocking = false;
                }
            }
        }
        if (subRecycleTime < songPlayer.PlayTicks) {
            Recycle();
        }
    }

    public bool Knock(long knockTime) {
        // Goes ahead when the sub accepts the knock, or when Lost has already set lost, and only
        // while the segment is still knocking.
        if ((longNoteSub.Knock(knockTime) || lost) && knocking) {
            knocking = true;
            playByMode(longNoteSub.KnockTime, songPlayer.PlayTicks, longNoteSub.InsertTime);
            songPlayer.ShowComp();
            if (!isFirst) {
                CheckPointTrans.parent = null;
                CheckPointTrans.position = new Vector3(startX, songPlayer.DeadLine, 0);
                checkPointAnimator.Play("Play State");
                long targetRecycleTime = songPlayer.PlayTicks + effectElapsedTime;

                // Takes the later time. For example, PlayTicks 5,000,000 plus 670,000 gives
                // 5,670,000; with EndTime 6,000,000 the segment waits until 6,000,000.
                subRecycleTime = targetRecycleTime < longNoteSub.EndTime ? longNoteSub.EndTime : targetRecycleTime;
                // Mirrors the effect horizontally for tracks 4 and below.
                CheckPointTrans.localScale = new Vector3(longNoteSub.Track <= 4 ? -1 : 1, 1, 1);
            }
        }
        return longNoteSub.Knocked;
    }

    public void Lost(long lostTime) {
        // Setting lost first lets the Knock call below pass its guard even though the sub was not
        // hit.
        if (longNoteSub.Lost(lostTime) && knocking) {
            lost = true;
            effectElapsedTime = 4670 * 1000;
            Knock(longNoteSub.EndTime);
            // Called after Knock, which has just started "Play State" on the same animator.
            checkPointAnimator.Play("Lost State");
        }
    }

    /// <summary>
    /// 高度
    /// </summary>
    internal void SetSubHeight(float subHeight) {
        this.subHeight = subHeight;
    }

    internal void Recycle() {
        // The activeSelf check stops a second call from adding the same object to the pool twice.
        if (!gameObject.activeSelf) { return; }
        // Reattaches the effect that Knock or Update detached, so it moves with the segment when
        // the segment is pooled.
        CheckPointTrans.parent = trans;
        knocking = false;
        noteFactory.RecycleLongNoteSub(this);
        gameObject.SetActive(false);
    }
    /// <summary>
    /// Alternative play judge that calls the sub's Play instead of a hit sound, once the insert
    /// window is reached.
    /// </summary>
    bool PlayMode0(long knockTime, long playTime, long insertTime) {
        if (!played && insertTime < playTime + JudgeGrade.ScriptDelay) {
            longNoteSub.Play();
            return played = true;
        }
        return false;
    }

    /// <summary>
    /// Like PlayHitEffectStandard but calls the sub's Play, and never for the first segment.
    /// </summary>
    bool PlayMode2(long knockTime, long playTime, long insertTime) {
        if (longNoteSub.Knocked && !isFirst && !played) {
            if (insertTime < playTime + JudgeGrade.ScriptDelay || insertTime < knockTime) {
                longNoteSub.Play();
                return played = true;
            }
        }
        return false;
    }
}
