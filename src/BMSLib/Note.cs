/*
 * Player-hit note that adds 1 to the judge total. Knock grades the offset from InsertTime, for
 * example 1030 - 1000 = 30, and a negative grade leaves the note unknocked so a later knock can
 * still count.
 */
using System;

namespace BMSLib {
	public class Note : NoteEntity {
	
		public Note(long insertTime, int track, string wavId, IBMSPlayer bmsPlayer) : base(insertTime, track, wavId, bmsPlayer) {
			Type = NoteType.Note;
			JudgeGrade.AddTotalCount(1);
		}

		public override bool Knock(long knockTime) {
			if (Knocked) {
				return false;
			}

			KnockTime = knockTime;
			KnockGrade = JudgeGrade.GetJudgeGrade(knockTime - InsertTime);

			if (KnockGrade >= 0) {
				Knocked = true;
				return Knocked;
			}

			return Knocked;
		}

		public override void Play() {
			bmsPlayer.PlayWAVById(WAVId);
		}

		public bool IsFinish(long playTicks) {
			return false;
		}

		public void Pause() {
		}

		public void Resume() {
		}

		public void Stop() {
		}

		public void Dispose() {
		}
		
	}
}
