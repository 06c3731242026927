namespace BMSLib {
	/// <summary>
	/// 变速：自 InsertTime 起，流速为默认流速乘以 Changer
	/// </summary>
	public class SpeedChanger {
		/// <summary>
		/// Example: Changer 2 doubles the default flow speed from InsertTime on, and 0.5 halves it.
		/// </summary>
		public SpeedChanger(long insertTime, float changer) {
			InsertTime = insertTime;
			Changer = changer;
		}

		public long InsertTime { get; private set; }

		public float Changer { get; private set; }
	}
}
