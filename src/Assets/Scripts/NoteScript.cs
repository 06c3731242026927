/*
 * Drives one tap note from the moment the factory resets it until it recycles itself. Each frame,
 * Update plays the hit sound through the delegate chosen in Start, places the track light, and
 * keeps the note at the position for the current time. After the judge window it hides the note,
 * and 2,500,000 ticks past InsertTime it counts a miss. Knock grades the hit: grades below 4 pin
 * the note to the judge line and add to the combo, while anything else breaks the combo. In both
 * cases the note returns to the pool after a delay.
 */
using UnityEngine;
using BMSLib;
using System.Collections;

public class UIJ_NoteScript : MonoBehaviour, INoteEntityScript {

    public SpriteRenderer noteRenderer;
    public SpriteRenderer noteInvRenderer;
    public SpriteRenderer effectLightRenderer;
    public SpriteRenderer trackLightRenderer;

    public Animator noteAnimator;

    Transform trans;

    internal Note note;

    UIJ_SongPlayer songPlayer;
    UIJ_NoteFactory noteFactory;

    PlayModeJudge playByMode;

    bool knock;
    bool miss;
    bool played;

    /// <summary>
    /// Uses songPlayer, which Reset assigns, so the factory's call to Reset must come before the
    /// first frame.
    /// </summary>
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
    /// 重置
    /// </summary>
    public void Reset() {
        // The note field must already be set; the factory assigns it before calling this.
        if (songPlayer == null) {
            songPlayer = note.bmsPlayer as UIJ_SongPlayer;
            noteFactory = songPlayer.noteFactory;
            trans = transform;

        }
        miss = false;
        knock = false;
        played = false;
        noteRenderer.color = Color.white;
        noteRenderer.sortingOrder = 2;
        noteInvRenderer.color = new Color(1, 1, 1, 0.2f);
        effectLightRenderer.color = new Color(1, 1, 1, 0.5f);
        trackLightRenderer.color = new Color(1, 1, 1, 0.5f);
        // The start height comes from GetDistance of the insert time, the same value Update
        // follows before the note is hit.
        trans.position = new Vector3(songPlayer.TrackX[note.Track], songPlayer.GetDistance(note.InsertTime), 0);
    }

    bool PlayHitEffectAuto(long knockTime, long playTime, long insertTime) {
        float volume = 0.3f;
        // Plays once when play time passes InsertTime - ScriptDelay, without waiting for a knock.
        if (!played && insertTime < playTime + JudgeGrade.ScriptDelay) {
            songPlayer.PlayNoteHitEffectSound(volume);
            return played = true;
        }
        return false;
    }

    bool PlayHitEffectEnhance(long knockTime, long playTime, long insertTime) {
        float volume = 0.55f;
        // Fires once after a successful hit; Knock calls this again so the sound starts in the
        // same frame as the hit.
        if (knock && !miss && !played) {
            songPlayer.PlayNoteHitEffectSound(volume);
            return played = true;
        }
        return false;
    }

    bool PlayHitEffectStandard(long knockTime, long playTime, long insertTime) {
        float volume = 0.3f;
        if (knock && !miss && !played) {
            songPlayer.PlayNoteHitEffectSound(volume);
            return played = true;
        }
        return false;
    }

    bool DoNotPlayHitEffect(long knockTime, long playTime, long insertTime) {
        return false;
    }
    void Update() {
        if (note == null) { return; }
        playByMode(note.KnockTime, songPlayer.PlayTicks, note.InsertTime);

        // Exact float comparisons on the local x decide the track light's offset; any other x uses
        // the middle offset.
        if (transform.localPosition.x == 377) {
            trackLightRenderer.transform.localPosition = new Vector3(-46f, 740f, 0);
            trackLightRenderer.transform.localScale = new Vector3(120, 150, 1);
        } else if (transform.localPosition.x == -360) {
            trackLightRenderer.transform.localPosition = new Vector3(27f, 740f, 0);
            trackLightRenderer.transform.localScale = new Vector3(120, 150, 1);
        } else {
            trackLightRenderer.transform.localPosition = new Vector3(-8f, 740f, 0);
            trackLightRenderer.transform.localScale = new Vector3(120, 150, 1);
        }
        // 击出成功后高度固定为判定线
        if (knock && !miss) {
            trans.position = new Vector3(trans.position.x, songPlayer.DeadLine, trans.position.z);
            return;
        }
        // 未击出时高度即为当前时间应在位置
        if (!knock) {
            trans.position = new Vector3(trans.position.x, songPlayer.GetDistance(note.InsertTime), 0);
        }
        // 击出未成功时如超时则消失不回收
        if (note.InsertTime + JudgeGrade.ScriptDelay < songPlayer.PlayTicks && !knock) {
            // The two minus signs cancel, so the note moves up by 0.9 * SpeedF * deltaTime on top
            // of the position set just above. The three colours are cleared, but the track light
            // is left as it is.
            trans.Translate(0, -Time.deltaTime * -songPlayer.SpeedF * 9 / 10, 0);
            noteRenderer.color = Color.clear;
            noteInvRenderer.color = Color.clear;
            effectLightRenderer.color = Color.clear;
        }
        // 击出未成功时如超时则击出结果为miss
        if (!knock && note.InsertTime < songPlayer.PlayTicks - 2500 * 1000) {
            // Skips vibration when running in the Windows editor.
            if (songPlayer.MissVibrate && Application.platform != RuntimePlatform.WindowsEditor) {
                Handheld.Vibrate();
            }
            Knock(songPlayer.PlayTicks);
        }
    }

    public bool Knock(long knockTime) {
        // Everything below runs only when the note accepts the knock.
        if (note.Knock(knockTime)) {
            knock = true;
            noteAnimator.Play(songPlayer.GetJudgeGradeAnimStateName(note.KnockGrade));
            songPlayer.judgeMessageScript.Play(note.KnockGrade);
            songPlayer.ShowComp();
            float delay = 0.1f;
            // Grade below 4: colours are restored, the sort order is raised to 11, and the delay
            // grows to 1 second so the hit stays visible at the judge line.
            if (note.KnockGrade < 4) { // 击出成功才回收且设置为判定线上
                noteRenderer.color = Color.white;
                noteInvRenderer.color = new Color(1, 1, 1, 0.2f);
                effectLightRenderer.color = new Color(1, 1, 1, 0.5f);
                trackLightRenderer.color = new Color(1, 1, 1, 0.8f);
                trans.position = new Vector3(trans.position.x, songPlayer.DeadLine, trans.position.z);
                songPlayer.comboScript.AddOne();
                noteRenderer.sortingOrder = 11;
                effectLightRenderer.color = Color.white;
                delay = 1.0f;
            } else {
                miss = true;
                songPlayer.comboScript.BreakCombo();
            }
            // Recycles after the delay: 1 second on a hit, 0.1 seconds on a miss.
            StartCoroutine(Recycle(delay));
            // Runs after knock and miss are set, so the Enhance and Standard effects can fire at
            // once.
            playByMode(note.KnockTime, songPlayer.PlayTicks, note.InsertTime); // in case
        }
        return note.Knocked;
    }


    /// <summary>
    /// Returns the object to the pool before deactivating it; the note field keeps its value until
    /// the next Enter sets it.
    /// </summary>
    private IEnumerator Recycle(float time) {
        yield return new WaitForSeconds(time);
        noteFactory.RecycleNote(this);
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Alternative play judges that call the note's Play; they differ only in whether a knock, a
    /// miss or the insert window is required.
    /// </summary>
    bool PlayMode0(long knockTime, long playTime, long insertTime) {
        if (!played && insertTime < playTime + JudgeGrade.ScriptDelay) {
            note.Play();
            return played = true;
        }
        return false;
    }

    bool PlayMode1(long knockTime, long playTime, long insertTime) {
        if (!played) {
            if (note.Knocked || insertTime < playTime + JudgeGrade.ScriptDelay) {
                note.Play();
                return played = true;
            }
        }
        return false;
    }

    bool PlayMode2(long knockTime, long playTime, long insertTime) {
        if (knock && !miss && !played) {
            if (insertTime < playTime + JudgeGrade.ScriptDelay || insertTime < knockTime) {
                note.Play();
                return played = true;
            }
        }
        return false;
    }

    bool PlayMode3(long knockTime, long playTime, long insertTime) {
        if (knock && !miss && !played) {
            note.Play();
            return played = true;
        }
        return false;
    }

    /// <summary>
    /// Does nothing for tap notes.
    /// </summary>
    public void Lost(long lostTime) {
    }

    public void LiftUp() {
    }
}
