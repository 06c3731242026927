/*
 * Drives one pooled note object on the playfield. Reset binds it to the song player and places it
 * on its track, Update scrolls it each frame, and Knock records the judgement and updates combo
 * and effects. The object is handed back to the factory after a short delay. Start dereferences
 * songPlayer, which is only assigned in Reset, so Reset must run before Start. A hit-effect
 * delegate chosen once in Start is called every frame and again on knock; the played flag limits
 * the sound to one play per reset.
 */
using UnityEngine;
using System.Collections;
using BMSLib;

public class UIG_NoteScript : MonoBehaviour, INoteEntityScript {

	public Animator noteAnimator;

	public SpriteRenderer noteRenderer;
	public SpriteRenderer noteRendererInv;

	Transform trans;

	internal Note note = null;
    UIG_SongPlayer songPlayer;
	UIG_NoteFactory noteFactory;

    private void Start()
    {
        switch (songPlayer.HitEffectSetting)
        {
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
    /// Plays the sound once the note's insert time is within ScriptDelay of playback, whether or
    /// not the player hits it.
    /// </summary>
    bool PlayHitEffectAuto(long knockTime, long playTime, long insertTime) {
        const float effectVol = .3f;

        if (!played && insertTime < playTime + JudgeGrade.ScriptDelay) {
            songPlayer.PlayNoteHitEffectSound(effectVol);
            return (played = true);
        }

        return false;
    }

    /// <summary>
    /// Fires on a successful knock only, at a louder volume than Standard.
    /// </summary>
    bool PlayHitEffectEnhance(long knockTime,long playTime,long insertTime) {
        const float effectVol = .55f;

        if (knock && !miss && !played) {
            songPlayer.PlayNoteHitEffectSound(effectVol);
            return (played = true);
        }

        return false;
    }

    bool PlayHitEffectStandard(long knockTime,long playTime,long insertTime) {
        const float effectVol = .3f;

        if (knock && !miss && !played) {
            songPlayer.PlayNoteHitEffectSound(effectVol);
            return (played = true);
        }

        return false;
    }

    bool DoNotPlayHitEffect(long knockTime, long playTime, long insertTime) {
        return false;
    }

    public void Reset()
    {
        // The player and factory are cached once per pooled object, so later resets of the same
        // object skip the cast.
        if (songPlayer == null) {
           songPlayer = note.bmsPlayer as UIG_SongPlayer;
            noteFactory = songPlayer.noteFactory;
            trans = transform;
        }

		miss = false;
		knock = false;
		played = false;
		noteRenderer.color = Color.white;
		// The inverted renderer is restored at 20% alpha, not fully opaque.
		noteRendererInv.color = new Color(1, 1, 1, .2f);
		trans.position = new Vector3(songPlayer.TrackX[note.Track], songPlayer.GetDistance(note.InsertTime), 0);
    }

	void Update() {
        if (note == null) return;

        // Runs before the early return below, so a hit note still gets its effect checked each
        // frame until recycling.
        playByMode(note.KnockTime,songPlayer.PlayTicks,note.InsertTime);

        if (knock && !miss) {
			trans.position = new Vector3(trans.position.x, songPlayer.DeadLine, trans.position.z);
			return;
		}

		if(!knock)trans.position = new Vector3(trans.position.x, songPlayer.GetDistance(note.InsertTime), 0);
		// An unhit note past its ScriptDelay window is parked on the dead line and hidden, but
		// stays unjudged until the check below.
		if (note.InsertTime + JudgeGrade.ScriptDelay < songPlayer.PlayTicks && !knock) {
			trans.position = new Vector3(trans.position.x, songPlayer.DeadLine, trans.position.z);
			noteRenderer.color = Color.clear;
			noteRendererInv.color = Color.clear;
		}

		// An unhit note more than 2500000 ticks late is force-knocked at the current time, which
		// the note judges as a miss.
		if (!knock && note.InsertTime < songPlayer.PlayTicks - 2500000) {
			if (songPlayer.MissVibrate && Application.platform != RuntimePlatform.WindowsEditor) {
				Handheld.Vibrate();
			}

			Knock(songPlayer.PlayTicks);
		}
	}

    bool knock = false;
    bool miss = false;

    public bool Knock(long knockTime) {
        // If the note rejects the knock, nothing changes and its existing knocked state is
        // returned.
        if(!note.Knock(knockTime))return note.Knocked;
        knock = true;
        noteAnimator.Play(songPlayer.GetJudgeGradeAnimStateName(note.KnockGrade));
        songPlayer.judgeMessageScript.Play (note);
        noteRenderer.color = Color.clear;
        noteRendererInv.color = Color.clear;

        float recycleWaitTime = 0.1f;

        // Grades below 4 count as hits and extend the combo, and grades below 3 also flash the
        // judge line. A hit waits 0.6s before recycling so its animation can show, while a miss
        // waits 0.1s.
        if (note.KnockGrade < 4) {
            trans.position = new Vector3 (trans.position.x, songPlayer.DeadLine, trans.position.z);
            songPlayer.comboScript.AddOne ();
            if (note.KnockGrade < 3) {
                songPlayer.judgeLineScript.Play ();
            }

            recycleWaitTime = 0.6f;
        } else {
            miss = true;
            songPlayer.comboScript.BreakCombo();
        }

        StartCoroutine(Recycle(recycleWaitTime));

        // Called right after the knock flag is set, so Enhance and Standard modes play their
        // effect immediately rather than on the next frame.
        playByMode(note.KnockTime, songPlayer.PlayTicks, note.InsertTime);

        return note.Knocked;
    }

    /// <summary>
    /// Returns this script to the factory pool and deactivates the object, so Reset must be called
    /// before the object is reused.
    /// </summary>
    IEnumerator Recycle(float time) {
        yield return new WaitForSeconds(time);

        noteFactory.RecycleNote(this);
        gameObject.SetActive(false);
    }

    bool played = false;
    PlayModeJudge playByMode;

    bool PlayMode0(long knockTime,long playTime,long insertTime) {
        if (!played && insertTime < playTime + JudgeGrade.ScriptDelay) {
            note.Play();
            return (played = true);
        }

        return false;
    }

    /// <summary>
    /// Plays the note's own sound once, either when it has been knocked or when its insert time
    /// comes within ScriptDelay.
    /// </summary>
    bool PlayMode1(long knockTime,long playTime,long insertTime) {
        if (!played) {
            if(note.Knocked || insertTime < playTime + JudgeGrade.ScriptDelay) {
                note.Play();
                return (played = true);
            }
        }

        return false;
    }

    bool PlayMode2(long knockTime, long playTime, long insertTime) {
        if (knock && !miss && !played) {
            if (insertTime < playTime + JudgeGrade.ScriptDelay || insertTime < knockTime) {
                note.Play();
                return (played = true);
            }
        }

        return false;
    }

    bool PlayMode3(long knockTime, long playTime, long insertTime) {
        if (knock && !miss && !played) {
            note.Play();
            return (played = true);
        }

        return false;
    }

    public void Lost(long lostTime) {
    }

    public void LiftUp() {
    }
}
