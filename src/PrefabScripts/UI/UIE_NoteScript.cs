/*
 * Drives one pooled tap note: it follows the scroll, is judged when knocked or when it is too
 * late, plays a hit sound chosen by the player's hit-effect setting, and returns itself to the
 * factory. The factory sets note and calls Reset, and Start picks the hit-sound rule. Update then
 * moves, scales and auto-knocks the note each frame until Knock starts the delayed Recycle.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using BMSLib;

/// <summary>
/// 普通Note
/// </summary>
public class UIE_NoteScript : MonoBehaviour, INoteEntityScript {
    public Animator noteAnimator;
    public SpriteRenderer noteRenderer;
    private Transform noteRendererTrans;
    private Transform trans;
    internal Note note;
    private UIE_SongPlayer songPlayer;
    private UIE_NoteFactory noteFactory;
    /// <summary>
    /// Hit-sound rule picked once in Start from the player's setting. Update and Knock run it with
    /// the knock, play and insert times.
    /// </summary>
    private BMSLib.PlayModeJudge playByMode;

    /// <summary>
    /// Per-use flags cleared by Reset. knock is set once judged, miss when the grade is 4 or more,
    /// and played once the sound has fired, so each use plays at most one sound.
    /// </summary>
    private bool knock = false;
    private bool miss = false;
    private bool played = false;

    void Start() {
        switch (songPlayer.HitEffectSetting) {
            case HitEffectMode.Auto:
                playByMode = new BMSLib.PlayModeJudge(PlayHitEffectAuto);
                break;
            case HitEffectMode.Enhance:
                playByMode = new BMSLib.PlayModeJudge(PlayHitEffectEnhance);
                break;
            case HitEffectMode.Standard:
                playByMode = new BMSLib.PlayModeJudge(PlayHitEffectStandard);
                break;
            case HitEffectMode.Off:
                playByMode = new BMSLib.PlayModeJudge(DoNotPlayHitEffect);
                break;
        }
        noteRendererTrans = noteRenderer.transform;
    }


    private bool PlayHitEffectAuto(long knockTime, long playTime, long insertTime) {
        float volume = 0.3f;
        // Auto ignores hitting: it plays at volume 0.3 once play time passes the insert time minus
        // ScriptDelay.
        if (!played && insertTime < (playTime + JudgeGrade.ScriptDelay)) {
            songPlayer.PlayNoteHitEffectSound(volume);
            return played = true;
        }
        return false;
    }

    private bool PlayHitEffectEnhance(long knockTime, long playTime, long insertTime) {
        float volume = 0.55f;
        // Enhance and Standard both need a non-missed hit and differ only in volume, 0.55 against
        // 0.3.
        if (knock && !miss && !played) {
            // 符合设定的条件时执行
            songPlayer.PlayNoteHitEffectSound(volume);
            return played = true;
        }
        return false;
    }

    private bool PlayHitEffectStandard(long knockTime, long playTime, long insertTime) {
        float volume = 0.3f;
        if (knock && !miss && !played) {
            // 符合设定的条件时执行
            songPlayer.PlayNoteHitEffectSound(volume);
            return played = true;
        }
        return false;
    }

    private bool DoNotPlayHitEffect(long knockTime, long playTime, long insertTime) {
        return false;
    }

    /// <summary>
    /// 对象从工厂处获得，调用本方法进行初始化。
    /// </summary>
    public void Reset() {
        // The player, factory and transform are looked up only on the first Reset, through the
        // note's bmsPlayer, so note must already be set.
        if (songPlayer == null) {
            songPlayer = note.bmsPlayer as UIE_SongPlayer;
            noteFactory = songPlayer.noteFactory;
            trans = transform;
        }

        miss = false;
        knock = false;
        played = false;
        noteRenderer.color = Color.white;
        // Placed at the note's track X and scroll distance at once, so a reused object starts
        // where its new note belongs.
        trans.position = new Vector3(songPlayer.TrackX[note.Track], songPlayer.GetDistance(note.InsertTime), 0);
    }

    void Update() {
        if (note == null)
            return;
        // Runs every frame, including after a knock, so Auto can still fire.
        playByMode(note.KnockTime, songPlayer.PlayTicks, note.InsertTime);
        // A hit note is held on the dead line while its judge animation plays.
        if (knock && !miss) {
            trans.position = new Vector3(trans.position.x, songPlayer.DeadLine, trans.position.z);
        } else {
            if (!knock) {// 没有打击过就更新位置
                trans.position = new Vector3(trans.position.x, songPlayer.GetDistance(note.InsertTime), 0);
            }
            // Before insert time plus ScriptDelay, the note is scaled by camera distance and
            // offered to touch control. After that, an unhit note is parked on the dead line and
            // made invisible.
            if (songPlayer.PlayTicks < note.InsertTime + JudgeGrade.ScriptDelay) {
                float scale = songPlayer.GetUIELookScale1(Vector3.Distance(UnityEngine.Camera.main.transform.position, this.trans.position));
                noteRendererTrans.localScale = new Vector3(scale, scale, 1);
                songPlayer.touchController.Carrying(note);
            } else if (!knock) {
                trans.position = new Vector3(trans.position.x, songPlayer.DeadLine, trans.position.z);
                noteRenderer.color = Color.clear;
            }
            // An unhit note is judged by knocking it at the current time once 2,500,000 ticks have
            // passed since its insert time. Vibration is skipped in the Windows editor.
            if (!knock && note.InsertTime < songPlayer.PlayTicks - 2500000L) {
                if (songPlayer.MissVibrate && Application.platform != RuntimePlatform.WindowsEditor) {
                    Handheld.Vibrate();
                }
                Knock(songPlayer.PlayTicks);
            }
        }
    }

    /// <summary>
    /// 接受打击 -" UNote 与其父类 Note 相比较，独自的方法"
    /// </summary>
    public bool Knock(long knockTime) {
        // If the note rejects the knock, nothing here changes and its current knocked state is
        // returned.
        if (!note.Knock(knockTime))
            return note.Knocked;
        knock = true;
        noteAnimator.Play(songPlayer.GetJudgeGradeAnimStateName((JudgeGrade.Grade)note.KnockGrade));
        songPlayer.judgeMessageScript.Play(note);
        noteRenderer.color = Color.clear;
        float waitToExitTime = 0.1f;
        // Grades below 4 count as hits: the combo grows and the note stays 1 s on the dead line.
        // Otherwise the note is a miss, breaks the combo and leaves after 0.1 s.
        if (note.KnockGrade < 4) {
            trans.position = new Vector3(trans.position.x, songPlayer.DeadLine, trans.position.z);
            songPlayer.comboScript.AddOne();
            songPlayer.touchController.Knock(note);
            waitToExitTime = 1f;
        } else {
            miss = true;
            songPlayer.comboScript.BreakCombo();
        }
        // 让对象自己回收
        StartCoroutine(Recycle(waitToExitTime));
        //写入判定声音
        playByMode(note.KnockTime, songPlayer.PlayTicks, note.InsertTime);
        return note.Knocked;
    }

    private IEnumerator Recycle(float time) {
        yield return new WaitForSeconds(time);
        // After the given wait, the object goes back to the pool and is then deactivated.
        noteFactory.RecycleNote(this);
        this.gameObject.SetActive(false);
    }

    /// <summary>
    /// These rules play the note's own sound. Mode 0 fires on timing alone; 1 on timing or once
    /// knocked; 2 on a non-missed hit once timing or knock time is past the insert time; 3 on any
    /// non-missed hit.
    /// </summary>
    private bool PlayMode0(long knockTime, long playTime, long insertTime) {
        if (!played) {
            if (insertTime < playTime + BMSLib.JudgeGrade.ScriptDelay) {
                note.Play();
                return played = true;
            }
        }
        return false;
    }

    private bool PlayMode1(long knockTime, long playTime, long insertTime) {
        if (!played) {
            if (note.Knocked || insertTime < playTime + BMSLib.JudgeGrade.ScriptDelay) {
                note.Play();
                return played = true;
            }
        }
        return false;
    }

    private bool PlayMode2(long knockTime, long playTime, long insertTime) {
        if (knock && !miss && !played) {
            // 符合设定的条件时执行
            if (insertTime < playTime + BMSLib.JudgeGrade.ScriptDelay || insertTime < knockTime) {
                note.Play();
                return played = true;
            }
        }
        return false;
    }

    private bool PlayMode3(long knockTime, long playTime, long insertTime) {
        if (knock && !miss && !played) {
            // 符合设定的条件时执行
            note.Play();
            return played = true;
        }
        return false;
    }


    public void Lost(long lostTime) {
    }

    public void LiftUp() {
    }
}
