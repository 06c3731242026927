/*
 * Checks BMSLib's judging against a stub clock: a note's grade by its timing distance, the combo a
 * long note hands out, the rank edges by sync number, and that Reset clears the totals. The judge
 * totals are static, so every test resets them first.
 */
using BMSLib;
using Xunit;

namespace Musync.Tests
{
    public class JudgeGradeTests
    {
        // The chart's clock only: 120 BPM, no sound.
        class Clock : IBMSPlayer
        {
            public float SpeedL { get { return 0; } }
            public float SpeedF { get { return 0; } }
            public float BPM { get { return 120; } }
            public float BeatTime { get { return 0.5f; } }
            /// <summary>
            /// 0.5 s in ticks of 100 ns, fixed for 120 BPM. GetBeatTimeL returns it for any time.
            /// </summary>
            public long BeatTimeL { get { return 5000000L; } }
            public int SubBeatNumber { get { return 4; } }
            public long PlayTicks { get { return 0; } }
            public bool PlayWAVById(string wavId) { return true; }
            public long GetBeatTimeL(long insertTime) { return BeatTimeL; }
        }

        /// <summary>
        /// Distance is touch time minus note time in ticks. A touch 60 ms late (600000) is still
        /// grade 1, and one tick more is grade 2. Anything more than 150 ms early is not judged at
        /// all (-1).
        /// </summary>
        [Theory]
        [InlineData(-1500001L, -1)]
        [InlineData(-1500000L, 3)]
        [InlineData(300000L, 0)]
        [InlineData(-300001L, 1)]
        [InlineData(600000L, 1)]
        [InlineData(600001L, 2)]
        [InlineData(1000001L, 3)]
        [InlineData(1500001L, 4)]
        [InlineData(2500000L, 4)]
        public void NoteIsJudgedByItsWindow(long distance, int grade)
        {
            JudgeGrade.Reset();
            var note = new Note(10000000L, 1, "01", new Clock());
            bool knocked = note.Knock(10000000L + distance);
            Assert.Equal(grade >= 0, knocked);
            Assert.Equal(grade, note.KnockGrade);
            Assert.Equal(grade >= 0 ? 1 : 0, JudgeGrade.TotalEx + JudgeGrade.TotalExact + JudgeGrade.TotalGreat + JudgeGrade.TotalRight + JudgeGrade.TotalMiss);
            // Knocked short-circuits, so the second Knock runs only when the first one marked the
            // note.
            Assert.False(note.Knocked && note.Knock(10000000L), "a knocked note is not judged twice");
        }

        [Theory]
        [InlineData(5)]
        [InlineData(100)]
        public void LongNoteHandsOutExactlyItsTotalCombo(int holdTicks)
        {
            JudgeGrade.Reset();
            var longNote = new LongNote(10000000L, 2, "01", 30000000L, new Clock());
            longNote.AddSub(10000000L, 2, "", 20000000L, 2);
            longNote.AddSub(20000000L, 2, "", 30000000L, 4);
            Assert.Equal(0.125f, longNote.ComboInterval);

            // As the long-note scripts collect it: head with the first sub, the next sub, some hold ticks, the tail.
            int combo = 1 + longNote.SubList[0].Combo + longNote.SubList[1].Combo;
            // Each hold tick adds the long note's Combo, however many ticks there are.
            for (int i = 0; i < holdTicks; i++) combo += longNote.Combo;
            // The total matches for 5 ticks and for 100 only if RemainingCombo makes up what the
            // ticks left. The 1 is the tail.
            combo += longNote.RemainingCombo + 1;
            Assert.Equal(JudgeGrade.TotalCombo, combo);
        }

        /// <summary>
        /// The rank changes at 9500, 9000, 8000 and 7000, with each edge value in the better rank.
        /// </summary>
        [Theory]
        [InlineData(9500, 0)]
        [InlineData(9499, 1)]
        [InlineData(9000, 1)]
        [InlineData(8999, 2)]
        [InlineData(7999, 3)]
        [InlineData(7000, 3)]
        [InlineData(6999, 4)]
        [InlineData(0, 4)]
        public void RankGradeEdges(int syncNumber, int rank)
        {
            Assert.Equal(rank, JudgeGrade.GetRankGrade(syncNumber));
        }

        [Fact]
        public void ResetClearsThePlay()
        {
            // Knocking the note at its own time puts a judgement in the totals that Reset must
            // clear.
            new Note(0, 1, "01", new Clock()).Knock(0);
            JudgeGrade.Reset();
            Assert.Equal(0, JudgeGrade.TotalCombo);
            Assert.Equal(0, JudgeGrade.TotalEx);
        }
    }
}
