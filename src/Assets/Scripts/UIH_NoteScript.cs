/*
 * Drives one pooled note object: Reset places it from the owning song player and clears its flags,
 * Update moves it with play time and forces a knock once it is far past due, and Knock applies the
 * judgment, updates the combo and schedules the object's return to the factory. A hit-sound
 * strategy chosen in Start runs every frame and right after a knock, and the shared knock, miss
 * and played flags limit the sound to once per reuse. Start reads songPlayer, which Reset assigns,
 * so Reset must have run first.
 */
using BMSLib;
using System.Collections;
using UnityEngine;

public class UIH_NoteScript : MonoBehaviour, INoteEntityScript
{
    private Transform trans;
    public Animator noteAnimator;
    public SpriteRenderer noteRenderer;
    public SpriteRenderer effectRenderer;
    private Transform effectTrans;

    internal Note note;
    private UIH_SongPlayer songPlayer;
    private UIH_NoteFactory noteFactory;

    /// <summary>
    /// Chosen once in Start from HitEffectSetting and called from Update and Knock.
    /// </summary>
    private PlayModeJudge playByMode;

    private bool knock;
    private bool miss;
    private bool played;

    // Use this for initialization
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
        float vol = 0.3f;
        // Plays as soon as the note's time is reached, hit or not: with insertTime 1000 and
        // ScriptDelay 200 it fires once PlayTicks passes 800.
        if (!played && insertTime < playTime + JudgeGrade.ScriptDelay)
        {
            songPlayer.PlayNoteHitEffectSound(vol);
            return played = true;
        }
        return false;
    }

    private bool PlayHitEffectEnhance(long knockTime, long playTime, long insertTime)
    {
        float vol = 0.55f;
        // Same rule as Standard at a higher volume: only after an accepted knock that was not a
        // miss.
        if (knock && !miss && !played)
        {
            songPlayer.PlayNoteHitEffectSound(vol);
            return played = true;
        }
        return false;
    }

    private bool PlayHitEffectStandard(long knockTime, long playTime, long insertTime)
    {
        float vol = 0.3f;
        if (knock && !miss && !played)
        {
            songPlayer.PlayNoteHitEffectSound(vol);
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
        // Only the first Reset caches these references; later Resets of a recycled object reuse
        // them.
        if (songPlayer == null)
        {
            songPlayer = note.bmsPlayer as UIH_SongPlayer;
            noteFactory = songPlayer.noteFactory;
            trans = transform;
            effectTrans = effectRenderer.transform;
        }
        miss = false;
        knock = false;
        played = false;
        effectRenderer.sprite = null;
        // A random spin varies the effect sprite between notes.
        effectTrans.localRotation = Quaternion.Euler(285.5f, 0, Random.Range(0, 360));
        // Tracks 1, 2, 7 and 8 shift the effect sideways; every other track keeps it centred.
        switch (note.Track)
        {
            case 1:
                effectTrans.localPosition = new Vector3(-5,0,0);
                break;
            case 2:
                effectTrans.localPosition = new Vector3(-2, 0, 0);
                break;
            case 7:
                effectTrans.localPosition = new Vector3(2, 0, 0);
                break;
            case 8:
                effectTrans.localPosition = new Vector3(5, 0, 0);
                break;
            default:
                effectTrans.localPosition = Vector3.zero;
                break;
        }
        trans.position = new Vector3(songPlayer.TrackX[note.Track], songPlayer.GetDistance(note.InsertTime), 0);
    }
    
    // Update is called once per frame
    private void Update()
    {
        if (note == null) return;
        playByMode(note.KnockTime, songPlayer.PlayTicks, note.InsertTime);
        // A hit note stays pinned to the dead line until Recycle removes it.
        if (knock && !miss)
        {
            trans.position = new Vector3(trans.position.x, songPlayer.DeadLine, trans.position.z);
            return;
        }
        if (!knock)
        {
            // The y position is recomputed from insert time each frame, so the Translate below is
            // a one-frame offset and does not accumulate.
            trans.position = new Vector3(trans.position.x, songPlayer.GetDistance(note.InsertTime), 0);
        }
        // Once the note's time has passed without a knock, it switches to the lost animation and
        // is nudged by 0.9 × SpeedF × deltaTime.
        if (note.InsertTime + JudgeGrade.ScriptDelay < songPlayer.PlayTicks && !knock)
        {
            trans.Translate(0, -Time.deltaTime * (-songPlayer.SpeedF) * 9f / 10f, 0);
            noteAnimator.Play("Lost State");
        }

        // 2,500,000 ticks past its insert time an unjudged note is knocked at the current time,
        // vibrating unless running in the Windows editor.
        if (miss == false && note.InsertTime < songPlayer.PlayTicks - 2500000)
        {
            if (songPlayer.MissVibrate && Application.platform != RuntimePlatform.WindowsEditor)
                Handheld.Vibrate();
            Knock(songPlayer.PlayTicks);
        }
    }

    public bool Knock(long knockTime)
    {
        // A rejected knock leaves the object untouched and reports whatever knocked state the note
        // already had.
        if (!note.Knock(knockTime)) return note.Knocked;
        knock = true;
        noteAnimator.Play(songPlayer.GetJudgeGradeAnimStateName(note.KnockGrade));
        songPlayer.judgeMessageScript.Play(note.KnockGrade,note.Track);
        float wait = 0.1f;
        // Grades below 4 count as hits: the note snaps to the dead line, the combo grows and the
        // object lingers 0.8 s; grade 3 narrows the effect spin to about ±15 degrees. Otherwise it
        // is a miss, breaks the combo and is recycled after 0.1 s.
        if (note.KnockGrade < 4)
        {
            trans.position = new Vector3(trans.position.x, songPlayer.DeadLine, trans.position.z);
            songPlayer.comboScript.AddOne();
            if (note.KnockGrade == 3)
            {
                effectTrans.localRotation = Quaternion.Euler(285.5f, 0, Random.Range(-15, 15));
            }
            wait = 0.8f;
        }
        else
        {
            miss = true;
            songPlayer.comboScript.BreakCombo();
        }
        StartCoroutine(Recycle(wait));
        // Running the strategy here plays the hit sound in the same frame instead of waiting for
        // the next Update.
        playByMode(note.KnockTime, songPlayer.PlayTicks, note.InsertTime);
        return note.Knocked;
    }

    /// <summary>
    /// After the delay the object is handed back to the factory and deactivated.
    /// </summary>
    private IEnumerator Recycle(float time)
    {
        yield return new WaitForSeconds(time);
        noteAnimator.StopPlayback();
        noteFactory.RecycleNote(this);
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Unlike the strategies above, these call note.Play; mode 0 fires when the note's time is
    /// reached.
    /// </summary>
    private bool PlayMode0(long knockTime, long playTime, long insertTime)//auto
    {       
        if (!played && insertTime < playTime + JudgeGrade.ScriptDelay)
        {
            note.Play();
            return played = true;
        }
        return false;
    }

    private bool PlayMode1(long knockTime, long playTime, long insertTime)//standard
    {
        if (!played)
        {
            // Plays on a knock of any grade, or when the time is reached without one.
            if (note.Knocked || insertTime < playTime + JudgeGrade.ScriptDelay)
            {
                note.Play();
                return played = true;
            }
        }
        return false;
    }

    private bool PlayMode2(long knockTime, long playTime, long insertTime)//enhance
    {       
        if (knock && !miss && !played)
        {
            // Needs a non-miss knock, then plays if the time is reached or the note's time comes
            // before the knock time.
            if (insertTime < playTime + JudgeGrade.ScriptDelay ||
                insertTime < knockTime)
            {
                note.Play();
                return played = true;
            }
        }
        return false;
    }

    private bool PlayMode3(long knockTime, long playTime, long insertTime)//off
    {
        if (knock && !miss && !played)
        {
            note.Play();
            return played = true;
        }
        return false;
    }

    /// <summary>
    /// Has no effect here; lateness is handled in Update through Knock.
    /// </summary>
    public void Lost(long lostTime)
    {
    }

    public void LiftUp()
    {
    }
}
