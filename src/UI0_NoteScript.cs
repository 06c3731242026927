/*
 * Drives one pooled falling note on screen. It positions the note each frame from the song
 * player's clock, turns a hit or a timeout into judge, combo and panel-effect feedback, and then
 * returns itself to the note factory. Reset wires up the song player, factory and transform and
 * clears the per-cycle flags, so it must run before Start, which reads the song player to pick the
 * hit-sound delegate stored in playByMode. Update and Knock both call that delegate, and the
 * played flag limits the sound to once per cycle.
 */
using UnityEngine;
using System.Collections;
using BMSLib;
using System;

public class UI0_NoteScript : MonoBehaviour, INoteEntityScript
{
    public SpriteRenderer noteRenderer;
    public Animator noteAnimator;
    public Transform noteParticleTrans;

    private Transform trans;
    internal Note note;
    private UI0_SongPlayer songPlayer;
    private UI0_NoteFactory noteFactory;
    /// <summary>
    /// Chosen once in Start from the hit-effect setting, then called every frame and again right
    /// after a knock.
    /// </summary>
    private PlayModeJudge playByMode;
    /// <summary>
    /// knock is set once a judgement lands, miss when that judgement's grade is 4 or higher, and
    /// played once the sound has fired; Reset clears all three.
    /// </summary>
    private bool knock;
    private bool miss;
    private bool played;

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

    private bool PlayHitEffectAuto(long knockTime, long playTime, long insertTime)
    {
        float volume = 1.0f;
        // Fires on timing alone, whether or not the note was hit, once the insert time falls
        // before PlayTicks plus ScriptDelay.
        if (!played && insertTime < playTime + JudgeGrade.ScriptDelay)
        {
            songPlayer.PlayNoteHitEffectSound(volume);
            return played = true;
        }
        return false;
    }

    private bool PlayHitEffectEnhance(long knockTime, long playTime, long insertTime)
    {
        // Same rule as Standard but at 1.2 volume instead of 1.0; only a knocked note that was not
        // a miss plays.
        float volume = 1.2F;
        if (knock && !miss && !played)
        {
            songPlayer.PlayNoteHitEffectSound(volume);
            return played = true;
        }
        return false;
    }

    private bool PlayHitEffectStandard(long knockTime, long playTime, long insertTime)
    {
        float volume = 1.0f;
        if (knock && !miss && !played)
        {
            songPlayer.PlayNoteHitEffectSound(volume);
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
        // The lookups happen only on the first Reset of a pooled instance, and later reuses keep
        // them.
        if (songPlayer == null)
        {
            songPlayer = note.bmsPlayer as UI0_SongPlayer;
            noteFactory = songPlayer.noteFactory;
            trans = transform;
        }
        miss = false;
        knock = false;
        played = false;
        noteRenderer.color = Color.white;
        // Places the note at its track's x and at the height for its insert time; TrackX is
        // indexed by the track number.
        trans.position = new Vector3(songPlayer.TrackX[note.Track], songPlayer.GetDistance(note.InsertTime), 0);
    }

    private void Update()
    {
        if (note == null) return;
        playByMode(note.KnockTime, songPlayer.PlayTicks, note.InsertTime);
        // A judged hit stays pinned at the dead line until Recycle removes it.
        if (knock && !miss)
            trans.position = new Vector3(trans.position.x, songPlayer.DeadLine, trans.position.z);
        else
        {
            if (!knock)
                trans.position = new Vector3(trans.position.x, songPlayer.GetDistance(note.InsertTime), 0);
            if (note.InsertTime + JudgeGrade.ScriptDelay < songPlayer.PlayTicks && !knock)
            {
                // The two negations cancel, so the note moves up by 0.9 × SpeedF per second while
                // the clear colour hides it.
                trans.Translate(0, -Time.deltaTime * -songPlayer.SpeedF * 9 / 10, 0);
                noteRenderer.color = Color.clear;
            }
            // A note still unhit 2,500,000 ticks after its insert time is knocked at the current
            // time, and vibration is skipped in the Windows editor.
            if (!knock && note.InsertTime < songPlayer.PlayTicks - 2500000)
            {
                if (songPlayer.MissVibrate && Application.platform != RuntimePlatform.WindowsEditor)
                {
                    Handheld.Vibrate();
                }
                Knock(songPlayer.PlayTicks);
            }
        }
    }

    public bool Knock(long knockTime)
    {
        // When the note refuses the knock, nothing here changes and its existing knocked state is
        // returned.
        if (!note.Knock(knockTime))
            return note.Knocked;
		knock = true;
		noteAnimator.Play(songPlayer.GetJudgeGradeAnimStateName(note.KnockGrade));
        songPlayer.judgeMessageScript.Play(note.KnockGrade);
        // The score comes from the signed offset between knock time and insert time.
        songPlayer.judgeMessageScript.PlayJudgeScore(JudgeGrade.GetJudgeGradeScore(knockTime - note.InsertTime));
        songPlayer.paneleffectScript.PlayEffect(note);
        float time = 0.1f;
        // Grades below 4 count as hits: the note snaps to the dead line, the particle gets a
        // random whole-degree spin from 0 to 359, the combo grows and the note lingers for 1 s.
        // Any other grade breaks the combo and recycles after 0.1 s.
        if (note.KnockGrade < 4)
		{
			noteRenderer.color = Color.white;
			trans.position = new Vector3(trans.position.x, songPlayer.DeadLine, trans.position.z);
			noteParticleTrans.localRotation = Quaternion.Euler(new Vector3(0, 0, UnityEngine.Random.Range(0, 360)));
			songPlayer.comboScript.AddOne();
			time = 1f;
		}
		else
		{
			miss = true;
			songPlayer.comboScript.BreakCombo();
		}
		StartCoroutine(Recycle(time));
        // Called here so Standard and Enhance, which need knock to be set, sound on the same frame
        // as the hit.
        playByMode(note.KnockTime, songPlayer.PlayTicks, note.InsertTime);
        return note.Knocked;
	}

	IEnumerator Recycle(float time)
	{
		yield return new WaitForSeconds(time);
		// Hands the instance back to the factory before hiding it; a later Reset prepares it for
		// reuse.
		noteFactory.RecycleNote(this);
		gameObject.SetActive(false);
    }

    /// <summary>
    /// PlayMode0 to PlayMode3 trigger the note's own sound rather than the hit effect. Mode 0 fires
    /// on timing alone, 1 on timing or once knocked, 2 after a clean hit whose insert time is
    /// before the knock time or before PlayTicks plus ScriptDelay, and 3 after any clean hit.
    /// </summary>
    private bool PlayMode0(long knockTime, long playTime, long insertTime)
    {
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
            note.Play();
            return played = true;
        }
        return false;
    }

    public void Lost(long lostTime)
    {
        
    }

    public void LiftUp()
    {
        
    }
}
