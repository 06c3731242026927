using UnityEngine;
using BMSLib;

/// <summary>
/// Pooled note view. Reset must run before the first frame, because Start reads songPlayer and only
/// Reset assigns it.
/// </summary>
public class UIC_NoteScript : MonoBehaviour, INoteEntityScript
{
    /// <summary>
    /// The animator.
    /// </summary>
    public Animator noteAnimator;
    /// <summary>
    /// The note renderer.
    /// </summary>
    public SpriteRenderer noteRenderer;
    /// <summary>
    /// The note shadow.
    /// </summary>
    public SpriteRenderer noteInvRenderer;
    /// <summary>
    /// The effect light trans.
    /// </summary>
    public Transform effectLightTrans;

    Transform trans;

    Sprite noteFaceSprite;
    Sprite noteFaceShadowSprite;

    /// <summary>
    /// The note.
    /// </summary>
    internal Note note;
    /// <summary>
    /// The song player.
    /// </summary>
    UIC_SongPlayer songPlayer;
    /// <summary>
    /// The note factory.
    /// </summary>
    UIC_NoteFactory noteFactory;
    /// <summary>
    /// The play by mode.
    /// </summary>
    PlayModeJudge playByMode;

    /// <summary>
    /// The enter distance y.
    /// </summary>
    float enterDistanceY;

    bool knock;
    bool miss;
    bool played;
    bool ourTouchLine;

    /// <summary>
    /// Start this instance.
    /// </summary>
    void Start()
    {
        // Any HitEffectMode without a case here leaves playByMode null, and both Update and Knock
        // call it without a check.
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

    bool PlayHitEffectAuto(long knockTime, long playTime, long insertTime)
    {
        float volume = 0.3f;
        // Auto plays once, when insertTime is within ScriptDelay of playTime, whether or not the
        // note was knocked.
        if (!played && insertTime < playTime + JudgeGrade.ScriptDelay)
        {
            songPlayer.PlayNoteHitEffectSound(volume);
            return played = true;
        }
        return false;
    }

    /// <summary>
    /// Plays the hit effect enhance.
    /// </summary>
    /// <returns><c>true</c>, if hit effect enhance was played, <c>false</c> otherwise.</returns>
    /// <param name="knockTime">Knock time.</param>
    /// <param name="playTime">Play time.</param>
    /// <param name="insertTime">Insert time.</param>
    bool PlayHitEffectEnhance(long knockTime, long playTime, long insertTime)
    {
        float volume = 0.55f;
        // Enhance differs from Standard only in volume: 0.55 against 0.3.
        if (knock && !miss && !played)
        {
            songPlayer.PlayNoteHitEffectSound(volume);
            return played = true;
        }
        return false;
    }

    /// <summary>
    /// Plays the hit effect standard.
    /// </summary>
    /// <returns><c>true</c>, if hit effect standard was played, <c>false</c> otherwise.</returns>
    /// <param name="knockTime">Knock time.</param>
    /// <param name="playTime">Play time.</param>
    /// <param name="insertTime">Insert time.</param>
    bool PlayHitEffectStandard(long knockTime, long playTime, long insertTime)
    {
        float volume = 0.3f;
        if (knock && !miss && !played)
        {
            songPlayer.PlayNoteHitEffectSound(volume);
            return played = true;
        }
        return false;
    }

    bool DoNotPlayHitEffect(long knockTime, long playTime, long insertTime)
    {
        return false;
    }

    /// <summary>
    /// Reset this instance.
    /// </summary>
    public void Reset()
    {
        // A null songPlayer marks the first use of this instance. It caches the references, so
        // note must already be set.
        if (songPlayer == null)
        {
            songPlayer = note.bmsPlayer as UIC_SongPlayer;
            noteFactory = songPlayer.noteFactory;
            trans = transform;
        }

        // The instance is reused from the factory pool, so the per-note flags are cleared on every
        // Reset.
        miss = false;
        knock = false;
        played = false;
        ourTouchLine = false;



        // Each track has two sprites, face then shadow, and tracks start at 1. Track 1 uses
        // indices 0 and 1; track 3 uses 4 and 5.
        noteFaceSprite = noteFactory.noteFaceSprites[note.Track * 2 - 2];
        noteRenderer.sprite = noteFaceSprite;
        noteRenderer.color = Color.white;
        noteFaceShadowSprite = noteFactory.noteFaceSprites[note.Track * 2 - 1];
        noteInvRenderer.sprite = noteFaceShadowSprite;
        noteInvRenderer.color = Color.white;

        effectLightTrans.eulerAngles = new Vector3(effectLightTrans.eulerAngles.x, 0, Random.Range(0, 360));

        enterDistanceY = songPlayer.GetDistance(note.InsertTime);
        // The note starts invisible at zero scale. Update grows it as it approaches.
        trans.localScale = Vector3.zero;
        trans.position = new Vector3(songPlayer.TrackX[note.Track], enterDistanceY, 0);
    }

    /// <summary>
    /// Update this instance.
    /// </summary>
    void Update()
    {
        if (note == null)
        {
            return;
        }

        // The result is ignored; the played flag keeps each mode from firing twice.
        playByMode(note.KnockTime, songPlayer.PlayTicks, note.InsertTime);

        // A hit note is pinned to the dead line while its grade animation runs, until Recycle
        // deactivates it.
        if (knock && !miss)
        {
            // play effect and return.
            trans.position = new Vector3(trans.position.x, songPlayer.DeadLine, trans.position.z);
            return;
        }

        if (!knock)
        {
            float cDistanceY = songPlayer.GetDistance(note.InsertTime);
            const float scaleRate = 5000;

            // Scale goes from 0 at the entry distance to 1 at 5000 and stays 1 below that. With
            // enterDistanceY 15000 and cDistanceY 10000, the scale is 5000 / 10000 = 0.5.
            float scale = (cDistanceY > scaleRate) ? (enterDistanceY - cDistanceY) / (enterDistanceY - scaleRate) : 1;
            trans.localScale = new Vector3(scale, scale, 1);
            trans.position = new Vector3(trans.position.x, cDistanceY, 0);
        }

        if (note.InsertTime + JudgeGrade.ScriptDelay < songPlayer.PlayTicks
            && !knock)
        {
            // The two minus signs cancel, giving +deltaTime * SpeedF * 0.9 along local y. It is
            // added on top of the position set above for this frame.
            trans.Translate(0, -Time.deltaTime * -songPlayer.SpeedF * 9 / 10, 0);

            // Once the note passes the touch line unknocked, its faces are hidden. Knock puts them
            // back.
            if (!ourTouchLine)
            {
                ourTouchLine = true;
                noteRenderer.sprite = null;
                noteInvRenderer.sprite = null;
            }
        }

        // An unknocked note more than 2500000 PlayTicks past its insert time is knocked
        // automatically, which grades it through note.Knock.
        if (!knock && note.InsertTime < songPlayer.PlayTicks - 2500000L)
        {
            // Vibration is skipped in the Windows editor.
            if (songPlayer.MissVibrate && Application.platform != RuntimePlatform.WindowsEditor)
            {
                Handheld.Vibrate();
            }
            Knock(songPlayer.PlayTicks);
        }
    }

    /// <summary>
    /// Knock the specified knockTime.
    /// </summary>
    /// <param name="knockTime">Knock time.</param>
    public bool Knock(long knockTime)
    {
        // When note.Knock rejects the time, nothing changes here and the note's current Knocked
        // state is returned.
        if (!note.Knock(knockTime))
        {
            return note.Knocked;
        }

        knock = true;

        noteAnimator.Play(songPlayer.GetJudgeGradeAnimStateName(note.KnockGrade));
        songPlayer.judgeMessageScript.Play(note.KnockGrade);

        noteRenderer.sprite = noteFaceSprite;
        noteInvRenderer.sprite = noteFaceShadowSprite;

        float delayTime = 0.1f;
        // Grades below 4 count as hits and stay on screen for 1 s. Grade 4 and above is a miss,
        // recycled after 0.1 s.
        if (note.KnockGrade < 4)
        {
            trans.localScale = Vector3.one;
            trans.position = new Vector3(trans.position.x, songPlayer.DeadLine, trans.position.z);
            songPlayer.comboScript.AddOne();
            delayTime = 1;
        }
        else
        {
            miss = true;
            songPlayer.comboScript.BreakCombo();
        }

        StartCoroutine(Recycle(delayTime));

        // This runs after knock and miss are set, so the Enhance and Standard modes can fire on
        // this knock.
        playByMode(note.KnockTime, songPlayer.PlayTicks, note.InsertTime);

        return note.Knocked;
    }

    /// <summary>
    /// Recycle the specified time.
    /// </summary>
    /// <param name="time">Time.</param>
    System.Collections.IEnumerator Recycle(float time)
    {
        yield return new WaitForSeconds(time);
        // The note goes back to the factory before it is deactivated, which also stops its Update.
        noteFactory.RecycleNote(this);
        gameObject.SetActive(false);
    }

    // Trigger key sound when reach insertTime.
    bool PlayMode0(long knockTime, long playTime, long insertTime)
    {
        if (!played)
        {
            if (insertTime < playTime + JudgeGrade.ScriptDelay)
            {
                note.Play();
                return played = true;
            }
        }
        return false;
    }

    // Trigger key sound on knock or when reach insertTime.
    bool PlayMode1(long knockTime, long playTime, long insertTime)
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

    // Trigger key sound on a hit knock when reach insertTime or when knocked after it.
    bool PlayMode2(long knockTime, long playTime, long insertTime)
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

    // Trigger key sound purely on knock.
    bool PlayMode3(long knockTime, long playTime, long insertTime)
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
