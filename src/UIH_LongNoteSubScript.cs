/*
 * Drives one pooled segment of a long note: the note factory fills it with detail pieces and calls
 * Reset, then each frame it offers the hit sound through a delegate chosen in Start and returns
 * itself to the factory once its recycle time has passed. Knock and Lost pass judgement on to the
 * BMSLib sub-note, hide the check point, move the detail pieces onto the mask layer and may push
 * the recycle time out. Reset must run before Start, SetLongDetail or SetShortDetail, because it
 * assigns the player and creates the detail lists.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using BMSLib;

public class UIH_LongNoteSubScript : MonoBehaviour,INoteEntityScript
{
	Transform trans;
	internal Transform Trans
	{
		get{
			if (trans == null) {
				trans = transform;
			}
			return trans;
		}
	}
	public Transform detailParentTrans;
	public Transform checkPointTrans;
	internal LongNoteSub longNoteSub;
	UIH_SongPlayer songPlayer;
	UIH_NoteFactory noteFactory;
	List<Transform> longDetailTransList;
	List<Transform> shortDetailTransList;
	internal int maskLayer;
	bool played;
	bool knocking;
	bool lost;
	PlayModeJudge playByMode;
	/// <summary>
	/// Picks the hit-sound strategy from the player's setting; it reads songPlayer, which Reset
	/// assigns before the factory activates the object.
	/// </summary>
	private void Start()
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
	/// Plays without waiting for a knock, as soon as the insert time comes within ScriptDelay of
	/// the play time; played keeps it to once per Reset.
	/// </summary>
	bool PlayHitEffectAuto(long knockTime, long playTime, long insertTime)
	{
		float se_hitVolume = 0.3f;
		if (!played && insertTime < playTime + JudgeGrade.ScriptDelay) {
			songPlayer.PlayLongNoteSubHitEffectSound (se_hitVolume);
			return played = true;
		}
		return false;
	}
	/// <summary>
	/// Waits for a knock, then plays once if the insert time is near the play time or earlier than
	/// the knock time; Standard below differs only in volume.
	/// </summary>
	bool PlayHitEffectEnhance(long knockTime, long playTime, long insertTime)
	{
		float se_hitVolume = 0.55f;
		if (longNoteSub.Knocked) {
			if (!played) {
				if (insertTime < playTime + JudgeGrade.ScriptDelay || insertTime < knockTime) {
					songPlayer.PlayLongNoteSubHitEffectSound (se_hitVolume);
					return played = true;
				}
			}
		}
		return false;
	}
	bool PlayHitEffectStandard(long knockTime, long playTime, long insertTime)
	{
		float se_hitVolume = 0.3f;
		if (longNoteSub.Knocked) {
			if (!played) {
				if (insertTime < playTime + JudgeGrade.ScriptDelay || insertTime < knockTime) {
					songPlayer.PlayLongNoteSubHitEffectSound (se_hitVolume);
					return played = true;
				}
			}
		}
		return false;
	}
	bool DoNotPlayHitEffect(long knockTime, long playTime, long insertTime)
	{
		return false;
	}


	internal bool isFirst;
	internal bool isLast;
	internal long longNoteDisappearTime;
	long subRecycleTime;
	long effectElapsedTime;
	/// <summary>
	/// longNoteSub and longNoteDisappearTime must be set first, because the player is looked up
	/// from the sub-note on first use and the recycle time is EndTime plus the disappear time.
	/// </summary>
	internal void Reset()
	{
		if (songPlayer == null) {
			songPlayer = longNoteSub.bmsPlayer as UIH_SongPlayer;
			noteFactory = songPlayer.noteFactory;
			trans = transform;
		}
		knocking = true;
		lost = false;
		played = false;
		checkPointTrans.gameObject.SetActive (true);
		subRecycleTime = longNoteSub.EndTime + longNoteDisappearTime;
		if (longDetailTransList == null) {
			longDetailTransList = new List<Transform> ();
			shortDetailTransList = new List<Transform> ();
		}
		// Extra lifetime after a knock, in PlayTicks units, used by Knock for every sub except the
		// first; Lost overwrites it.
		effectElapsedTime = 670000L;
	}
	private void Update()
	{
		if (longNoteSub == null) {
			return;
		}
		playByMode (longNoteSub.KnockTime, songPlayer.PlayTicks, longNoteSub.InsertTime);
		if (longNoteSub.LongNoteKnocking) {
			if (knocking) {
				if (longNoteSub.InsertTime < longNoteSub.bmsPlayer.PlayTicks) {
					if (longNoteSub.EndTime < longNoteSub.bmsPlayer.PlayTicks) {
						knocking = false;
					}
				}
			}
		}
		if (subRecycleTime < songPlayer.PlayTicks) {
			Recycle ();
		}
	}
	public bool Knock(long knockTime)
	{
		// The sub-note's Knock always runs first; lost lets a missed sub still run the visual
		// steps below even when that knock is refused.
		if (longNoteSub.Knock(knockTime)|| lost) {
			if (knocking) {
				knocking = true;
				checkPointTrans.gameObject.SetActive (false);
				playByMode (longNoteSub.KnockTime, songPlayer.PlayTicks, longNoteSub.InsertTime);
				for (int i = 0; i < longDetailTransList.Count; i++) {
					longDetailTransList [i].gameObject.layer = maskLayer;
				}
				for (int i = 0; i < shortDetailTransList.Count; i++) {
					shortDetailTransList [i].gameObject.layer = maskLayer;
				}
				// Keeps the piece until the later of its end time and now plus effectElapsedTime:
				// PlayTicks 1000, effectElapsedTime 670000 and EndTime 500000 give 671000.
				if (!isFirst) {
					long effectEnd = songPlayer.PlayTicks + effectElapsedTime;
					subRecycleTime = effectEnd < longNoteSub.EndTime ? longNoteSub.EndTime : effectEnd;
				}
			}
		}
		return longNoteSub.Knocked;
	}
	public void Lost(long lostTime)
	{
		if (longNoteSub.Lost(lostTime)) {
			if (knocking) {
				lost = true;
				// Sets the extra time to what is left before the current recycle moment, so
				// Knock's recompute keeps it: recycle at 5000 and PlayTicks 3000 give 2000, and
				// Knock yields 5000 again unless EndTime is later.
				effectElapsedTime = subRecycleTime - songPlayer.PlayTicks;
				Knock(longNoteSub.EndTime);
			}
		}
	}
	internal void Recycle()
	{
		// A repeat call on an inactive object stops here, so the same pieces are not pooled twice.
		if (!gameObject.activeSelf) {
			return;
		}
		knocking = false;
		// The lists are cleared after handing their pieces back, because the same lists are
		// refilled after the next Reset.
		noteFactory.RecycleLongNoteDetailLong (longDetailTransList);
		longDetailTransList.Clear ();
		noteFactory.RecycleLongNoteDetailShort (shortDetailTransList);
		shortDetailTransList.Clear ();
		noteFactory.RecycleLongNoteSub (this);
		gameObject.SetActive (false);
	}


	internal void SetLongDetail(Transform longNoteLongDetail)
	{
		longDetailTransList.Add (longNoteLongDetail);
	}
	internal void SetShortDetail(Transform longNoteShortDetail)
	{
		shortDetailTransList.Add (longNoteShortDetail);
	}


	/// <summary>
	/// Plays the sub-note itself instead of a sound, with Auto's once-per-Reset timing; PlayMode2
	/// below also needs a knock and skips the first sub.
	/// </summary>
	bool PlayMode0(long knockTime, long playTime,long insertTime)
	{
		if (!played && insertTime < playTime + JudgeGrade.ScriptDelay) {
			longNoteSub.Play ();
			return played = true;
		}
		return false;
	}
	bool PlayMode2(long knockTime, long playTime,long insertTime)
	{
		if (longNoteSub.Knocked) {
			if (!isFirst) {
				if (!played) {
					if (insertTime < playTime + JudgeGrade.ScriptDelay || insertTime < knockTime) {
						longNoteSub.Play ();
						return played = true;
					}
				}
			}
		}
		return false;
	}
}
