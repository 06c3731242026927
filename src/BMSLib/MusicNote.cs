/*
 * Background sound note. Knock only stores the time and plays the sample, with no grading and no
 * judge count, and it never sets Knocked, so every call plays again.
 */
using System;

namespace BMSLib {
	public class MusicNote : NoteEntity {
	
		public MusicNote(long insertTime, int track, string wavId, IBMSPlayer bmsPlayer) : base(insertTime, track, wavId, bmsPlayer) {
			Type = NoteType.MusicNote;
		}

		public void CreateSoundPlayer() {
		}

		public override bool Knock(long knockTime) {
			KnockTime = knockTime;
			
			Play();

			return true;
		}

		internal bool IsFinish(long playTicks) {
			return false;
		}

		public override void Play() {
			bmsPlayer.PlayWAVById(WAVId);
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
