/*
 * Renders and times one segment of a hold note, from its sub-note to the next. The factory
 * assembles it under the parent note. While the parent is held, Update slides and shrinks the loop
 * sprite along the segment, and the segment recycles itself once subRecycleTime passes. Knock and
 * Lost arrive through the parent's sheath; Lost routes into Knock with lost set, so the
 * check-point effect still plays, on a longer timer. The factory must set longNoteSub, isFirst,
 * subHeight and longNoteDisappearTime before calling Reset.
 */
using UnityEngine;

public class ALVOVIO_LongNoteSubScript : MonoBehaviour, INoteEntityScript {
    public SpriteRenderer subHeadRenderer;
    private Transform subFaceTrans;
    private Transform trans;
    public SpriteRenderer longNoteLoopRenderer;
    public Transform longNoteLoopTrans;
    public Animator checkPointAnimator;
    private Transform checkPointTrans;

    internal BMSLib.LongNoteSub longNoteSub;
    private ALVOVIO_SongPlayer songPlayer;
    private ALVOVIO_NoteFactory noteFactory;
    private float startX;
    private float moveX;
    private float subHeight;
    private bool played;
    /// <summary>
    /// True while the segment is active. It is cleared when the segment end passes or on Recycle,
    /// after which Knock does nothing.
    /// </summary>
    private bool knocking;
    private bool lost;
    BMSLib.PlayModeJudge playByMode = null;
    internal bool isFirst;
    internal bool isLast;
    internal long longNoteDisappearTime; //親ロングファイルだけ参照してる。リグレッションやめよう。
    private long subRecycleTime;//事前消化ないときまでやるか俺
    /// <summary>
    /// Ticks the check-point effect stays after a knock: 670000 normally, 4670000 after a loss.
    /// </summary>
    private long effectElapsedTime;

    /// <summary>
    /// Lazy, so the factory can parent a freshly instantiated sub before any Reset has run.
    /// </summary>
    internal Transform Trans {
        get {
            if (trans == null) {
                trans = transform;
            }
            return trans;
        }
    }
    internal Transform CheckPointTrans {
        get {
            if (checkPointTrans == null) {
                checkPointTrans = checkPointAnimator.transform;
            }
            return checkPointTrans;
        }
    }

    /// <summary>
    /// Runs before the first Update, after the factory's Reset has set songPlayer.
    /// </summary>
    void Start() {
        switch (songPlayer.HitEffectSetting) {
            case HitEffectMode.Auto: playByMode = PlayHitEffectAuto; break;
            case HitEffectMode.Enhance: playByMode = PlayHitEffectEnhance; break;
            case HitEffectMode.Standard: playByMode = PlayHitEffectStandard; break;
            case HitEffectMode.Off: playByMode = DoNotPlayHitEffect; break;
        }
    }

    bool PlayHitEffectAuto(long knockTime, long playTime, long insertTime) {
        float hitEffectVolume = 0.30f;
        if (!played && insertTime < playTime + BMSLib.JudgeGrade.ScriptDelay) {
            songPlayer.PlayLongNoteSubHitEffectSound(hitEffectVolume);
            return played = true;
        }
        return false;
    }
    /// <summary>
    /// Enhance and Standard differ only in volume. Both need a knocked sub and play once it is near
    /// its insert time or was knocked after it.
    /// </summary>
    bool PlayHitEffectEnhance(long knockTime, long playTime, long insertTime) {
        float hitEffectVolume = 0.55f;
        if (longNoteSub.Knocked && !played) {
            if (insertTime < playTime + BMSLib.JudgeGrade.ScriptDelay || insertTime < knockTime) {
                songPlayer.PlayLongNoteSubHitEffectSound(hitEffectVolume);
                return played = true;
            }
        }
        return false;
    }
    bool PlayHitEffectStandard(long knockTime, long playTime, long insertTime) {
        float hitEffectVolume = 0.3f;
        if (longNoteSub.Knocked && !played) {
            if (insertTime < playTime + BMSLib.JudgeGrade.ScriptDelay || insertTime < knockTime) {
                songPlayer.PlayLongNoteSubHitEffectSound(hitEffectVolume);
                return played = true;
            }
        }
        return false;
    }

    bool DoNotPlayHitEffect(long knockTime, long playTime, long insertTime) {
        return false;
    }


    /// <summary>
    /// 副ノーツの変数を初期化します。
    /// まあkeySoundScriptと同じ感じやんね
    /// 再生時にオブジェクトプールから取り出してもらって使います。
    /// </summary>
    internal void Reset() {
        if (songPlayer == null) {
            songPlayer = longNoteSub.bmsPlayer as ALVOVIO_SongPlayer;
            noteFactory = songPlayer.noteFactory;
            trans = transform;
        }
        // Example: tracks at x 100 and 300 give startX 100 and moveX 200.
        startX = songPlayer.TrackX[longNoteSub.Track];
        moveX = songPlayer.TrackX[longNoteSub.EndTrack] - songPlayer.TrackX[longNoteSub.Track];
        knocking = true;
        lost = false;
        played = false;
        // The first segment starts at the parent's head, so it shows no head face and no check
        // point.
        if (isFirst) {
            subHeadRenderer.sprite = null;
        }
        CheckPointTrans.localPosition = Vector3.zero;
        checkPointAnimator.gameObject.SetActive(!isFirst); //判定数値の表示するアニメーター（オフで非表示）
        // Default recycle time; a knock may push it later.
        subRecycleTime = longNoteSub.EndTime + longNoteDisappearTime;
        effectElapsedTime = 670000;//見た目を親ノーツと合わせる
        longNoteLoopTrans.gameObject.SetActive(true);
    }

    void Update() {
        if (longNoteSub == null) {
            return;
        }
        playByMode(longNoteSub.KnockTime, songPlayer.PlayTicks, longNoteSub.InsertTime);
        if (longNoteSub.LongNoteKnocking && knocking) {
            // Once the segment has started, the check point is detached and parked far below, at y
            // -1000.
            if (!isFirst && longNoteSub.InsertTime < longNoteSub.bmsPlayer.PlayTicks && CheckPointTrans.parent != null) {
                CheckPointTrans.parent = null;
                CheckPointTrans.position = new Vector3(startX, -1000);  //ちょっちはやいけど---移動したら上から生え変わる--
            }
            if (longNoteSub.InsertTime < longNoteSub.bmsPlayer.PlayTicks) {
                // Fraction of the segment elapsed. Example: InsertTime 1,000,000, ElapsedTime
                // 2,000,000 and PlayTicks 1,500,000 give 0.5, so the loop moves halfway along and
                // its y scale halves.
                float scale = (float)(longNoteSub.bmsPlayer.PlayTicks - longNoteSub.InsertTime) / (float)longNoteSub.ElapsedTime;
                longNoteLoopTrans.localPosition = new Vector3(moveX * scale / 1e4f, subHeight * scale / 100);
                longNoteLoopTrans.localScale = new Vector3(0.008f,subHeight*(1-scale)/40, 1f);
                // After the segment ends, the loop is hidden and knocking is cleared, which also
                // makes any later Knock a no-op.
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

    /// <summary>
    /// 叩く
    /// </summary>
    public bool Knock(long knockTime) {
        // Continues only while the segment is active, and only if the data sub accepted the knock
        // or this is a lost sub routed from Lost.
        if ((!longNoteSub.Knock(knockTime) && !lost) || !knocking) {
            return longNoteSub.Knocked;
        }
        knocking = true;
        playByMode(longNoteSub.KnockTime, songPlayer.PlayTicks,longNoteSub.InsertTime);
        subHeadRenderer.sprite = null;
        // The check point is pinned at the dead line with the grade animation, and recycling waits
        // at least until the segment end. Example: PlayTicks 5,000,000 plus 670000 is 5,670,000;
        // with EndTime 6,000,000 the later 6,000,000 is kept.
        if (!isFirst) {
            CheckPointTrans.parent = null;
            CheckPointTrans.position = new Vector3(startX, songPlayer.DeadLine);
            checkPointAnimator.Play(songPlayer.GetJudgeGradeAnimStateName(longNoteSub.KnockGrade));
            long recycleTime = songPlayer.PlayTicks + effectElapsedTime;
            subRecycleTime = (recycleTime < longNoteSub.EndTime) ? longNoteSub.EndTime : recycleTime;
        }
        return longNoteSub.Knocked;
    }
    /// <summary>
    /// 見逃した
    /// </summary>
    public void Lost(long lostTime) {
        // Returns if the data sub rejects the loss or the segment is no longer active.
        if (!longNoteSub.Lost(lostTime) || !knocking) {
            return;
        }
        lost = true;
        effectElapsedTime = 4670000;//見た目を親ノーツと合わせる
        // Knocks at the segment end time with lost set, so recycling waits 4670000 ticks from now,
        // or until the end if that is later.
        Knock(longNoteSub.EndTime);
    }

    /// <summary>
    /// サブはそれ自体は長押しの情報持ってないのでここから受け取る
    /// </summary>
    internal void SetSubHeight(float subHeight) {
        this.subHeight = subHeight;
    }

    /// <summary>
    /// オブジェクトプールに戻すために消すときこれを使う
    /// </summary>
    internal void Recycle() {
        // An inactive sub is taken as already pooled and skipped, so repeat calls never add it to
        // the cache twice.
        if (!gameObject.activeSelf) {
            return;
        }
        // Re-parents the check point that Knock or Update detached, so the pooled object is whole
        // again.
        CheckPointTrans.parent = trans;
        knocking = false;
        noteFactory.RecycleLongNoteSub(this);
        gameObject.SetActive(false);
    }

    //サブノーツの音って元がキーサウンドだから入ってるだけで隔離シーンでは鳴んないのよね
    bool PlayMode0(long knockTime, long playTime, long insertTime) {
        if (!played && insertTime < playTime + BMSLib.JudgeGrade.ScriptDelay) {
            longNoteSub.Play();
            return played = true;
        }
        return false;
    }
    bool PlayMode2(long knockTime, long playTime, long insertTime) {
        if (longNoteSub.Knocked && !isFirst && !played) {
            if (insertTime < playTime + BMSLib.JudgeGrade.ScriptDelay || insertTime < knockTime) {
                longNoteSub.Play();
                return played = true;
            }

        }
        return false;
    }

}
