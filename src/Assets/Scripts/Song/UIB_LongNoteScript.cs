/*
 * Runs the head of a long note: it scrolls the note, judges the first tap, follows the holding
 * finger through each mid-point, then judges the end and returns the object to the pool. Reset
 * binds the LongNote data and builds one sheath per sub before the factory assembles them. Knock
 * starts the hold, Update runs the finger and sub checks each frame, and EndKnock starts the
 * Recycle coroutine. Grades below 4 count as hits, and the sheaths forward Knock and Lost to each
 * sub's script.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using BMSLib;

/// <summary>
/// ロングノート（始点）のクラス
/// </summary>
public class UIB_LongNoteScript : MonoBehaviour, INoteEntityScript
{
    // ロングノート中間点構造体
    internal class LongNoteSubSheath
    {
        internal LongNoteSub longNoteSub;
        internal UIB_LongNoteSubScript longNoteSubScript;

        /// <summary>
        /// Stores only the data; longNoteSubScript is filled in elsewhere and must be set before
        /// Knock or Lost forward to it.
        /// </summary>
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
    /// <summary>
    /// One entry per sub in SubList order, rebuilt on every Reset and indexed by subCheckI.
    /// </summary>
    internal  LongNoteSubSheath[] longNoteSubSheaths { get; private set; }

    // 外部参照
    Transform trans;    // キャッシュ化
    Transform headTeans;
    public SpriteRenderer longNoteHeadRenderer;   // 頭の描画スクリプト
    public SpriteRenderer longNoteEndRenderer;   // 終点の描画スクリプト
    public Animator headAnimator;   // 頭につけられているアニメーター
    public Animator endAnimator;   // 終点につけられているのアニメーター
    public UIB_LongNoteEffectScript longNoteEffectScript;    // 有効エフェクトのスクリプト
    public Transform longNoteSubParentTrans;
    internal LongNote longNote; // 紐づけられているロングノートのデータ.内部から変更しない
    UIB_SongPlayer songPlayer;  // 曲のコントロール管理スクリプト
    UIB_NoteFactory noteFactory;    // ノーツ作成&破棄支配
    UIB_JudgeMessageScript judgeMessageScript;  // 判定文字
    UIB_ComboScript comboScript;    // コンボ表示

    // 音を鳴らす方式変数
    PlayModeJudge playByMode;

    bool played;    // 音は鳴ったか
    bool miss;  // マーベラスノーツの際に見逃されたか
    bool knocking;   // ロングノートを叩いているか
    bool endKnock;  // ロングノートが終点に達したか
    internal long waitToDisappearTime; // ロングノートが押されていない状態で視認下限位置からノートが消えるまで待たなければいけない時間
    float comboCheckShift;  // ロングノート中にコンボが加算されていく間隔（加算される瞬間にその値をマイナスする）
    long checkEndTime;  // ロングノートの終点－１６分音符の時間（終点判定が開始する時間）
    long subLostTime;   // 最小地点を通過した際に、一定時間通過しなかったら失敗判定される時間
    int subCheckI;  // 参照している中間点データのインデックス
    bool subCheck;  // 押されているか
    bool inARow;    // ちゃんと押されているか（最小地点を通過し損ねたときに離したり、たまたまコンボになっただけなのに終点が押されると間違ってしまうからそれの判定で使う）
    long comboStartTime;    // この時間を過ぎるとロングノート中のコンボ加算を開始する

    // ロングノートを押している指の追跡
    List<TouchButtonClass.FingerTouch> fingers;
    Vector2 fingerPosition; // 現在の指の位置
    Vector2 lastPosition;   // 前回中間点を通過した時の指の位置

    /// <summary>
    /// Reads songPlayer, which only Reset assigns, so Reset must run first.
    /// </summary>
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
    /// Auto plays the head hit sound at 0.3 when the time comes, hit or not.
    /// </summary>
    bool PlayHitEffectAuto(long knockTime, long playTime, long insertTime)
    {
        float volume = 0.3f;

        if (!played && insertTime < playTime + JudgeGrade.ScriptDelay)
        {
            songPlayer.PlayNoteHitEffectSound(volume);

            return played = true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Enhance and Standard differ only in volume. Unlike the sub versions, they play as soon as
    /// the head is knocked and not missed, with no time check.
    /// </summary>
    bool PlayHitEffectEnhance(long knockTime, long playTime, long insertTime)
    {
        float volume = 0.55f;

        if (longNote.Knocked && !miss && !played)
        {
            songPlayer.PlayNoteHitEffectSound(volume);

            return played = true;
        }
        else
        {
            return false;
        }
    }

    bool PlayHitEffectStandard(long knockTime, long playTime, long insertTime)
    {
        float volume = 0.3f;

        if (longNote.Knocked && !miss && !played)
        {
            songPlayer.PlayNoteHitEffectSound(volume);

            return played = true;
        }
        else
        {
            return false;
        }
    }

    bool DoNotPlayHitEffect(long knockTime, long playTime, long insertTime)
    {
        return false;
    }

    // 初期化を行うメソッド
    public void Reset()
    {
        // References are fetched once, and a pooled object keeps them across reuse.
        if (songPlayer == null)
        {
            songPlayer = longNote.bmsPlayer as UIB_SongPlayer;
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

        // A sixteenth of a beat in ticks is subtracted; e.g. BeatTime 0.5 gives 0.5 * 10,000,000 /
        // 16 = 312,500 ticks before EndTime.
        checkEndTime = longNote.EndTime - (long)(songPlayer.BeatTime * 10000000 / 16);
        comboStartTime = longNote.InsertTime + 900000;

        fingers = null;
        subCheckI = 0;
        subCheck = false;

        // Ticks an unheld note stays after its end; EndKnock turns this into seconds.
        waitToDisappearTime = (long)(300 / songPlayer.GetSpeedL(longNote.EndTime));

        longNoteSubSheaths = new LongNoteSubSheath[longNote.SubCount];
        for (int i = 0; i < longNote.SubCount; i++)
        {
            longNoteSubSheaths[i] = new LongNoteSubSheath(longNote.SubList[i]);
        }

        noteFactory.AssembleLongNote(this);


        headTeans.localPosition = Vector3.zero;
        // Order 3 is the resting layer; Knock raises head and end to 11.
        longNoteHeadRenderer.sortingOrder = 3;
        longNoteEndRenderer.sortingOrder = 3;

        trans.position = new Vector3(songPlayer.TrackX[longNote.Track],
            songPlayer.GetDistance(longNote.InsertTime), 0);
    }

    void Update()
    {
        if (longNote != null)
        {
            // Before checkEndTime, y follows chart time through GetDistance; after it, the note
            // keeps sliding down at SpeedF per second.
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
                    // 画面に触れている指を探す
                    TouchButtonClass.FingerTouch finger = null;
                    // The last on-screen finger in the list wins; if none is on screen,
                    // fingerPosition keeps its old value.
                    for (int i = 0; i < fingers.Count; i++)
                    {
                        finger = fingers[i].onScreen ? fingers[i] : finger;
                    }
                    fingerPosition = finger != null ? finger.touch.position : fingerPosition;
                    // Releasing before checkEndTime ends the hold, but releasing in the last
                    // sixteenth is not treated as a lift.
                    if (finger == null && songPlayer.PlayTicks < checkEndTime)
                    {
                        LiftUp();
                        return;
                    }

                    if (subCheckI < longNote.SubCount)
                    {
                        // The direction check opens 1,500,000 ticks before the next sub's insert
                        // time and stays passed until that sub is knocked.
                        if (!subCheck && longNote.SubList[subCheckI].InsertTime < songPlayer.PlayTicks + 1500000)
                        {
                            // 指が中間点の移動方向へ動いているかを調べる
                            int moveTrack = longNote.SubList[subCheckI - 1].MoveTrack;
                            if (moveTrack == 0)
                            {
                                subCheck = true;
                            }
                            else
                            {
                                float fingerMoveX = fingerPosition.x - lastPosition.x;
                                // Same sign passes: moveTrack -2 with a finger move of -30 gives
                                // 15. No movement gives 0 and fails.
                                if (fingerMoveX / moveTrack > 0)
                                {
                                    subCheck = true;
                                }
                            }
                        }

                        // Knocking the sub advances subCheckI, so the judge message reads the sub
                        // just knocked at subCheckI - 1.
                        if (subCheck && longNote.SubList[subCheckI].InsertTime < songPlayer.PlayTicks + JudgeGrade.ScriptDelay)
                        {
                            lastPosition = fingerPosition;
                            comboScript.ComboCombo(longNoteSubSheaths[subCheckI].Combo);
                            longNoteSubSheaths[subCheckI++].Knock(songPlayer.PlayTicks);
                            judgeMessageScript.Play(longNoteSubSheaths[subCheckI - 1].longNoteSub.KnockGrade);
                            CcSubLostTime();
                            inARow = true;
                            subCheck = false;
                        }
                        else if (!subCheck && subLostTime < songPlayer.PlayTicks)
                        {
                            // If the direction was not passed by subLostTime, the sub is lost and
                            // inARow cleared, which pauses hold combo until a later sub passes.
                            longNoteSubSheaths[subCheckI++].Lost(songPlayer.PlayTicks);
                            CcSubLostTime();
                            inARow = false;
                        }
                    }

                    // Hold combo runs after comboStartTime and before the end. Every ComboInterval
                    // seconds of frame time, the head grade is shown again and longNote.Combo is
                    // added.
                    if (inARow && comboStartTime < songPlayer.PlayTicks && !endKnock)
                    {
                        comboCheckShift -= Time.deltaTime;
                        if (comboCheckShift < 0)
                        {
                            comboCheckShift = longNote.ComboInterval;

                            judgeMessageScript.Play(longNote.KnockGrade);
                            comboScript.ComboCombo(longNote.Combo);
                        }
                    }
                }

                // Runs even when not holding, so every knocked long note reaches EndKnock and is
                // recycled.
                if (longNote.EndTime < songPlayer.PlayTicks)
                {
                    EndKnock();
                }
            }
            else
            {
                // An untouched note is forced into judgment 2,500,000 ticks after its insert time,
                // and miss keeps this to once.
                if (!longNote.Knocked && !miss && longNote.InsertTime < songPlayer.PlayTicks - 2500000)
                {
                    miss = true;
                    if (songPlayer.MissVibrate && Application.platform != RuntimePlatform.WindowsEditor)
                    {
                        // バイブレーションを起動
                        Handheld.Vibrate();
                    }
                    Knock(songPlayer.PlayTicks);
                }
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
        // Returns early when the data refuses the knock.
        if (!longNote.Knock(knockTime))
        {
            return longNote.Knocked;
        }

        longNoteHeadRenderer.sprite = null;
        headAnimator.Play(songPlayer.GetJudgeGradeAnimStateName(longNote.KnockGrade));
        judgeMessageScript.Play(longNote.KnockGrade);

        // The first hold-combo step comes BeatTime/6 seconds after the knock.
        comboCheckShift = songPlayer.BeatTime / 6;

        // Grades 0–3 are hits (EX, EXACT, GREAT, RIGHT); anything else is a miss.
        if (longNote.KnockGrade < 4)
        {
            // The last finger on the track becomes the start point for the direction checks.
            fingers = TouchButtonClass.GetFingerTouchs(longNote.Track);
            if (fingers.Count > 0)
            {
                lastPosition = fingerPosition = fingers[fingers.Count - 1].touch.position;
            }

            // The head is detached and pinned on the dead line while the body scrolls.
            headTeans.parent = null;
            headTeans.position = new Vector3(songPlayer.TrackX[longNote.Track], songPlayer.DeadLine, headTeans.position.z);

            longNoteEffectScript.Play();
            knocking = true;
            longNote.Knocking = true;

            inARow = true;
            // Sub 0 is knocked together with the head, adding its combo plus one for the head;
            // this needs at least one sub.
            comboScript.ComboCombo(1 + longNoteSubSheaths[subCheckI].Combo);
            longNoteSubSheaths[subCheckI++].Knock(songPlayer.PlayTicks);

            // For grades 0 and 1, subs whose segment has already ended are knocked too, so a late
            // start does not lose them.
            if (longNote.KnockGrade < 2)
            {
                while (subCheckI < longNote.SubCount && longNote.SubList[subCheckI].EndTime < songPlayer.PlayTicks)
                {
                    comboScript.ComboCombo(longNoteSubSheaths[subCheckI].Combo);
                    longNoteSubSheaths[subCheckI++].Knock(songPlayer.PlayTicks);
                }
            }
            CcSubLostTime();
            // Head and end are drawn above other notes while held.
            longNoteHeadRenderer.sortingOrder = 11;
            longNoteEndRenderer.sortingOrder = 11;
        }
        else
        {
            // miss blocks the hit sounds in the Enhance, Standard and mode 2/3 rules.
            miss = true;
            comboScript.BreakCombo();
        }

        // The rule runs here too so the hit sound can fire in the knock frame.
        playByMode(longNote.KnockTime, songPlayer.PlayTicks, longNote.InsertTime);

        return longNote.Knocked;
    }

    void EndKnock()
    {
        // Runs once per Reset.
        if (!endKnock)
        {
            endKnock = true;
            // The default wait is waitToDisappearTime ticks divided by 10,000,000, giving seconds
            // for WaitForSeconds.
            float checkEnd = waitToDisappearTime / 10000000f;

            if (knocking && longNote.KnockGrade < 4)
            {
                judgeMessageScript.Play(longNote.KnockGrade);
                // Adds the combo left on the note plus one for the end.
                comboScript.ComboCombo(longNote.RemainingCombo + 1);
                longNoteEffectScript.Stop();
                Transform endTrans = endAnimator.transform;
                // The end is detached and pinned on the dead line for its grade animation, which
                // gets 0.6 s before recycling.
                endTrans.parent = null;
                endTrans.position = new Vector3(endAnimator.transform.position.x, songPlayer.DeadLine, endTrans.position.z);
                endAnimator.Play(songPlayer.GetJudgeGradeAnimStateName(longNote.KnockGrade));
                checkEnd = 0.6f;
            }

            StartCoroutine(Recycle(checkEnd));
        }
    }

    /// <summary>
    /// 終点ではなく、途中で指を話した際に行う
    /// </summary>
    public void LiftUp()
    {
        // Ends the hold; clearing fingers and knocking stops finger tracking and hold combo in
        // Update.
        fingers = null;
        knocking = false;
        longNote.Knocking = false;
        longNoteEffectScript.Stop();
    }

    void CcSubLostTime()
    {
        if (subCheckI < longNote.SubCount)
        {
            // subLostTime is the next sub's insert time plus 900,000, capped at EndTime; e.g.
            // 4,000,000 with EndTime 4,500,000 gives 4,500,000. Past the last sub the old value
            // stays.
            subLostTime = longNote.SubList[subCheckI].InsertTime + 900000;
            subLostTime = subLostTime < longNote.EndTime ? subLostTime : longNote.EndTime;
        }
    }

    IEnumerator Recycle(float time)
    {
        yield return new WaitForSeconds(time);
        if (longNote.KnockGrade < 4)
        {
            // Stop does nothing if EndKnock already stopped the effect.
            longNoteEffectScript.Stop();
        }

        for (int i = 0; i < longNoteSubSheaths.Length; i++)
        {
            // Sub objects still under longNoteSubParentTrans are detached so deactivating this
            // object does not deactivate them; each recycles itself on its own timer.
            if (longNoteSubSheaths[i].longNoteSubScript.Trans.parent == longNoteSubParentTrans)
            {
                longNoteSubSheaths[i].longNoteSubScript.Trans.parent = null;
            }
        }
        // Head and end go back under this object so the next Reset finds them in place.
        headTeans.parent = trans;
        endAnimator.transform.parent = trans;

        noteFactory.RecycleLongNote(this);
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

    // 見逃し判定の時に使いたいかもしれないのでメソッドを用意しておく
    public void Lost(long lostTime)
    {
    }
}
