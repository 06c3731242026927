/*
 * Drives one on-screen BMS note: it positions the note, judges it and plays its hit effect, then
 * hands it back to its factory for reuse. Reset must run before Start, since Start reads the song
 * player that only Reset assigns. Each frame, Update moves the note by the song's play ticks and
 * asks the chosen hit-effect method whether to sound. Knock applies a judgement once, updates the
 * combo, then starts the Recycle coroutine, which restores colours, returns the note to the
 * factory and deactivates it.
 */
using BMSLib;
using System;
using System.Collections;
using UnityEngine;

//------------------------------------------------------------------------------
//	UID_NoteScript.cs
//		BMS NoteのUnityオブジェクトに関する処理を記述したスクリプト
//------------------------------------------------------------------------------

/// <summary>
///		BMS NoteのUnityオブジェクトに関する処理を記述したスクリプト
/// </summary>
public class UID_NoteScript : MonoBehaviour, INoteEntityScript
{
    //自分自身のTransform
    private Transform trans;
    //NoteのAnimator
    public Animator noteAnimator;
    //Noteのスプライトレンダラー
    public SpriteRenderer noteRenderer;
    //Noteの反転のスプライトレンダラー
    public SpriteRenderer noteInvRenderer;
    //Noteの反転の初期の色
    private Color noteInvDefaultColor;
    //Hitエフェクトのスプライトレンダラー
    public SpriteRenderer effectLightSprite;
    //Hitエフェクトの初期の色
    private Color effectLightDefaultColor;
    //HitエフェクトのTransform
    private Transform effectLightTrans;
    //Noteの実体
    internal Note note;
    //PlayerUnityオブジェクトのプレイヤースクリプト
    private UID_SongPlayer songPlayer;
    //プレイヤースクリプトにあるノートファクトリーを格納する変数
    private UID_NoteFactory noteFactory;
    //ヒットエフェクトの再生モード
    private PlayModeJudge playByMode;
    //ヒットしたかどうかのフラグ
    private bool knock;
    //ミスしたかどうかのフラグ
    private bool miss;
    //ヒットエフェクト再生したのかどうか
    private bool played;

    //初期化
    private void Start()
    {

        // Chooses once which hit-effect rule Update and Knock call through playByMode.
        switch (songPlayer.HitEffectSetting)
        {
            case (HitEffectMode.Auto):
                playByMode = PlayHitEffectAuto;
                break;
            case (HitEffectMode.Enhance):
                playByMode = PlayHitEffectEnhance;
                break;
            case (HitEffectMode.Standard):
                playByMode = PlayHitEffectStandard;
                break;
            case (HitEffectMode.Off):
                playByMode = DoNotPlayHitEffect;
                break;
        }
    }
    private bool PlayHitEffectAuto(long knockTime, long playTime, long insertTime)
    {
        float power = 0.3f;
        // Sounds once, as soon as the insert time is less than ScriptDelay ahead of play time,
        // whether or not the note was hit.
        if (!played && insertTime < playTime + JudgeGrade.ScriptDelay)
        {
            songPlayer.PlayNoteHitEffectSound(power);
            return played = true;
        }
        return false;
    }

    private bool PlayHitEffectEnhance(long knockTime, long playTime, long insertTime)
    {
        // Same hit-only rule as Standard, only with a louder effect (0.55 against 0.3).
        float power = 0.55f;
        if (knock && !miss && !played)
        {
            songPlayer.PlayNoteHitEffectSound(power);
            return played = true;
        }
        return false;
    }
    private bool PlayHitEffectStandard(long knockTime, long playTime, long insertTime)
    {
        float power = 0.3f;
        if (knock && !miss && !played)
        {
            songPlayer.PlayNoteHitEffectSound(power);
            return played = true;
        }
        return false;
    }
    private bool DoNotPlayHitEffect(long knockTime, long playTime, long insertTime)
    {
        return false;
    }
    public void Reset()
    {
        // The first Reset caches the player, the factory, the transforms and the starting colours,
        // so the note field must already be set; later resets keep the cache.
        if (songPlayer == null)
        {
            songPlayer = note.bmsPlayer as UID_SongPlayer;
            noteFactory = songPlayer.noteFactory;
            trans = this.transform;
            effectLightTrans = effectLightSprite.transform;
            noteInvDefaultColor = noteInvRenderer.color;
            effectLightDefaultColor = effectLightSprite.color;
        }
        //判定を初期化
        miss = false;
        knock = false;
        //演奏したか初期化
        played = false;
        //ノートレートに合わせてアニメーションの再生速度を変更する
        noteAnimator.speed = 14666666.7F / (note.InsertTime - songPlayer.PlayTicks);
        //反転レンダラーにスプライトを適応させる
        noteInvRenderer.sprite = noteRenderer.sprite;
        //ノートの反転をランダムで反転させる
        Vector3 localScale = noteRenderer.transform.localScale;
        // Random.Range(-1, 1) on ints returns -1 or 0, so each axis is flipped with even odds.
        localScale.x = (UnityEngine.Random.Range(-1, 1) == 0 ? 1 : -1) * localScale.x;
        localScale.y = (UnityEngine.Random.Range(-1, 1) == 0 ? 1 : -1) * localScale.y;
        noteRenderer.transform.localScale = localScale;
        localScale = effectLightTrans.localScale;
        //エフェクトライトの反転をランダムで反転させる
        localScale.x = (UnityEngine.Random.Range(-1, 1) == 0 ? 1 : -1) * localScale.x;
        //エフェクトライトのスケールを適用する
        effectLightTrans.localScale = localScale;
        trans.position = new Vector3(songPlayer.TrackX[note.Track], songPlayer.GetDistance(note.InsertTime), 0);
    }
    //更新
    private void Update()
    {
        //超過ノートは何もしない
        if (note == null)
            return;
        //ヒットエフェクトを再生するタイミングを決める
        playByMode(note.KnockTime, songPlayer.PlayTicks, note.InsertTime);
        //ノートがヒットした
        if (knock && !miss)
        {
            //ノートの位置を補正する
            trans.position = new Vector3(trans.position.x, songPlayer.DeadLine, trans.position.z);
            // A hit note stays pinned to the dead line and skips the pass-through and miss checks.
            return;
        }
        //通常の位置取得
        if (!knock)
            trans.position = new Vector3(trans.position.x, songPlayer.GetDistance(note.InsertTime), 0);
        //ノートが判定なく通過したならノートを下に移動させながら消す
        if (note.InsertTime + JudgeGrade.ScriptDelay < songPlayer.PlayTicks && !knock)
        {
            // The two negations cancel, so y shifts by deltaTime × SpeedF × 0.9 each frame. The
            // sprites are cleared and the letOut animation starts.
            trans.Translate(0, -(Time.deltaTime * -songPlayer.SpeedF * 9 / 10), 0);
            noteRenderer.color = Color.clear;
            noteInvRenderer.color = Color.clear;
            effectLightSprite.color = Color.clear;
            noteAnimator.SetBool("letOut", true);
        }
        //ノートが一定以上待ってもヒットしたなかったらMissになる
        if (!miss && note.InsertTime < songPlayer.PlayTicks - 2500000L)
        {
            if (songPlayer.MissVibrate && Application.platform != RuntimePlatform.WindowsEditor)
                Handheld.Vibrate();
            Knock(songPlayer.PlayTicks);
        }
    }
    //ヒット処理
    public bool Knock(long knockTime)
    {
        //ヒットした
        if (!note.Knock(knockTime))
            //演算は行っていない
            return note.Knocked;
        //ヒットフラグを立てる
        knock = true;
        //ノートレートを固定する
        noteAnimator.speed = 1;
        //判定に応じてアニメーションを再生する
        noteAnimator.SetBool(note.KnockGrade.ToString(), true);
        //判定の描画を要求する
        songPlayer.judgeMessageScript.Play(note.KnockGrade);
        float recycleTime = 0.1F;
        // Grades below 4 count as hits: the colours that a pass-through may have cleared come
        // back, the combo grows, and recycling waits 1 second. Other grades set miss, break the
        // combo and recycle after 0.1 seconds.
        if (note.KnockGrade < 4)
        {
            noteRenderer.color = Color.white;
            noteInvRenderer.color = noteInvDefaultColor;
            effectLightSprite.color = effectLightDefaultColor;
            trans.position = new Vector3(trans.position.x, songPlayer.DeadLine, trans.position.z);

            songPlayer.comboScript.AddOne();
            recycleTime = 1;
        }
        else
        {
            miss = true;
            songPlayer.comboScript.BreakCombo();
        }
        StartCoroutine(Recycle(recycleTime));
        //演奏する
        playByMode(note.KnockTime, songPlayer.PlayTicks, note.InsertTime);
        //演算は終了している
        return note.Knocked;
    }
    //回収して初期化する
    IEnumerator Recycle(float time)
    {
        // Restores the colours and letOut flag before returning the note to the factory, so the
        // next Reset starts from defaults.
        yield return new WaitForSeconds(time);
        noteAnimator.SetBool("letOut", false);
        noteRenderer.color = Color.white;
        noteInvRenderer.color = noteInvDefaultColor;
        effectLightSprite.color = effectLightDefaultColor;
        noteFactory.RecycleNote(this);
        gameObject.SetActive(false);
    }
    private bool PlayMode0(long knockTime, long playTime, long insertTime)
    {
        // Plays the note's own sound once its insert time is less than ScriptDelay ahead of play
        // time.
        if (!played && insertTime < playTime + JudgeGrade.ScriptDelay)
        {
            note.Play();
            return played = true;
        }
        return false;
    }
    private bool PlayMode1(long knockTime, long playTime, long insertTime)
    {
        if (!played)
        {
            // Also plays early if the note has already been knocked.
            if (note.Knocked || insertTime < playTime + JudgeGrade.ScriptDelay)
            {
                note.Play();
                return played = true;
            }
        }
        return false;
    }
    private bool PlayMode2(long knockTime, long playTime, long insertTime)
    {
        if (knock && !miss && !played)
        {
            // Needs a hit that is not a miss, and also that the insert time is near or before the
            // knock time.
            if (insertTime < playTime + JudgeGrade.ScriptDelay || insertTime < knockTime)
            {
                note.Play();
                return played = true;
            }
        }

        return false;
    }
    private bool PlayMode3(long knockTime, long playTime, long insertTime)
    {
        if (knock && !miss && !played)
        {
            // Plays on any hit that is not a miss, with no timing check.
            note.Play();
            return played = true;
        }

        return false;
    }
    /// <summary>
    /// Does nothing for this note type.
    /// </summary>
    public void Lost(long lostTime)
    {

    }
    /// <summary>
    /// Does nothing for this note type.
    /// </summary>
    public void LiftUp()
    {

    }
}
