/*
 * Drives one short note while it is on screen. The note follows the scroll position until it is
 * judged, either through Knock from input or automatically once it is far overdue, and then hands
 * itself back to UIA_NoteFactory after a delay. Reset prepares a pooled instance for a new note,
 * and Start picks once per instance which hit-sound rule the per-frame playByMode delegate
 * applies. The knock, miss and played flags carry state between Update, Knock and those rules.
 */
using UnityEngine;
using System.Collections;
using BMSLib;

/// <summary>
/// UIA方式下Note怪物精灵的控制类
/// </summary>
public class UIA_NoteScript : MonoBehaviour, INoteEntityScript
{
	public SpriteRenderer noteRenderer;
	public SpriteRenderer noteInvRenderer;
	public SpriteRenderer effectLightRenderer;

	public Animator noteAnimator;

	private Transform trans;

	internal BMSLib.Note note;

	private UIA_SongPlayer songPlayer;

	internal UIA_NoteFactory noteFactory;

	// commandlist used to avoid if-else judgement every frame
	// it is replaced by another command when declaretion
	// 执行模式列表 通过更换命令避免每帧的if-else判定
	// 在命令更换时同时定义
	private PlayModeJudge playByMode;

    // these flags are used to update logic by state
    // 这些标志位用于根据状态更新逻辑
    private bool knock, miss, played;

    private void Start()
	{
		// Chosen once in Start from the player's setting, so a pooled note keeps the mode it had
		// when it was first used.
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
    /// Auto plays the sound once song time passes the note's insert time minus ScriptDelay, whether
    /// or not the note was hit.
    /// </summary>
    private bool PlayHitEffectAuto(long knockTime, long playTime, long insertTime)
    {
        const float effectVolume = 0.3f;
        if ((!played) && (insertTime < playTime + JudgeGrade.ScriptDelay)) 
        {
            songPlayer.PlayNoteHitEffectSound(effectVolume);
            return played = true;
        }
        return false;
    }

    /// <summary>
    /// Enhance and Standard sound only for a judged note that was not missed, and they differ only
    /// in volume. played makes each fire at most once per Reset.
    /// </summary>
    private bool PlayHitEffectEnhance(long knockTime, long playTime, long insertTime)
    {
        const float effectVolume = 0.55f;
        if ((knock) && (!miss) && (!played))
        {
            songPlayer.PlayNoteHitEffectSound(effectVolume);
            return played = true;
        }
        return false;
    }

    private bool PlayHitEffectStandard(long knockTime, long playTime, long insertTime)
    {
        const float effectVolume = 0.3f;
        if ((knock) && (!miss) && (!played))
        {
            songPlayer.PlayNoteHitEffectSound(effectVolume);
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
		// songPlayer and the cached transform are looked up on the first Reset only; later notes
		// reuse them.
		if(songPlayer == null)
        {
			songPlayer = note.bmsPlayer as UIA_SongPlayer;
            trans = transform;
		}
		miss = false;
        knock = false;
        played = false;
		noteRenderer.color = Color.white;
		noteInvRenderer.color = new Color(1, 1, 1, 0.35f);
		effectLightRenderer.color = Color.white;
        // Starts on its track at the distance for its insert time.
        trans.position = new Vector3(songPlayer.TrackX[note.Track], songPlayer.GetDistance(note.InsertTime), 0);
	}

	// Update is called once per frame
	void Update()
	{
		if (note == null)
			return;

        // Runs every frame so that Auto fires on time; the judged modes do nothing until knock is
        // set.
        playByMode(note.KnockTime, songPlayer.PlayTicks, note.InsertTime);

        // A hit note is held on the judge line until Recycle takes it away.
        if ((knock)&&(!miss))
        {
            trans.position = new Vector3(trans.position.x, songPlayer.DeadLine, trans.position.z);
            return;
        }

        if (!knock)
        {
            trans.position = new Vector3(trans.position.x, songPlayer.GetDistance(note.InsertTime), 0);
        }

        // Once the note is past its insert time plus ScriptDelay without a knock, it is made
        // invisible while it keeps moving.
        if((note.InsertTime + JudgeGrade.ScriptDelay < songPlayer.PlayTicks) && (!knock))
		{
            //谱面坐标活动
			trans.Translate(0, -Time.deltaTime * -songPlayer.SpeedF *9/10 , 0);
            noteRenderer.color = Color.clear;
            noteInvRenderer.color = Color.clear;
            effectLightRenderer.color = Color.clear;
        }

        // If the note is still unjudged 2,500,000 ticks after its insert time, it is judged at the
        // current time, with an optional vibration outside the Windows editor.
        if ((!knock) && (note.InsertTime < songPlayer.PlayTicks - 2500000L))
        {
            if (songPlayer.MissVibrate && Application.platform != RuntimePlatform.WindowsEditor)
            {
                Handheld.Vibrate();
            }
            Knock(songPlayer.PlayTicks);
        }
	}

    /// <summary>
    /// 敲击或松手(等待松手状态下)
    /// </summary>
    /// <returns>已敲击或敲击失败</returns>
    public bool Knock(long knockTime)
	{
        // If note.Knock rejects this time, nothing changes and the method only reports whether the
        // note was already judged.
        if (!note.Knock(knockTime))
			return note.Knocked;
		knock = true;

		// set judgeGrade sprite on noteAnimator
		noteAnimator.Play(songPlayer.GetJudgeGradeAnimStateName(note.KnockGrade));

        // create a judge message sprite
        songPlayer.judgeMessageScript.Play(note);

		float recycleTime = 0.1f;

		// if judge grade greater than D
		if (note.KnockGrade < 4)
		{
            // Grades 0 to 3 count as hits: the visuals are restored, the note is pinned to the
            // judge line, the combo rises and recycling waits 1 second. Grade 4 or higher marks a
            // miss, breaks the combo and recycles after 0.1 seconds.
            noteRenderer.color = Color.white;
            noteInvRenderer.color = new Color(1, 1, 1, 0.35f);
            effectLightRenderer.color = Color.white;
            trans.position = new Vector3(trans.position.x, songPlayer.DeadLine, trans.position.z);

            // combo add 1
            songPlayer.comboScript.AddOne();
            recycleTime = 1;
        }
        else
        {
			miss = true;
			// combo break
			songPlayer.comboScript.BreakCombo();
        }

		StartCoroutine(Recycle(recycleTime));
        // Calling the hit-sound rule at once lets Enhance and Standard play in the same frame as
        // the hit.
        playByMode(note.KnockTime, songPlayer.PlayTicks, note.InsertTime);
        return note.Knocked;
	}

	private IEnumerator Recycle(float time)
	{
		// WaitForSeconds uses scaled time, so the delay halts while the game is paused with time
		// scale zero.
		yield return new WaitForSeconds(time);
		// The note is pooled first and then deactivated, which also stops its Update.
		noteFactory.RecycleNote(this);
        gameObject.SetActive(false);
    }

	private bool PlayMode0(long knockTime, long playTime, long insertTime)
	{
        if ((!played) && (insertTime < playTime + JudgeGrade.ScriptDelay))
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
        if ((knock) && (!miss) && (!played))
        {
            if ((insertTime < playTime + JudgeGrade.ScriptDelay) || (insertTime < knockTime))
            {
                note.Play();
                return played = true;
            }
        }
        return false;
	}

	private bool PlayMode3(long knockTime, long playTime, long insertTime)
	{
		if ((knock) && (!miss) && (!played))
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
