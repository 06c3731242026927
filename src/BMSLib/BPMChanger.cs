namespace BMSLib {
	/// <summary>
	/// 变BPM：自 InsertTime 起，BPM 为 Bpm
	/// </summary>
	public class BPMChanger {
		public BPMChanger(long insertTime, float bpm) {
			InsertTime = insertTime;
			Bpm = bpm;
		}

		public long InsertTime { get; private set; }

		public float Bpm { get; private set; }
	}
}
