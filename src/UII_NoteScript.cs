/*
 * Runs one pooled tap note. It scrolls the note by the song player's distance for its insert time,
 * judges it when it is knocked or passes too late, and returns it to the factory after a delay.
 * Start picks a hit-sound callback from the player's setting; Update calls it every frame, and
 * Knock calls it again right after judging. EnterNote calls Reset right after activating the
 * object, which fills songPlayer before Start reads it.
 */
using UnityEngine;
using System.Collections;
using BMSLib;

public class UII_NoteScript : MonoBehaviour, INoteEntityScript {
	
	public Animator noteAnimator;
	public SpriteRenderer noteRenderer;
	public SpriteRenderer noteRendererInv;

	private Transform trans;
	internal Note note;
	private UII_SongPlayer songPlayer;
	private UII_NoteFactory noteFactory;
	
	private PlayModeJudge playByMode;
	/// <summary>
	/// These flags are cleared in Reset, so each reuse starts unjudged.
	/// </summary>
	private bool knock;
	private bool miss;
	private bool played;

	private void Start ()
	{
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
	/// Plays at volume 0.3 once the insert time falls before PlayTicks plus ScriptDelay, whether or
	/// not the note was hit.
	/// </summary>
	private bool PlayHitEffectAuto (long knockTime, long playTime, long insertTime)
	{
		float volume = 0.3f;
		if (!played && insertTime < playTime + JudgeGrade.ScriptDelay) {
			songPlayer.PlayNoteHitEffectSound (volume);
			return played = true;
		}
		return false;
	}

	/// <summary>
	/// Matches Standard except for the louder volume; it plays only for a hit that was not a miss.
	/// </summary>
	private bool PlayHitEffectEnhance (long knockTime, long playTime, long insertTime)
	{
		float volume = 0.55f;
		if (knock && !miss && !played) {
			songPlayer.PlayNoteHitEffectSound (volume);
			return played = true;
		}
		return false;
	}

	private bool PlayHitEffectStandard (long knockTime, long playTime, long insertTime)
	{
		float volume = 0.3f;
		if (knock && !miss && !played) {
			songPlayer.PlayNoteHitEffectSound (volume);
			return played = true;
		}
		return false;
	}

	private bool DoNotPlayHitEffect (long knockTime, long playTime, long insertTime)
	{
		return false;
	}

	public void Reset(){
		// songPlayer is null only on an object's first use, so the player, factory and transform
		// are looked up once for each pooled object.
		if (songPlayer == null) {
			songPlayer = note.bmsPlayer as UII_SongPlayer;
			noteFactory = songPlayer.noteFactory;
			trans = base.transform;
		}
		miss = false;
		knock = false;
		played = false;
		noteRenderer.color = Color.white;
		noteRendererInv.color = new Color (1, 1, 1, 0.2f);
		this.trans.position = new Vector3(songPlayer.TrackX[note.Track], songPlayer.GetDistance(note.InsertTime), 0f);
	}

	private void Update ()
	{
		if (note == null)
			return;

		// Called every frame; the flag it sets keeps the sound to a single play.
		playByMode (note.KnockTime, songPlayer.PlayTicks, note.InsertTime);
		
		// A hit note stays on DeadLine until Recycle hides it.
		if (knock && !miss) {
			this.trans.position = new Vector3(this.trans.position.x, songPlayer.DeadLine, this.trans.position.z);
			return;
		}

		if (!knock)
		{
			this.trans.position = new Vector3(this.trans.position.x, songPlayer.GetDistance(note.InsertTime), 0f);
		}
		// An unhit note past insert time plus ScriptDelay is pinned and hidden but not judged yet.
		if (note.InsertTime + JudgeGrade.ScriptDelay < songPlayer.PlayTicks && !knock) {
			this.trans.position = new Vector3(this.trans.position.x, songPlayer.DeadLine, this.trans.position.z);
			noteRenderer.color = Color.clear;
			noteRendererInv.color = Color.clear;
		}
		// An unhit note more than 2,500,000 ticks late is judged here at the current time, with a
		// vibration except in the Windows editor.
		if (!knock && note.InsertTime < songPlayer.PlayTicks - 2500000L)
		{
			if (songPlayer.MissVibrate && Application.platform != RuntimePlatform.WindowsEditor) {
				Handheld.Vibrate();
			}
			this.Knock(songPlayer.PlayTicks);
		}
	}
	
	/// <summary>
	/// If note.Knock refuses, no state changes. Otherwise grades below 4 add to the combo and
	/// recycle after 0.6 s, while higher grades are misses that break the combo and recycle after
	/// 0.1 s.
	/// </summary>
	public bool Knock(long knockTime){
		if (note.Knock(knockTime) == false) {
			return note.Knocked;
		}
		this.knock = true;
		this.noteAnimator.Play(songPlayer.GetJudgeGradeAnimStateName(note.KnockGrade) + (Random.Range(0, 2) == 0 ? " Mirror" : string.Empty));
		songPlayer.judgeMessageScript.Play(note.KnockGrade);
		this.noteRenderer.color = Color.clear;
		this.noteRendererInv.color = Color.clear;
		float time = 0.1f;
		if (note.KnockGrade < 4) {
			this.trans.position = new Vector3(this.trans.position.x, songPlayer.DeadLine, this.trans.position.z);
			songPlayer.comboScript.AddOne();
			time = 0.6f;
		} else {
			miss = true;
			songPlayer.comboScript.BreakCombo();
		}
		StartCoroutine(Recycle(time));
		// Calling the callback again here lets Standard and Enhance play on the same frame as the
		// hit.
		playByMode (note.KnockTime, songPlayer.PlayTicks, note.InsertTime);
		return note.Knocked;
	}
	private System.Collections.IEnumerator Recycle (float time)
	{
		yield return new WaitForSeconds (time);
		this.noteFactory.RecycleNote (this);
		this.gameObject.SetActive (false);
	}
	
	private bool PlayMode0 (long knockTime, long playTime, long insertTime)
	{
		if (!played && insertTime < playTime + JudgeGrade.ScriptDelay) {
			note.Play ();
			return played = true;
		}
		return false;
	}
	
	private bool PlayMode1 (long knockTime, long playTime, long insertTime)
	{
		if (!played) {
			if (note.Knocked || insertTime < playTime + JudgeGrade.ScriptDelay) {
				note.Play ();
				return played = true;
			}
		}
		return false;
	}
	
	private bool PlayMode2 (long knockTime, long playTime, long insertTime)
	{
		if (knock && !miss && !played) {
			if (insertTime < playTime + JudgeGrade.ScriptDelay || insertTime < knockTime) {
				note.Play ();
				return played = true;
			}
		}
		return false;
	}
	
	private bool PlayMode3 (long knockTime, long playTime, long insertTime)
	{
		if (knock && !miss && !played) {
			note.Play ();
			return played = true;
		}
		return false;
	}

	public void Lost(long lostTime){

	}

	public void LiftUp ()
	{
	}
}
