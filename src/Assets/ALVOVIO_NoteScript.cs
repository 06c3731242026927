/*
 * Drives one pooled falling note: Reset binds it to the song player and places it by track and
 * insert time, Update scrolls it and auto-knocks it once it is late, and Knock applies the grade
 * to animation, judge message and combo before Recycle returns it to the note factory. A hit-sound
 * delegate picked in Start is polled each frame and again right after a knock, gated by the shared
 * knock, miss and played flags. Reset must run before Start, which reads the player that Reset
 * caches.
 */
using UnityEngine;
using System.Collections;
using BMSLib;

/// <summary>
/// Ui form note game object script.
/// UIフォーム ノートゲームオブジェクトスクリプト
/// </summary>
public class ALVOVIO_NoteScript : MonoBehaviour, INoteEntityScript
{
    public Animator noteAnimator;

    public SpriteRenderer noteRenderer;
    private Transform trans;

    internal Note note;

    private ALVOVIO_SongPlayer songPlayer;
    private ALVOVIO_NoteFactory noteFactory;

    /// <summary>
    /// Picked once per object; recycled notes keep the same mode because Start does not run again.
    /// </summary>
    private PlayModeJudge playByMode;
    /// <summary>
    /// miss means the knock graded 4 or worse; played means the sound already fired for this use of
    /// the object.
    /// </summary>
    private bool knock, miss, played;

    void Start()
    {
        switch (songPlayer.HitEffectSetting)
        {
            case HitEffectMode.Auto:
                playByMode += PlayHitEffectAuto;
                break;
            case HitEffectMode.Enhance:
                playByMode += PlayHitEffectEnhance;
                break;
            case HitEffectMode.Standard:
                playByMode += PlayHitEffectStandard;
                break;
            case HitEffectMode.Off:
                playByMode += DoNotPlayHitEffect;
                break;
        }
    }

    /// <summary>
    /// ヒットエフェクト 自動で決める
    /// タイミングが微妙にずれる場合は重なってしまってうるさい。
    /// </summary>
    private bool PlayHitEffectAuto(long knockTime, long playTime, long insertTime)
    {
        const float SoundMinVolume = 0.3F;

        // Fires on timing alone, knocked or not, once the insert time is within ScriptDelay of
        // play time.
        if (!played &&
            insertTime < playTime + JudgeGrade.ScriptDelay)
        {
            songPlayer.PlayNoteHitEffectSound(SoundMinVolume);
            return played = true;
        }
        return false;
    }

    /// <summary>
    /// ヒットエフェクト 強めに鳴らす
    /// BGMが強く鳴り過ぎて、ヒットエフェクトの差別化が出来ない。
    /// BGMが大人しいものに向く。
    /// </summary>
    private bool PlayHitEffectEnhance(long knockTime, long playTime, long insertTime)
    {
        const float SoundMinVolume = 0.55F;

        // Needs a successful knock; differs from Standard only in its louder minimum volume.
        if (knock && !miss && !played)
        {
            songPlayer.PlayNoteHitEffectSound(SoundMinVolume);
            return played = true;
        }
        return false;
    }

    /// <summary>
    /// ヒットエフェクト 標準
    /// 重なってうるさい。
    /// </summary>
    private bool PlayHitEffectStandard(long knockTime, long playTime, long insertTime)
    {
        const float SoundMinVolume = 0.3F;

        if (knock && !miss && !played)
        {
            songPlayer.PlayNoteHitEffectSound(SoundMinVolume);
            return played = true;
        }
        return false;
    }

    /// <summary>
    /// ヒットエフェクト 鳴らさない
    /// </summary>
    private bool DoNotPlayHitEffect(long knockTime, long playTime, long insertTime)
    {
        return false;
    }

    public void Reset()
    {
        // Caches player, factory and transform on first use only; note must already be set, since
        // the player is taken from it.
        if (songPlayer == null)
        {
            songPlayer = note.bmsPlayer as ALVOVIO_SongPlayer;
            noteFactory = songPlayer.noteFactory;
            trans = base.transform;
        }
        miss = false;
        knock = false;
        played = false;
        noteRenderer.color = Color.white;
        trans.position = new Vector3(
            songPlayer.TrackX[note.Track],
            songPlayer.GetDistance(note.InsertTime),
            0);
    }

    void Update ()
    {
        if (note == null) { return; }

        playByMode(note.KnockTime, songPlayer.PlayTicks, note.InsertTime);

        //インサートタイムが過ぎ去った場合
        // / また、叩いた場合
        //つまり、見えている場合はノートを見えるように
        if (knock && !miss)
        {
            trans.position = new Vector3(
                trans.position.x,
                songPlayer.DeadLine,
                trans.position.z);
            return;
        }
        if (!knock)
        {
            trans.position = new Vector3(
                trans.position.x,
                songPlayer.GetDistance(note.InsertTime),
                0);
        }
        // Unhit and past the ScriptDelay window: park it on the dead line, hidden, until the late
        // auto-knock below.
        if (note.InsertTime + JudgeGrade.ScriptDelay < songPlayer.PlayTicks &&
            !knock)
        {
            trans.position = new Vector3(
                trans.position.x,
                songPlayer.DeadLine,
                trans.position.z);
            noteRenderer.color = Color.clear;
        }

        // 2,500,000 ticks is 0.25 s at the 1e7-ticks-per-second scale the pencil scripts use; a
        // note that late is knocked at the current time so it is judged and recycled like any
        // other.
        if (!knock &&
            note.InsertTime < songPlayer.PlayTicks - 2500000L)
        {
            if (songPlayer.MissVibrate && Application.platform != RuntimePlatform.WindowsEditor)
            {
                Handheld.Vibrate();
            }
            Knock(songPlayer.PlayTicks);
        }
    }

    /// <summary>
    /// 共通パート　CPUが叩く
    /// 判定処理自体はここに来る前に処理されてる
    /// </summary>
    public bool Knock(long knockTime)
    {
        // If Note.Knock refuses the time, nothing here changes and the existing Knocked state is
        // returned.
        if (note.Knock(knockTime) == false)
        {
            return note.Knocked;
        }
        knock = true;

        noteAnimator.Play(songPlayer.GetJudgeGradeAnimStateName(note.KnockGrade));

        songPlayer.judgeMessageScript.Play(note);

        noteRenderer.color = Color.clear;
        float destroyTime = 0.1F;
        // Below 4 is a hit: pinned on the dead line, combo plus one, recycled after 1 s; 4 or
        // above is a miss that breaks the combo and is recycled after 0.1 s.
        if (note.KnockGrade < 4)
        {
            trans.position = new Vector3(
                trans.position.x,
                songPlayer.DeadLine,
                trans.position.z);
            songPlayer.comboScript.AddOne();
            destroyTime = 1F;
        }
        else
        {
            miss = true;
            songPlayer.comboScript.BreakCombo();
        }
        StartCoroutine(Recycle(destroyTime));

        // Polled again now that knock is set, so Enhance and Standard sound in this frame rather
        // than the next Update.
        playByMode(note.KnockTime, songPlayer.PlayTicks, note.InsertTime);

        return note.Knocked;
    }

    IEnumerator Recycle(float time)
    {
        // Flags and colour keep their values until Reset runs again.
        yield return new WaitForSeconds(time);
        noteFactory.RecycleNote(this);
        gameObject.SetActive(false);
    }

    //折衷案３↑
    private bool PlayMode0(long knockTime, long playTime, long insertTime)
    {
        // These modes call note.Play instead of the effect sound; this one plays once on timing
        // alone.
        if (!played &&
            insertTime < playTime + JudgeGrade.ScriptDelay)
        {
            note.Play();
            return played = true;
        }
        return false;
    }

    //折衷案３
    private bool PlayMode1(long knockTime, long playTime, long insertTime)
    {
        if (!played)
        {
            // Also plays as soon as the note is knocked, ahead of the timing window.
            if (note.Knocked || insertTime < playTime + JudgeGrade.ScriptDelay)
            {
                note.Play();
                return played = true;
            }
        }
        return false;
    }

    //折衷案２
    private bool PlayMode2(long knockTime, long playTime, long insertTime)
    {
        // After a hit, waits for the timing window or for the insert time to fall before the knock
        // time.
        if (knock && !miss && !played)
        {
            //ヒット音間隔でかすぎだ
            if (insertTime < playTime + JudgeGrade.ScriptDelay ||
                insertTime < knockTime)
            {
                note.Play();
                return played = true;
            }
        }
        return false;
    }

    //折衷案１
    private bool PlayMode3(long knockTime, long playTime, long insertTime)
    {
        if (knock && !miss && !played)
        {
            note.Play();
            return played = true;
        }
        return false;
    }

    /// <summary>
    /// Does nothing; a note ends only through Knock and Recycle.
    /// </summary>
    public void Lost(long lostTime)
    {
    }

    public void LiftUp()
    {
    }
}
