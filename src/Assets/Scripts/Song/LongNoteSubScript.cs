/*
 * Drives one mid-point segment of a long note on screen. Reset binds it to its LongNoteSub data
 * and the song player. While the note is held, Update slides and shrinks the loop sprite along the
 * segment, and it recycles the object once subRecycleTime passes. Knock and Lost are called from
 * outside when this point is reached or missed; they detach the check-point effect, play its
 * animation and push back the recycle time. Start reads songPlayer, which only Reset assigns, so
 * Reset must run first.
 */
using UnityEngine;
using BMSLib;

public class UIB_LongNoteSubScript : MonoBehaviour, INoteEntityScript
{
    // 外部参照
    UIB_SongPlayer songPlayer;  // 曲のコントロール管理スクリプト
    UIB_NoteFactory noteFactory;    // ノーツ作成&破棄支配
    Transform trans;    // キャッシュ化
    public Transform longNoteLoopTrans;
    public Transform checkPointEffectTrans;
    public Animator checkPointAnimator;
    Transform checkPointTrans;
    internal LongNoteSub longNoteSub;   // 紐づけられているデータ。内部で変更してはならない

    float startX;   // ロングノートの空きを作るためのオブジェクトの左端の位置
    float moveX;    // ロングノートの空きを作るためのオブジェクトの移動距離
    float subHeight;    // スケール上昇割合。ノート幅が変動しない限り不変
    /// <summary>
    /// Hit-effect sound rule picked once in Start from the player's setting. It is called with
    /// (knockTime, playTime, insertTime) and returns true only on the call that plays.
    /// </summary>
    PlayModeJudge playByMode;

    bool played;    // 音は鳴ったか
    bool knocking;  // 現在尾を引いているか
    bool lost;  // 空きを作ったか

    // 比較する前の中間点
    internal bool isFirst;  // 始点の次の中間点ならtrue, 中間点の次の中間点ならfalse
    // 比較する後ろの中間点
    internal bool isLast;   // 終点の前の中間点ならtrue, 中間点の前の中間点ならfalse

    internal long longNoteDisappearTime;    // 終点より後に、この中間点が消えるまで待たなければいけない時間
    long subRecycleTime;    // オブジェクトが破棄されるタイミング
    long effectElapsedTime; // ロングノートを叩いた状態から開始し、BPMが変わらないと仮定した時に予想される最小地点通過から最大地点通過までにかかる時間

    /// <summary>
    /// Cached on first read so later frames skip the transform lookup.
    /// </summary>
    internal Transform Trans
    {
        get
        {
            if (trans == null)
            {
                trans = transform;
            }
            return trans;
        }
    }

    /// <summary>
    /// Fetched lazily from checkPointAnimator, so that animator must be assigned before Reset or
    /// Recycle touch this.
    /// </summary>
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

    void Start()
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
    /// Auto plays at 0.3 once the insert time comes within JudgeGrade.ScriptDelay of play time, hit
    /// or not; played limits it to one sound per Reset.
    /// </summary>
    bool PlayHitEffectAuto(long knockTime, long playTime, long insertTime)
    {
        float volume = 0.3f;

        if (!played && insertTime < playTime + JudgeGrade.ScriptDelay)
        {
            songPlayer.PlayLongNoteSubHitEffectSound(volume);

            return played = true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Enhance matches Standard except for volume 0.55. The sub must be knocked, and then it plays
    /// when its time is near or when it was knocked after its insert time.
    /// </summary>
    bool PlayHitEffectEnhance(long knockTime, long playTime, long insertTime)
    {
        float volume = 0.55f;

        if (longNoteSub.Knocked && !played)
        {
            if (insertTime < playTime + JudgeGrade.ScriptDelay || insertTime < knockTime)
            {
                songPlayer.PlayLongNoteSubHitEffectSound(volume);

                return played = true;
            }
        }
        return false;
    }

    bool PlayHitEffectStandard(long knockTime, long playTime, long insertTime)
    {
        float volume = 0.3f;

        if (longNoteSub.Knocked && !played)
        {
            if (insertTime < playTime + JudgeGrade.ScriptDelay || insertTime < knockTime)
            {
                songPlayer.PlayLongNoteSubHitEffectSound(volume);

                return played = true;
            }
        }
        return false;
    }

    bool DoNotPlayHitEffect(long knockTime, long playTime, long insertTime)
    {
        return false;
    }

    /// <summary>
    /// Prepares a pooled object for new data; references are fetched only on the first call and
    /// kept across reuse. longNoteSub, isFirst and longNoteDisappearTime must be set before
    /// calling.
    /// </summary>
    internal void Reset()
    {
        if (songPlayer == null)
        {
            songPlayer = longNoteSub.bmsPlayer as UIB_SongPlayer;
            noteFactory = songPlayer.noteFactory;
            trans = transform;
        }

        startX = songPlayer.TrackX[longNoteSub.Track];
        // Horizontal offset from start track to end track; e.g. TrackX 2 at Track and 5 at
        // EndTrack gives 3, and a straight segment gives 0.
        moveX = songPlayer.TrackX[longNoteSub.EndTrack] - songPlayer.TrackX[longNoteSub.Track];
        // Starts true so the loop animates as soon as the data reports the note held.
        knocking = true;
        lost = false;
        played = false;

        CheckPointTrans.localPosition = Vector3.zero;
        // The first sub after the head shows no check-point effect of its own.
        checkPointAnimator.gameObject.SetActive(!isFirst);
        // Until knocked, the object lives until longNoteDisappearTime after the segment end; Knock
        // may move this later.
        subRecycleTime = longNoteSub.EndTime + longNoteDisappearTime;
        // Normal effect lifetime; Lost raises it to 4,670,000 before reusing Knock.
        effectElapsedTime = 670000;
        longNoteLoopTrans.gameObject.SetActive(true);
    }

    void Update()
    {
        if (longNoteSub != null)
        {
            // Called every frame; the chosen rule keeps the sound to one play itself.
            playByMode(longNoteSub.KnockTime, songPlayer.PlayTicks, longNoteSub.InsertTime);
            if (longNoteSub.LongNoteKnocking && knocking)
            {
                // 最小地点通過の際に親から切り離す
                if (!isFirst)
                {
                    // The parent check detaches only once and parks the effect at y = -1000 while
                    // the loop moves; Knock later places it on the dead line.
                    if (longNoteSub.InsertTime < longNoteSub.bmsPlayer.PlayTicks)
                    {
                        if (CheckPointTrans.parent != null)
                        {
                            CheckPointTrans.parent = null;
                            CheckPointTrans.position = new Vector3(startX, -1000, 0);
                        }
                    }
                }

                if (longNoteSub.InsertTime < longNoteSub.bmsPlayer.PlayTicks)
                {
                    // 図形を上げながらスケールを上昇させる
                    float rate = (float)(longNoteSub.bmsPlayer.PlayTicks - longNoteSub.InsertTime) / longNoteSub.ElapsedTime;
                    longNoteLoopTrans.localPosition = new Vector3(moveX * rate / 10000, subHeight * rate / 100, 0);
                    longNoteLoopTrans.localScale = new Vector3(0.01f, subHeight * (1 - rate), 1);

                    // Past the segment end the loop is hidden and knocking cleared, which also
                    // stops Knock from running its effect path again.
                    if (longNoteSub.EndTime < longNoteSub.bmsPlayer.PlayTicks)
                    {
                        longNoteLoopTrans.gameObject.SetActive(false);
                        knocking = false;
                    }
                }
            }

            // サイクル時間がすぎている場合破棄
            if (subRecycleTime < songPlayer.PlayTicks)
            {
                // Recycle returns early if already inactive, so repeat calls do nothing.
                Recycle();
            }
        }
    }

    /// <summary>
    /// ノツオで使われるメソッド。キッカーアシストから使用する。叩かれた状態ならtrue,そうでなければfalseを返す
    /// </summary>
    /// <param name="knockTime"></param>
    /// <returns></returns>
    public bool Knock(long knockTime)
    {
        // Reads as (!Knock && !lost) || !knocking. The data Knock always runs first, and the
        // effect path goes on only while knocking and when the data accepted the knock or Lost set
        // lost.
        if (!longNoteSub.Knock(knockTime) && !lost || !knocking)
        {
            return longNoteSub.Knocked;
        }
        knocking = true;

        playByMode(longNoteSub.KnockTime, songPlayer.PlayTicks, longNoteSub.InsertTime);
        if (!isFirst)
        {
            CheckPointTrans.parent = null;
            CheckPointTrans.position = new Vector3(startX, songPlayer.DeadLine, 0);
            checkPointAnimator.Play("Play State");
            // This local lost is a tick count that shadows the bool field. subRecycleTime becomes
            // the later of now plus effectElapsedTime and EndTime; e.g. 1,000,000 + 670,000
            // against EndTime 2,000,000 gives 2,000,000.
            long lost = songPlayer.PlayTicks + effectElapsedTime;
            subRecycleTime = lost < longNoteSub.EndTime ? longNoteSub.EndTime : lost;
            // Tracks up to 4 mirror the effect horizontally.
            CheckPointTrans.localScale = new Vector3(longNoteSub.Track <= 4 ? -1 : 1, 1, 1);
            checkPointEffectTrans.transform.eulerAngles = songPlayer.UIBLongNoteSubEffectAngle;
        }
        return longNoteSub.Knocked;
    }

    /// <summary>
    /// Only acts if the data accepts the loss while knocking. It lengthens the effect lifetime,
    /// reuses Knock with EndTime to detach and place the effect, then replaces its animation with
    /// the lost state.
    /// </summary>
    public void Lost(long lostTime)
    {
        if (!longNoteSub.Lost(lostTime) || !knocking)
        {
            return;
        }
        lost = true;
        effectElapsedTime = 4670000;
        Knock(longNoteSub.EndTime);
        checkPointAnimator.Play("Lost State");
    }

    internal void SetSubHeight(float subHeight)
    {
        this.subHeight = subHeight;
    }

    /// <summary>
    /// Puts the check-point effect back under this object before pooling, since Knock may have
    /// detached it.
    /// </summary>
    internal void Recycle()
    {
        if (!gameObject.activeSelf)
        {
            return;
        }
        CheckPointTrans.parent = trans;
        knocking = false;

        noteFactory.RecycleLongNoteSub(this);
        gameObject.SetActive(false);
    }

    // 下の数値を対応するメソッドに紐づけ
    // 0 : どんな場面でも、視認下限ラインをノートが通過したら再生
    // 1 : 表示状態なら、時間きっかりに再生
    // 2 : タップなら、時間きっかりに再生
    // 3 : BGMとして再生（自動再生
    bool PlayMode0(long knockTime, long playTime, long insertTime)
    {
        if (!played && insertTime < playTime + JudgeGrade.ScriptDelay)
        {
            longNoteSub.Play();
            return played = true;
        }
        return false;
    }

    bool PlayMode2(long knockTime, long playTime, long insertTime)
    {
        // Mode 2 also skips the first sub after the head.
        if (longNoteSub.Knocked && !isFirst && !played)
        {
            if (insertTime < playTime + JudgeGrade.ScriptDelay || insertTime < knockTime)
            {
                longNoteSub.Play();
                return played = true;
            }
        }
        return false;
    }
}
