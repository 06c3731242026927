/*
 * A hold note. The constructor works out how many hold combos fit between the head and the tail,
 * and adds head, holds and tail to JudgeGrade's total at once, so it has to be built after the
 * round's JudgeGrade.Reset. Each read of Combo hands out one hold combo, RemainingCombo is what
 * the tail still has to give, and Knock judges the head only once.
 */
using System.Collections.Generic;

namespace BMSLib {
	public class LongNote : NoteEntity {
		/// <summary>
		/// 按住连击的间隔：每拍四次（调用方未规定细分，取十六分音符）
		/// </summary>
		private const int ComboPerBeat = 4;

		/// <summary>
		/// 按住连击自击中头部 0.09 秒后开始（与长条脚本的 comboStartTime 一致）
		/// </summary>
		private const long ComboStartDelay = 900000L;

		private readonly int holdCombo;
		private int handedOut;

		public LongNote(long insertTime, int track, string wavId, long endTime, IBMSPlayer bmsPlayer) :
			base(insertTime, track, wavId, bmsPlayer) {

			Type = NoteType.LongNote;
			EndTime = endTime;
			ElapsedTime = endTime - insertTime;
			SubList = new List<LongNoteSub>();

			// If GetBeatTimeL returns 5,000,000 ticks, the interval is 1,250,000 ticks (0.125 s);
			// a 2 s hold gives (20,000,000 − 900,000) / 1,250,000 = 15 after truncation, so 17 is
			// added to the total.
			long intervalTicks = bmsPlayer.GetBeatTimeL(insertTime) / ComboPerBeat;
			ComboInterval = intervalTicks / 10000000f;
			long holdTicks = endTime - insertTime - ComboStartDelay;
			// A zero interval, or a hold no longer than the start delay, gives no hold combos; the
			// head and tail still add 2.
			holdCombo = intervalTicks > 0 && holdTicks > 0 ? (int)(holdTicks / intervalTicks) : 0;

			// 头部 1 + 按住连击 + 尾部 1；子长条的连击由子长条自己计入
			JudgeGrade.AddTotalCount(2 + holdCombo);
		}

		public List<LongNoteSub> SubList { get; private set; }

		public int SubCount {
			get { return SubList.Count; }
		}

		public long EndTime { get; private set; }

		public long ElapsedTime { get; private set; }

		public bool Knocking { get; set; }

		public int MoveTrack { get; set; }

		public int MoveCount { get; set; }

		/// <summary>
		/// 按住连击的间隔（秒）
		/// </summary>
		public float ComboInterval { get; private set; }

		/// <summary>
		/// 每次读取交出一次按住连击，交满后为 0
		/// </summary>
		public int Combo {
			get {
				if (handedOut >= holdCombo) {
					return 0;
				}
				handedOut++;
				return 1;
			}
		}

		/// <summary>
		/// 尚未交出的按住连击，在尾部一次补足
		/// </summary>
		public int RemainingCombo {
			get { return holdCombo - handedOut; }
		}

		public void AddSub(long insertTime, int track, string wavId, long endTime, int endTrack) {
			SubList.Add(new LongNoteSub(insertTime, track, wavId, endTime, endTrack, this));
		}

		public override bool Knock(long knockTime) {
			if (Knocked) {
				return false;
			}

			KnockTime = knockTime;
			KnockGrade = JudgeGrade.GetJudgeGrade(knockTime - InsertTime);

			// An early touch (−1) leaves the note unknocked and can still be followed by a real
			// hit, but KnockTime and KnockGrade keep that early touch until then.
			if (KnockGrade >= 0) {
				Knocked = true;
				return Knocked;
			}

			return Knocked;
		}

		public override void Play() {
			bmsPlayer.PlayWAVById(WAVId);
		}
	}
}
