/*
 * Drives one segment of a long note on screen. The factory assigns longNoteSub, isFirst, isLast
 * and longNoteDisappearTime, then calls Reset, SetSubHeight and SetUidDetail with the stacked
 * detail pieces. Each frame Update runs the chosen hit-sound check. While the segment is being
 * held, Update stretches the loop sprite in step with play progress and hands each fully passed
 * detail piece back to the factory. Knock and Lost, called from outside, move the checkpoint
 * marker to the deadline and switch its animator. Recycle returns any leftover pieces and the
 * segment itself to the factory pools.
 */
using UnityEngine;
using BMSLib;
using System.Collections.Generic;

public class UID_LongNoteSubScript : MonoBehaviour, INoteEntityScript {
	private UID_SongPlayer songPlayer;
	private Transform trans;
	/// <summary>
	/// Caches the transform on first read.
	/// </summary>
	internal Transform Trans {
		get {
			if (trans == null) {
				trans = transform;
			}
			return trans;
		}
	}

	private UID_NoteFactory noteFactory;

	internal LongNoteSub longNoteSub;

	public Transform checkPointEffectTrans;
	public Transform longNoteLoopTrans;

	public Animator checkPointAnimator;
	private Transform checkPointTrans;
	/// <summary>
	/// Caches the animator's transform; the checkpoint is moved between world space and this
	/// object, so this reference outlives those parent changes.
	/// </summary>
	internal Transform CheckPointTrans {
		get {
			if (checkPointTrans == null) {
				checkPointTrans = checkPointAnimator.transform;
			}
			return checkPointTrans;
		}
	}

	/// <summary>
	/// Detail pieces in stacking order, long pieces first and then short ones, as passed to
	/// SetUidDetail; detailIndex walks it from the bottom.
	/// </summary>
	private List<Transform> detailsList = new List<Transform> ();

	private float startX;

	/// <summary>
	/// played keeps the hit sound to at most one per Reset; knocking stays true from Reset until
	/// EndTime passes or Recycle runs; lost is set by Lost and lets Knock take its effect branch.
	/// </summary>
	private bool played = false;
	private bool knocking = false;
	private bool lost = false;

	private PlayModeJudge playByMode;

	internal bool isFirst;
	internal bool isLast;
	internal long longNoteDisappearTime;

	/// <summary>
	/// Play tick after which Update calls Recycle; starts at EndTime + longNoteDisappearTime, and
	/// Knock may push it later.
	/// </summary>
	private long subRecycleTime;

	/// <summary>
	/// Extra ticks the checkpoint effect is kept alive after a knock, added to the current play
	/// tick in Knock.
	/// </summary>
	private long effectElapsedTime;

	private float subHeight;

	private int totalDetails;
	private int removeDetailIndex;

	internal Transform loopParentTrans;

	private float heightScale;

	private int longCount;
	private int shortCount;

	/// <summary>
	/// detailIndex is the next piece to remove, lastDetailProgressRange is the summed progress
	/// share of the pieces already removed, and the arrays hold each piece's progress share and
	/// scaled height.
	/// </summary>
	private int detailIndex;
	private float lastDetailProgressRange;
	private float[] uidDetailProgressRanges;
	private float[] uidDetailHeights;

	// Use this for initialization
	void Start () {
		// Relies on songPlayer, which is only assigned in Reset, so Reset must have run before
		// this object first becomes active.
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
	/// Auto plays the sound once the segment's insert time is within ScriptDelay of now, with no
	/// knock needed.
	/// </summary>
	bool PlayHitEffectAuto (long knockTime, long playTime, long insertTime)
	{
		float effectVolume = 0.30f;
		if (!played && insertTime < playTime + JudgeGrade.ScriptDelay) {
			songPlayer.PlayLongNoteSubHitEffectSound (effectVolume);
			return played = true;
		}
		return false;
	}

	bool PlayHitEffectEnhance(long knockTime, long playTime, long insertTime)
	{
		float effectVolume = 0.55f;
		// Enhance and Standard use the same test and differ only in volume; they need a knock,
		// then fire once the insert time is near play time or earlier than the knock time.
		if (longNoteSub.Knocked && !played) 
		{
			if (insertTime < playTime + JudgeGrade.ScriptDelay || insertTime < knockTime) {
				songPlayer.PlayLongNoteSubHitEffectSound (effectVolume);
				return played = true;
			}
		}
		return false;
	}

	bool PlayHitEffectStandard(long knockTime, long playTime, long insertTime)
	{
		float effectVolume = 0.30f;
		if (longNoteSub.Knocked && !played) 
		{
			if (insertTime < playTime + JudgeGrade.ScriptDelay || insertTime < knockTime) {
				songPlayer.PlayLongNoteSubHitEffectSound (effectVolume);
				return played = true;
			}
		}
		return false;
	}

	bool DoNotPlayHitEffect (long knockTime, long playTime, long insertTime)
	{
		return false;
	}

	/// <summary>
	/// The first call pulls the player and factory from the long note's player; later calls reuse
	/// them. The flags reset here so a pooled segment starts clean.
	/// </summary>
	public void Reset () {
		if (songPlayer == null) {
			songPlayer = (UID_SongPlayer)longNoteSub.bmsPlayer;
			noteFactory = songPlayer.noteFactory;
			trans = transform;
		}

		startX = songPlayer.TrackX [longNoteSub.Track];

		knocking = true;
		lost = false;
		played = false;
		CheckPointTrans.localPosition = Vector3.zero;
		// The first segment of a long note never shows a checkpoint.
		checkPointAnimator.gameObject.SetActive (!isFirst);

		subRecycleTime = longNoteSub.EndTime + longNoteDisappearTime;

		if (loopParentTrans == null) {
			loopParentTrans = longNoteLoopTrans.parent;
		}
		effectElapsedTime = 6000000;
		loopParentTrans.gameObject.SetActive (true);

		Vector3 checkEffectScale = checkPointEffectTrans.localScale;
		checkEffectScale.x *= songPlayer.UIDFlipByTrackAndNumber (longNoteSub.Track);
		// Random.Range with ints excludes the maximum, so this yields -1 or 0 and flips the effect
		// vertically half the time.
		checkEffectScale.y *= UnityEngine.Random.Range(-1, 1) == 0 ? 1 : -1;
		checkPointEffectTrans.localScale = checkEffectScale;
		// The loop starts at zero height and Update grows it.
		longNoteLoopTrans.localScale = new Vector3(1.6f, 0f, 1f);
	}

	// Update is called once per frame
	void Update () {
		if (longNoteSub == null) {
			return;
		}

		// The return value is not used; the delegate guards itself with played.
		playByMode(longNoteSub.KnockTime, longNoteSub.bmsPlayer.PlayTicks, longNoteSub.InsertTime);

		if (longNoteSub.LongNoteKnocking && knocking) {
			// Non-first segment whose start has passed: the checkpoint is detached and parked at y
			// -1000 on its track until Knock moves it to the deadline.
			if (!isFirst && longNoteSub.InsertTime < longNoteSub.bmsPlayer.PlayTicks) {
				if (CheckPointTrans.parent != null) {
					CheckPointTrans.parent = null;
					CheckPointTrans.position = new Vector3 (startX, -1000f, 0);
				}
			}

			if (longNoteSub.InsertTime < longNoteSub.bmsPlayer.PlayTicks) {
				// With subHeight 1000 the shares are 0.4516, 0.4516 and 0.0968; at progress 0.5
				// piece 0 gives 0.5/0.4516 ≥ 1 and is removed, leaving lastDetailProgressRange at
				// 0.4516. At most one piece is removed per frame here; Recycle removes the rest.
				float progress = (float)(longNoteSub.bmsPlayer.PlayTicks - longNoteSub.InsertTime) / longNoteSub.ElapsedTime;
				longNoteLoopTrans.localScale = new Vector3(1.6f, 30f + subHeight * progress, 1f);
				if (detailIndex < detailsList.Count) {
					float detailLocalProgress = (progress - lastDetailProgressRange) / uidDetailProgressRanges[detailIndex];
					if (detailLocalProgress >= 1.0f) {
						detailsList [detailIndex].gameObject.SetActive (false);
						// Dividing by heightScale gives back 420 or 90, which
						// RecycleLongNoteDetail uses to choose the long or short cache.
						noteFactory.RecycleLongNoteDetail (detailsList [detailIndex], uidDetailHeights[detailIndex]/heightScale);
						lastDetailProgressRange += uidDetailProgressRanges [detailIndex++];
					}
				} 

				// Past EndTime the loop is hidden, and clearing knocking stops further growth.
				if (longNoteSub.EndTime < longNoteSub.bmsPlayer.PlayTicks) {
					loopParentTrans.gameObject.SetActive (false);
					knocking = false;
				} 
			}
		}

		if (subRecycleTime < longNoteSub.bmsPlayer.PlayTicks) {
			Recycle ();
		}
	}

	public bool Knock (long knockTime)
	{
		// longNoteSub.Knock is always evaluated first. The method returns early when the knock is
		// rejected and the segment was not lost, or when the segment has stopped knocking.
		if ((!longNoteSub.Knock (knockTime) && !lost) || !knocking) {
			return longNoteSub.Knocked;
		} else {
			knocking = true;
			playByMode(longNoteSub.KnockTime, longNoteSub.bmsPlayer.PlayTicks, longNoteSub.InsertTime);

			if (!isFirst) {
				CheckPointTrans.parent = null;
				// Detached into world space at the deadline on this segment's track.
				CheckPointTrans.position = new Vector3 (startX, songPlayer.DeadLine, 0f);
				checkPointAnimator.SetBool ("play", true);
				long checkEffectTime = longNoteSub.bmsPlayer.PlayTicks + effectElapsedTime;
				// The recycle time is never earlier than EndTime; with the play tick at 1000 and
				// the effect time at 6000000, it becomes 6001000 unless EndTime is later.
				subRecycleTime = checkEffectTime < longNoteSub.EndTime ? longNoteSub.EndTime : checkEffectTime;
			} 
		}
		return longNoteSub.Knocked;
	}

	public void Lost (long lostTime)
	{
		// Ignored if the segment rejects the loss or has already stopped knocking.
		if (!longNoteSub.Lost (lostTime) || !knocking) {
			return;
		} 
		lost = true;
		effectElapsedTime = 6000000;
		// Knocking at EndTime with lost set goes through Knock's effect branch to place the
		// checkpoint; the animator is then switched to its lost state.
		Knock (longNoteSub.EndTime);
		checkPointAnimator.SetBool ("play", false);
		checkPointAnimator.SetBool ("lost", true);
	}

	public void Recycle ()
	{
		// Recycle deactivates the object at the end, so a repeated call returns here.
		if (!gameObject.activeSelf) {
			return;
		}

		// Reparents the checkpoint so it travels back into the pool with the segment.
		CheckPointTrans.parent = Trans;
		knocking = false;
		if (!isFirst) {
			checkPointAnimator.SetBool ("play", false);
		}
		if (lost) {
			checkPointAnimator.SetBool ("lost", false);
		}
		while (detailIndex < detailsList.Count) {
			detailsList [detailIndex].gameObject.SetActive(false);
			noteFactory.RecycleLongNoteDetail(detailsList [detailIndex], uidDetailHeights[detailIndex]/heightScale);
			detailIndex++;
		}
		detailIndex = 0;
		lastDetailProgressRange = 0f;
		noteFactory.RecycleLongNoteSub (this);
		gameObject.SetActive (false);
	}

	internal void SetSubHeight (float subHeight)
	{
		this.subHeight = subHeight;
	}

	/// <summary>
	/// SetSubHeight must come first, since each share divides by subHeight. The list must hold
	/// longCount long pieces followed by shortCount short ones, matching the array order.
	/// </summary>
	internal void SetUidDetail (float heightScale, int longCount, int shortCount, List<Transform> detailTransList)
	{
		this.heightScale = heightScale;
		detailsList = detailTransList;

		detailIndex = 0;
		lastDetailProgressRange = 0f;
		uidDetailProgressRanges = new float[longCount + shortCount];
		uidDetailHeights = new float[longCount + shortCount];
		for (int i = 0; i < uidDetailProgressRanges.Length; i++) {
			if (longCount > 0) {
				longCount--;
				uidDetailHeights[i] = 420f * heightScale;
				uidDetailProgressRanges [i] = uidDetailHeights[i] / subHeight;
			} else if (shortCount > 0) {
				shortCount--;
				uidDetailHeights[i] = 90f * heightScale;
				uidDetailProgressRanges [i] = uidDetailHeights[i] / subHeight;
			}
		}
	}

	private bool PlayMode0(long knockTime, long playTime, long insertTime)
	{
		if (!played && insertTime < playTime + JudgeGrade.ScriptDelay) {
			longNoteSub.Play ();
			return played = true;
		}
		return false;
	}

	private bool PlayMode2(long knockTime, long playTime, long insertTime)
	{
		if (longNoteSub.Knocked && !isFirst && !played) 
		{
			if (insertTime < playTime + JudgeGrade.ScriptDelay || insertTime < knockTime) {
				longNoteSub.Play ();
				return played = true;
			}
		}
		return false;
	}
}
