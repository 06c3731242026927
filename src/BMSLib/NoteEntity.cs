/*
 * Holds the state every chart object shares: start time, lane, sample id, player and hit outcome.
 * Subclasses set Type, implement Knock to judge a hit and implement Play to sound the sample
 * through bmsPlayer. The ToString helpers build tab-separated log lines from that state.
 */
using System.Text;

namespace BMSLib {
	public abstract class NoteEntity {
		public IBMSPlayer bmsPlayer;// 存储实现了IBMSPlayer接口的实例对象，用于播放NoteEntity对应的WAV

		public enum NoteType {
			MusicNote = 0,
			Note = 1,
			LongNote = 2,
			LongNoteSub = 3,
			BeatLine = 4,
		}

		private static int Static_Note_NumberID = 0;// 为每个NoteEntity实例对象分配唯一的识别ID，默认由000号计数
		public int NoteNumberID {
			get;
			private set;
		}

		public NoteType Type {
			get;
			protected set;
		}
		
		public long InsertTime {
			get;
			protected set;
		}

		public int Track {
			get;
			protected set;
		}

		public string WAVId {
			get;
			protected set;
		}

		public bool Knocked {
			get;
			protected set;
		}

		public long KnockTime {
			get;
			protected set;
		}

		public int KnockGrade {
			get;
			protected set;
		}

		public float KnockAccuracy {
			get;
			protected set;
		}

		public NoteEntity() {
			// The parameterised constructor chains here, so IDs follow construction order across
			// all subclasses; the static counter is only ever incremented.
			NoteNumberID = Static_Note_NumberID++;
		}

		public NoteEntity(long insertTime, int track, string wavId, IBMSPlayer bmsPlayer) : this() {
			InsertTime = insertTime;
			Track = track;
			WAVId = wavId;
			this.bmsPlayer = bmsPlayer;
		}

		/// <summary>
		/// Returns whether the note counts as hit at knockTime; each subclass decides the grading
		/// and whether repeat calls are accepted.
		/// </summary>
		public abstract bool Knock(long knockTime);

		public abstract void Play();

		// ToString functions
		public virtual string ToStringMusicNote() {
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append(Type)
			.Append("\tIntsertTime = ").Append(InsertTime)
			.Append("\tWAVId = ").Append(WAVId)
			.Append("\tKnockTime = ").Append(KnockTime);
			return stringBuilder.ToString();
		}

		public virtual string ToStringKnock() {
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append("Knock\t").Append(Type)
			.Append("\tIntsertTime = ").Append(InsertTime)
			.Append("\tTrack = ").Append(Track)
			.Append("\tWAVId = ").Append(WAVId)
			.Append("\tKnockTime = ").Append(KnockTime);
			return stringBuilder.ToString();
		}

		public virtual string ToStringMiss() {
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append("Miss\t").Append(Type)
			.Append("\tIntsertTime = ").Append(InsertTime)
			.Append("\tTrack = ").Append(Track)
			.Append("\tWAVId = ").Append(WAVId)
			.Append("\tKnockTime = ").Append(KnockTime);
			return stringBuilder.ToString();
		}
	}
}
