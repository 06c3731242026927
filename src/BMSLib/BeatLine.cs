/*
 * A bar line that is built already knocked, so it never takes a judgement: Knock always reports
 * true and Play makes no sound.
 */
namespace BMSLib {
	/// <summary>
	/// 小节线：只显示，不判定。构造时即为已击打，使其不占用轨道上的触摸
	/// </summary>
	public class BeatLine : NoteEntity {
		public BeatLine(long insertTime, int track, string wavId, long endTime, IBMSPlayer bmsPlayer) :
			base(insertTime, track, wavId, bmsPlayer) {

			Type = NoteType.BeatLine;
			EndTime = endTime;
			Knocked = true;
		}

		public long EndTime { get; set; }

		public override bool Knock(long knockTime) {
			return true;
		}

		public override void Play() {
		}
	}
}
