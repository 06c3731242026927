/*
 * Records one segment of a long note, tied to its parent LongNote. It exposes the parent's track,
 * grade, end time and knocking state, and writes the parent's move counters through. Its combo
 * weight is added to the JudgeGrade total when it is built, and it is settled once, by either
 * Knock or Lost.
 */
using System;

namespace BMSLib {
	public class LongNoteSub : NoteEntity {
		private LongNote longNote;

		public LongNoteSub(long insertTime, int track, string wavId, long endTime, int endTrack, LongNote longNote) :
			base(insertTime, track, wavId, longNote.bmsPlayer) {

			Type = NoteType.LongNoteSub;
			EndTime = endTime;
			EndTrack = endTrack;
			ElapsedTime = endTime - insertTime;
			MoveTrack = endTrack - track;
			// A segment that stays in its lane weighs 1 and one that changes lane weighs 4. For
			// example, track 3 ending on track 5 gives MoveTrack 2 and Combo 4.
			Combo = MoveTrack == 0 ? 1 : 4;
			this.longNote = longNote;

			JudgeGrade.AddTotalCount(Combo);
		}

		public int LongNoteTrack {
			get { return longNote.Track; }
		}

		public int LongNoteKnockGrade {
			get { return longNote.KnockGrade; }
		}

		public long EndTime {
			get;
			private set;
		}

		public long LongNoteEndTime {
			get { return longNote.EndTime; }
		}

		public int EndTrack {
			get;
			private set;
		}

		public long ElapsedTime {
			get;
			private set;
		}

		public int Combo {
			get;
			private set;
		}

		public int MoveTrack {
			get;
			private set;
		}

		public int LongNoteMoveTrack {
			get { return longNote.MoveTrack; }
			set { longNote.MoveTrack = value; }
		}

		public int LongNoteMoveCount {
			get { return longNote.MoveCount; }
			set { longNote.MoveCount = value; }
		}

		public bool LongNoteKnocking {
			get { return longNote.Knocking; }
		}

		/// <summary>
		/// KnockGrade is fixed at 1 with no timing check, so the first call marks the segment
		/// knocked and returns true, and later calls return false.
		/// </summary>
		public override bool Knock(long knockTime) {
			if (Knocked) {
				return false;
			}

			KnockTime = knockTime;
			KnockGrade = 1;

			if (KnockGrade >= 0) {
				Knocked = true;
				return Knocked;
			}

			return Knocked;
		}

		public bool Lost(long lostTime) {
			if (Knocked) {
				return false;
			}

			// Settles an unknocked segment with grade 4 at lostTime; once knocked it returns false
			// and changes nothing.
			KnockTime = lostTime;
			KnockGrade = 4;
			Knocked = true;

			return Knocked;
		}

		public override void Play() {
			bmsPlayer.PlayWAVById(WAVId);
		}

		internal bool IsFinish(long playTicks) {
			return false;
		}

		public void Pause() {
		}

		public void Resume() {
		}

		public void Stop() {
		}

		private bool disposed = false;
		public bool Dispose() {
			if (disposed) {
				return false;
			}

			disposed = true;
			return disposed;
		}
	}
}
