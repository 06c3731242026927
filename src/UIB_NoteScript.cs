/*
 * Controls one pooled note object: it follows the note's insert time down the screen, is judged
 * through note.Knock, sounds its hit effect according to the player's setting, and then returns
 * itself to the factory. The factory assigns note and then calls Reset, which on first use finds
 * the song player and factory through note.bmsPlayer. Knock can be called from outside, or from
 * Update once the note is long overdue. A hit is pinned to the dead line and recycled after 1
 * second; a miss is recycled after 0.1 second.
 */
using BMSLib;
using System.Collections;
using UnityEngine;
using UnityEngine.Serialization;
using PlayModeJudge = BMSLib.PlayModeJudge;
using Debug = UnityEngine.Debug;

public class UIB_NoteScript : MonoBehaviour, INoteEntityScript
{
    public SpriteRenderer noteRenderer;
    public SpriteRenderer noteInvRenderer;
    public SpriteRenderer effectLightRenderer;
    public Animator noteAnimator;

    private Transform trans;
    internal Note note;
    private UIB_SongPlayer songPlayer;
    private UIB_NoteFactory noteFactory;
    /// <summary>
    /// Chosen in Start from HitEffectSetting. It is called every frame from Update and once more
    /// right after a judgement in Knock.
    /// </summary>
    private PlayModeJudge playByMode;
    /// <summary>
    /// knock is set once the note has been judged, miss when that judgement was grade 4 or above,
    /// and played once the hit sound has played; Reset clears all three.
    /// </summary>
    private bool knock;
    private bool miss;
    private bool played;

    /// <summary>
    /// Reads songPlayer, which Reset sets. This works because the factory calls Reset right after
    /// activating the object, and Unity runs Start later, before the first Update.
    /// </summary>
    void Start()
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
            default:
                break;
        }
    }

    /// <summary>
    /// Auto plays the sound at volume 0.3 once the insert time is less than JudgeGrade.ScriptDelay
    /// ahead of the play position, hit or not. Enhance (0.55) and Standard (0.3) play only after a
    /// judgement below grade 4. In every mode, played limits the sound to once per Reset.
    /// </summary>
    private bool PlayHitEffectAuto (long knockTime, long playTime, long insertTime)
    {
        float volume = 0.3f;
        if (played == false && insertTime < playTime + JudgeGrade.ScriptDelay)
        {
            songPlayer.PlayNoteHitEffectSound(volume);
            return played = true;
        }
        else
        {
            return false;
        }
    }
    private bool PlayHitEffectEnhance (long knockTime, long playTime, long insertTime)
    {
        float volume = 0.55f;
        if (knock == true && miss == false && played == false)
        {
            songPlayer.PlayNoteHitEffectSound(volume);
            return played = true;
        }
        else
        {
            return false;
        }
    }
    private bool PlayHitEffectStandard(long knockTime, long playTime, long insertTime)
    {
        float volume = 0.3f;
        if (knock == true && miss == false && played == false)
        {
            songPlayer.PlayNoteHitEffectSound(volume);
            return played = true;
        }
        else
        {
            return false;
        }
    }
    private bool DoNotPlayHitEffect(long knockTime, long playTime, long insertTime)
    {
        return false;
    }

    public void Reset()
    {
        // songPlayer is null only on the first Reset of this instance, so the references are
        // looked up once and kept across reuse.
        if (songPlayer == null)
        {
            songPlayer = note.bmsPlayer as UIB_SongPlayer;
            noteFactory = songPlayer.noteFactory;
            trans = transform;
        }

        miss = false;
        knock = false;
        played = false;
        noteRenderer.color = Color.white;
        noteRenderer.sortingOrder = 2;
        noteInvRenderer.color = new Color(1f, 1f, 1f, 0.2f);
        effectLightRenderer.color = new Color(1f, 1f, 1f, 0.5f);
        trans.position = new Vector3(songPlayer.TrackX[note.Track], songPlayer.GetDistance(note.InsertTime), 0f);
    }

    private void Update()
    {
        if (note == null)
        {
            return;
        }

        playByMode(note.KnockTime, songPlayer.PlayTicks, note.InsertTime);


        // A hit note is pinned to the dead line. A missed note keeps its last position until it is
        // recycled, because none of the branches below move it once knock is set.
        if (knock == true && miss == false)
        {
            trans.position = new Vector3(trans.position.x, songPlayer.DeadLine, trans.position.z);
        }
        else
        {
            if (knock == false)
            {
                trans.position = new Vector3(trans.position.x, songPlayer.GetDistance(note.InsertTime), 0f);
            }
            if (note.InsertTime + JudgeGrade.ScriptDelay < songPlayer.PlayTicks && knock == false)
            {
                // The two negations make this an upward shift of 0.9 × SpeedF × deltaTime on top
                // of the position just set, e.g. 14.4 for SpeedF 1000 and a 0.016 s frame. The
                // renderers are hidden once the note is past ScriptDelay.
                trans.Translate(0f, -Time.deltaTime * -songPlayer.SpeedF * 9f / 10f, 0f);
                noteRenderer.color = Color.clear;
                noteInvRenderer.color = Color.clear;
                effectLightRenderer.color = Color.clear;
            }
            // An unjudged note more than 2500000 ticks behind the play position is judged at the
            // current tick. It vibrates only when MissVibrate is on and the platform is not the
            // Windows editor.
            if (knock == false && note.InsertTime < songPlayer.PlayTicks - 2500000L)
            {
                if (songPlayer.MissVibrate && Application.platform != RuntimePlatform.WindowsEditor)
                {
                    Handheld.Vibrate();
                }
                this.Knock(songPlayer.PlayTicks);
            }

        }
    }

    public bool Knock(long knockTime)
    {
        // Everything below runs only when note.Knock accepts this call; the method returns
        // note.Knocked either way.
        if (note.Knock(knockTime))
        {
            knock = true;
            noteAnimator.Play(songPlayer.GetJudgeGradeAnimStateName(note.KnockGrade));
            songPlayer.judgeMessageScript.Play(note.KnockGrade);
            float recycleTime = 0.1f;
            // Grades below 4 count as hits: colors are restored, the object moves to the dead
            // line, the combo grows, sorting order rises to 11 and recycling waits 1 second. Grade
            // 4 or above breaks the combo and recycles after 0.1 second.
            if (note.KnockGrade < 4)
            {
                noteRenderer.color = Color.white;
                noteInvRenderer.color = new Color(1f, 1f, 1f, 0.2f);
                effectLightRenderer.color = new Color(1f, 1f, 1f, 0.5f);
                trans.position = new Vector3(trans.position.x, songPlayer.DeadLine, trans.position.z);
                songPlayer.comboScript.AddOne();
                noteRenderer.sortingOrder = 11;
                effectLightRenderer.color = Color.white;
                recycleTime = 1f;
            }
            else
            {
                miss = true;
                songPlayer.comboScript.BreakCombo();
            }
            StartCoroutine(Recycle(recycleTime));
            // Called after knock and miss are set, so Enhance and Standard can sound for this hit.
            playByMode(note.KnockTime, songPlayer.PlayTicks, note.InsertTime);
        }
        return note.Knocked;
    }

    private IEnumerator Recycle(float time)
    {
        yield return new WaitForSeconds(time);
        noteFactory.RecycleNote(this);
        gameObject.SetActive(false);
    }

    private bool PlayMode0(long knockTime, long playTime, long insertTime)
    {
        if (played == false && insertTime < playTime + JudgeGrade.ScriptDelay)
        {
            note.Play();
            return played = true;
        }
        return false;
    }

    private bool PlayMode1(long knockTime, long playTime, long insertTime)
    {
        if (played == false)
        {
            if (note.Knocked == true || insertTime < playTime + JudgeGrade.ScriptDelay)
            {
                note.Play();
                return played = true;
            }
        }
        return false;
    }

    private bool PlayMode2(long knockTime, long playTime, long insertTime)
    {
        if (knock == true && miss == false && played == false)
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
        if (knock == true && miss == false && played == false)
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
