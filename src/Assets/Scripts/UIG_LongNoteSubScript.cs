/*
 * Draws and times one segment of a long note: as play time passes the segment's insert time it
 * shrinks and slides a loop transform, shows a check-point marker when the segment is knocked or
 * lost, fires a hit sound through a delegate, and returns itself to the note factory after a
 * recycle time. The factory sets longNoteSub, isFirst, isLast, longNoteDisappearTime and the
 * height before calling Reset. Start picks the hit-sound delegate that Update and Knock then call.
 */
using UnityEngine;
using BMSLib;

public class UIG_LongNoteSubScript : MonoBehaviour, INoteEntityScript
{
	/// <summary>
	/// Filled lazily by Trans, so the factory can parent this object before Reset has run.
	/// </summary>
	Transform trans;
	internal Transform Trans {
		get {
			if (trans == null) {
				trans = transform;
			}

			return trans;
		}
	}

	public Transform longNoteLoopTrans;

	public Transform checkPointEffectTrans;
	public Animator checkPointAnimator;
	Transform checkPointTrans;
	/// <summary>
	/// Cached lazily from the animator. While knocked, the marker is detached from this object;
	/// Recycle parents it back.
	/// </summary>
	internal Transform CheckPointTrans {
		get {
			if (checkPointTrans == null) {
				checkPointTrans = checkPointAnimator.transform;
			}

			return checkPointTrans;
		}
	}

	internal LongNoteSub longNoteSub;

	UIG_SongPlayer songPlayer;
	UIG_NoteFactory noteFactory;

	float startX;
	float moveX;

	float subHeight;

	/// <summary>
	/// played means the hit sound has fired. knocking stays true while this segment tracks a held
	/// note. lost lets Knock proceed even when the segment's own Knock fails.
	/// </summary>
	bool played;
	bool knocking;
	bool lost;
	PlayModeJudge playByMode;

	internal bool isFirst;
	internal bool isLast;
	internal long longNoteDisappearTime;

	long subRecycleTime;
	/// <summary>
	/// How long after a knock the object stays alive. Reset sets 670000 and Lost raises it to
	/// 5000000.
	/// </summary>
	long effectElapsedTime;

	void Start () {
		// Enhance and Standard use the same timing test and differ only in volume.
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

	bool PlayHitEffectAuto (long knockTime, long playTime, long insertTime) {
		float volume = 0.3f;

		// Auto needs no knock: it fires once when play time plus the script delay passes the
		// insert time.
		if (!played && insertTime < playTime + JudgeGrade.ScriptDelay) {
			songPlayer.PlayLongNoteSubHitEffectSound (volume);
			return played = true;
		}

		return false;
	}

	bool PlayHitEffectEnhance (long knockTime, long playTime, long insertTime) {
		float volume = 0.55f;

		if (longNoteSub.Knocked && !played) {
			// After a real knock, it fires once when play time plus the delay reaches the insert
			// time, or when the knock came after it.
			if (insertTime < playTime + JudgeGrade.ScriptDelay || insertTime < knockTime) {
				songPlayer.PlayLongNoteSubHitEffectSound (volume);
				return played = true;
			}
		}

		return false;
	}

	bool PlayHitEffectStandard (long knockTime, long playTime, long insertTime) {
		float volume = 0.3f;

		if (longNoteSub.Knocked && !played) {
			if (insertTime < playTime + JudgeGrade.ScriptDelay || insertTime < knockTime) {
				songPlayer.PlayLongNoteSubHitEffectSound (volume);
				return played = true;
			}
		}

		return false;
	}

	bool DoNotPlayHitEffect (long knockTime, long playTime, long insertTime) {
		return false;
	}

	internal void Reset () {
		// Only the first Reset resolves the player and factory from the segment, so longNoteSub
		// must be set before any Reset.
		if (songPlayer == null) {
			songPlayer = longNoteSub.bmsPlayer as UIG_SongPlayer;
			noteFactory = songPlayer.noteFactory;
			trans = transform;
		}

		startX = songPlayer.TrackX [longNoteSub.Track];
		// Horizontal travel from the start track to the end track; Update slides the loop by a
		// share of it.
		moveX = songPlayer.TrackX [longNoteSub.EndTrack] - songPlayer.TrackX [longNoteSub.Track];

		knocking = true;
		lost = false;
		played = false;

		CheckPointTrans.localPosition = Vector3.zero;
		checkPointAnimator.gameObject.SetActive (!isFirst);

		// Starts at the segment's end plus the disappear delay; Knock may push it later.
		subRecycleTime = longNoteSub.EndTime + longNoteDisappearTime;
		effectElapsedTime = 670000L;

		longNoteLoopTrans.gameObject.SetActive (true);
	}

	void Update () {
		if (longNoteSub == null) {
			return;
		}

		playByMode (longNoteSub.KnockTime, songPlayer.PlayTicks, longNoteSub.InsertTime);

		if (longNoteSub.LongNoteKnocking && knocking) {
			// If no knock placed a non-first marker, it is detached and parked at y -1000 once
			// play passes the insert time.
			if (!isFirst && longNoteSub.InsertTime < longNoteSub.bmsPlayer.PlayTicks && CheckPointTrans.parent != null) {
				CheckPointTrans.parent = null;
				CheckPointTrans.position = new Vector3 (startX, -1000f, 0f);
			}

			if (longNoteSub.InsertTime < longNoteSub.bmsPlayer.PlayTicks) {
				// Share of the segment used up. For example, insert 1000, elapsed 400 and play
				// 1100 give 0.25, so the loop moves a quarter of the way and keeps 0.75 of its
				// height.
				var scaleY = (float)(longNoteSub.bmsPlayer.PlayTicks - longNoteSub.InsertTime) / longNoteSub.ElapsedTime;

				longNoteLoopTrans.localPosition = new Vector3 (moveX * scaleY / 10000f, subHeight * scaleY / 100f, 0f);
				longNoteLoopTrans.localScale = new Vector3 (0.0075f, subHeight * (1f - scaleY), 1f);

				if (longNoteSub.EndTime < longNoteSub.bmsPlayer.PlayTicks) {
					longNoteLoopTrans.gameObject.SetActive (false);
					knocking = false;
				}
			}
		}

		if (subRecycleTime < songPlayer.PlayTicks) {
			Recycle ();
		}
	}

	public bool Knock (long knockTime) {
		if ((longNoteSub.Knock (knockTime) || lost) && knocking) {
			knocking = true;

			playByMode (longNoteSub.KnockTime, songPlayer.PlayTicks, longNoteSub.InsertTime);

			if (!isFirst) {
				CheckPointTrans.parent = null;
				CheckPointTrans.position = new Vector3 (startX, songPlayer.DeadLine, 0f);

				var refresh = songPlayer.PlayTicks + effectElapsedTime;
				// Keeps the object until the later of the end time and now plus the effect time.
				// For example, now 100000 and end 500000 give 770000.
				subRecycleTime = refresh < longNoteSub.EndTime ? longNoteSub.EndTime : refresh;

				if (longNoteSub.KnockGrade < 3) {
					checkPointAnimator.Play ("Play State");
					songPlayer.judgeLineScript.Play ();
				}
			}
		}

		return longNoteSub.Knocked;
	}

	public void Lost (long lostTime) {
		// Only the first loss while tracking counts. It then calls Knock at the end time, which
		// goes through because lost is set.
		if (longNoteSub.Lost (lostTime) && knocking) {
			lost = true;

			effectElapsedTime = 5000000L;
			checkPointAnimator.Play ("Lost State");

			Knock (longNoteSub.EndTime);
		}
	}

	internal void SetSubHeight (float subHeight) {
		this.subHeight = subHeight;
	}

	internal void Recycle () {
		// Returns early so the same object is not added to the factory cache twice.
		if (!gameObject.activeSelf) {
			return;
		}

		CheckPointTrans.parent = trans;

		knocking = false;

		noteFactory.RecycleLongNoteSub (this);
		gameObject.SetActive (false);
	}

	bool PlayMode0 (long knockTime, long playTime, long insertTime) {
		if (!played && insertTime < playTime + JudgeGrade.ScriptDelay) {
			longNoteSub.Play ();
			return played = true;
		}

		return false;
	}

	bool PlayMode2 (long knockTime, long playTime, long insertTime) {
		if (longNoteSub.Knocked && !isFirst && !played) {
			if (insertTime < playTime + JudgeGrade.ScriptDelay || insertTime < knockTime) {
				longNoteSub.Play ();
				return played = true;
			}
		}

		return false;
	}
}
