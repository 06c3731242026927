namespace BMSLib {
	/// <summary>
	/// 判定：按击打偏差（击打时刻 − 音符时刻，单位100ns）给出等级 0 EX、1 Exact、2 Great、3 Right、4 Miss，
	/// 并统计本局各等级次数与总连击数
	/// </summary>
	public static class JudgeGrade {
		public enum Grade {
			EX = 0,
			Excellent = 1,
			Great = 2,
			Pass = 3,
			Miss = 4,
		}

		// 判定窗口（偏差绝对值上限）：调用方未规定宽度，取 30/60/100/150 毫秒这一组简单的值
		public const long ExWindow = 300000L;
		public const long ExactWindow = 600000L;
		public const long GreatWindow = 1000000L;
		public const long RightWindow = 1500000L;

		/// <summary>
		/// 脚本提前量：0，到达判定时刻即开始判定
		/// </summary>
		public static long ScriptDelay {
			get { return 0L; }
		}

		public static int TotalEx { get; private set; }
		public static int TotalExact { get; private set; }
		public static int TotalGreat { get; private set; }
		public static int TotalRight { get; private set; }
		public static int TotalMiss { get; private set; }

		/// <summary>
		/// 本局谱面可得的最大连击数（音符与长条各部分之和）
		/// </summary>
		public static int TotalCombo { get; private set; }

		public static void Reset() {
			TotalEx = TotalExact = TotalGreat = TotalRight = TotalMiss = 0;
			TotalCombo = 0;
		}

		public static void AddTotalCount(int count) {
			TotalCombo += count;
		}

		/// <summary>
		/// 判定并计数：早于 Right 窗口返回 −1（触摸不算，音符仍可击打）；晚于 Right 窗口为 Miss。
		/// EX 只计入 TotalEx，不再计入 TotalExact
		/// </summary>
		public static int GetJudgeGrade(long knockDistance) {
			if (knockDistance < -RightWindow) {
				return -1;
			}
			long distance = knockDistance < 0 ? -knockDistance : knockDistance;
			if (distance <= ExWindow) {
				TotalEx++;
				return 0;
			}
			if (distance <= ExactWindow) {
				TotalExact++;
				return 1;
			}
			if (distance <= GreatWindow) {
				TotalGreat++;
				return 2;
			}
			if (distance <= RightWindow) {
				TotalRight++;
				return 3;
			}
			TotalMiss++;
			return 4;
		}

		/// <summary>
		/// 击打精度分：正中为 1，偏差到 Right 窗口边缘降为 0（不计数）
		/// </summary>
		public static float GetJudgeGradeScore(long knockDistance) {
			long distance = knockDistance < 0 ? -knockDistance : knockDistance;
			return distance >= RightWindow ? 0f : 1f - (float)distance / RightWindow;
		}

		/// <summary>
		/// 评级：同步率（1/100 %）95% 以上 0，90% 以上 1，80% 以上 2，70% 以上 3，其余（含无记录 0）为 4
		/// </summary>
		public static int GetRankGrade(int syncNumber) {
			if (syncNumber >= 9500) {
				return 0;
			}
			if (syncNumber >= 9000) {
				return 1;
			}
			if (syncNumber >= 8000) {
				return 2;
			}
			if (syncNumber >= 7000) {
				return 3;
			}
			return 4;
		}
	}
}
