/*
 * Plays background movies on the beat, alternating two players so one is shown while the other
 * loads the next file. Before Start, the song player passes in note insert times and
 * bpmChangerList. Start counts notes per block of SubBeatNumber beats, ranks the blocks by density
 * and stores a movie length in beats for each block. Update counts beats from PlayTicks; when the
 * current movie has run its length, it swaps the visible player, tints it and starts counting
 * again, then prepares the next file on the hidden player.
 */
using System.Collections.Generic;

using UnityEngine;
using BMSLib;

public class UIG_MovieController : MonoBehaviour
{
	public UIG_SongPlayer songPlayer;

	int bgMovieIndex;
	/// <summary>
	/// Movie length in beats for each block of SubBeatNumber beats: 1, 2 or 8.
	/// </summary>
	int[] bgMovieLengthBySub;
	int randomColorIndex;

	string[] bgMove1Files = new string[] {
		"UIG_movie/movie1_0_0.usm", "UIG_movie/movie1_0_1.usm", "UIG_movie/movie1_0_2.usm",
		"UIG_movie/movie1_0_3.usm", "UIG_movie/movie1_0_4.usm", "UIG_movie/movie1_0_5.usm",
		"UIG_movie/movie1_0_6.usm", "UIG_movie/movie1_0_7.usm", "UIG_movie/movie1_0_8.usm",

		"UIG_movie/movie1_1_0.usm", "UIG_movie/movie1_1_1.usm", "UIG_movie/movie1_1_2.usm",
		"UIG_movie/movie1_1_3.usm", "UIG_movie/movie1_1_4.usm", "UIG_movie/movie1_1_5.usm",
	};

	string[] bgMove4Files = new string[] {
		"UIG_movie/movie4_1_0.usm", "UIG_movie/movie4_1_1.usm", "UIG_movie/movie4_1_2.usm",
		"UIG_movie/movie4_1_3.usm", "UIG_movie/movie4_1_4.usm",
	};

	int bgMovieLength = 1;

	public Shader bgShader;
	public CriManaMovieController[] bgMoviePlayers;
	MeshRenderer[] playerRenderers;
	int moviePlayerIndex;

	/// <summary>
	/// Indexed by bgMovieIndex; only entries that are true get a random tint.
	/// </summary>
	bool[] bg1MovieNeedColors = new bool[] {
		true, true, true, true, true, true, true, true, true,
		false, false, false, false, false, false,
	};
	internal Color[] colors = new Color[] {
		new Color (0.18f, 0.8f, 0.44f),
		new Color (0.2f, 0.6f, 0.86f),
		new Color (0.6f, 0.23f, 0.71f),
		new Color (0.2f, 0.28f, 0.37f),
		new Color (0.1f, 0.74f, 0.61f),
		new Color (0.94f, 0.77f, 0.06f),
		new Color (0.9f, 0.5f, 0.13f),
		new Color (0.9f, 0.3f, 0.24f),
	};
	/// <summary>
	/// Stays -1 until the first tint; then Update reapplies that colour on three more frames (0, 1,
	/// 2).
	/// </summary>
	int firstChangeColor = -1;

	long beatCount;
	long changeMovieBeatCount;
	long changeMovieTime;
	/// <summary>
	/// The beat is changeMovieBeatCount plus whole beats since changeMovieTime at this length. Both
	/// are re-based at each switch, so a BPM change only affects beats after it.
	/// </summary>
	long currentBeatTimeL;
	int playedBeatCountbyMovie;

	List<long> noteTimes = new List<long> ();
	internal List<BPMChanger> bpmChangerList;

	void Start () {
		playerRenderers = new MeshRenderer[bgMoviePlayers.Length];

		for (int index = 0; index < bgMoviePlayers.Length; index++) {
			bgMoviePlayers [index].player.SetShaderDispatchCallback (ShaderDispatchFunction);
			playerRenderers [index] = bgMoviePlayers [index].GetComponent<MeshRenderer> ();
		}

		// With an OBB, each movie is copied from streaming assets to persistent storage and its
		// path is replaced by the copy's path.
		if (AssetBundleManager.UseObb ()) {
			for (int index = 0; index < bgMove1Files.Length; index++) {
				var dest = Application.persistentDataPath + "/" + bgMove1Files [index];
				AssetBundleManager.CopyForObb (Application.streamingAssetsPath + "/" + bgMove1Files [index], dest);
				bgMove1Files [index] = dest;
			}

			for (int index = 0; index < bgMove4Files.Length; index++) {
				var dest = Application.persistentDataPath + "/" + bgMove4Files [index];
				AssetBundleManager.CopyForObb (Application.streamingAssetsPath + "/" + bgMove4Files [index], dest);
				bgMove4Files [index] = dest;
			}
		}

		int noteIndex = 1;
		int subIndex = 0;
		long nextLength = 0L;
		long totalTime = 0L;
		var list = new List<float> ();
		// Starts at the second note because each step adds the gap from the previous note.
		while (noteIndex < noteTimes.Count) {
			var selectedBpm = songPlayer.BPM;

			// Takes the first changer after index 0 whose insert time is still ahead of the block
			// start; if there is none, it uses the base BPM.
			for (int changerIndex = 0; changerIndex < bpmChangerList.Count; changerIndex++) {
				if (changerIndex > 0) {
					if (totalTime < bpmChangerList [changerIndex].InsertTime) {
						selectedBpm = bpmChangerList [changerIndex].Bpm;
						break;
					}
				}
			}

			// For example, BPM 150 gives a beat of 4000000 ticks; with SubBeatNumber 4 the block
			// is 16000000 ticks.
			currentBeatTimeL = (long)(6e+8f / selectedBpm);
			nextLength = currentBeatTimeL * songPlayer.SubBeatNumber;
			totalTime += nextLength;

			int noteCount = 0;
			long distancePerTrack = 0L;
			while (noteIndex < noteTimes.Count && noteTimes [noteIndex] < totalTime) {
				noteCount++;
				distancePerTrack += noteTimes [noteIndex] - noteTimes [noteIndex - 1];
				noteIndex++;
			}

			// Empty blocks are stored as -1 so they sort below every block that has notes.
			list.Add (noteCount == 0 ? -1f : noteCount);
			subIndex++;
		}

		// This loop overwrote the beat length, so the song's value is restored for Update.
		currentBeatTimeL = songPlayer.BeatTimeL;

		var sortedCounts = new List<float> (list);
		sortedCounts.Sort ();

		// Cut-offs at 67% and 33% of the sorted counts; with 10 blocks these are entries 6 and 3.
		var highThreshold = sortedCounts [(int)(sortedCounts.Count * 0.67f)];
		var lowThreshold = sortedCounts [(int)(sortedCounts.Count * 0.33f)];

		bgMovieLengthBySub = new int[list.Count];
		for (int index = 0; index < list.Count; index++) {
			// Denser blocks switch sooner. Dense blocks last 1 beat above BPM 100 (else 2), middle
			// blocks 2 (else 8), and sparse blocks 8.
			if (list [index] >= highThreshold) {
				bgMovieLengthBySub [index] = songPlayer.BPM > 100f ? 1 : 2;
			} else if (list [index] >= lowThreshold) {
				bgMovieLengthBySub [index] = songPlayer.BPM > 100f ? 2 : 8;
			} else {
				bgMovieLengthBySub [index] = 8;
			}
		}

		var nextMoviePlayerIndex = (moviePlayerIndex + 1) % 2;
		var nextMovie = GetNextBgMovie (1L + beatCount);

		if (nextMovie != null) {
			bgMoviePlayers [nextMoviePlayerIndex].player.Stop ();
			bgMoviePlayers [nextMoviePlayerIndex].player.SetFile (null, nextMovie);
			bgMoviePlayers [nextMoviePlayerIndex].player.Prepare ();
		}
	}
	
	void Update () {
		if (songPlayer.PlayTicks < 0L) {
			return;
		}

		if (firstChangeColor >= 0 && firstChangeColor < 3) {
			bgMoviePlayers [moviePlayerIndex].material.SetColor ("MidtoneColor", colors [randomColorIndex]);
			firstChangeColor++;
		}

		// For example, a switch at beat 8 and tick 1000000 with a 500000-tick beat gives beat 8 +
		// 2 = 10 at tick 2200000.
		var currentBeat = changeMovieBeatCount + (songPlayer.PlayTicks - changeMovieTime) / currentBeatTimeL;

		if (currentBeat != beatCount) {
			beatCount = currentBeat;

			// When the shown movie reaches its length, the prepared player becomes the visible
			// one.
			if (++playedBeatCountbyMovie == bgMovieLength) {
				changeMovieTime = songPlayer.PlayTicks;
				changeMovieBeatCount = beatCount;
				currentBeatTimeL = songPlayer.BeatTimeL;

				var index = (int)(beatCount / songPlayer.SubBeatNumber);
				bgMovieLength = index < bgMovieLengthBySub.Length ? bgMovieLengthBySub [index] : 8;

				playerRenderers [moviePlayerIndex].enabled = false;
				moviePlayerIndex = (moviePlayerIndex + 1) % 2;
				playerRenderers [moviePlayerIndex].enabled = true;

				// Length 8 always gets mid-grey. Shorter movies get a colour other than the last
				// one, since the random step is 1 to colors.Length-1.
				if (bgMovieLength != 8 && bg1MovieNeedColors [bgMovieIndex]) {
					randomColorIndex = (randomColorIndex + UnityEngine.Random.Range (1, colors.Length)) % colors.Length;
					bgMoviePlayers [moviePlayerIndex].material.SetColor ("MidtoneColor", colors [randomColorIndex]);

					if (firstChangeColor < 0) {
						firstChangeColor = 0;
					}
				} else {
					bgMoviePlayers [moviePlayerIndex].material.SetColor ("MidtoneColor", new Color (0.5f, 0.5f, 0.5f));
				}

				// Speed is 25e5 over the beat length for 2-beat movies and 50e5 over it otherwise,
				// so shorter beats play faster.
				bgMoviePlayers [moviePlayerIndex].player.SetSpeed ((bgMovieLength == 2 ? 25e5f : 50e5f) / currentBeatTimeL);
				bgMoviePlayers [moviePlayerIndex].player.Start ();

				playedBeatCountbyMovie = 0;
			}

			var nextMovie = GetNextBgMovie (1L + beatCount);
			if (nextMovie != null) {
				var nextMoviePlayerIndex = (moviePlayerIndex + 1) % 2;
				bgMoviePlayers [nextMoviePlayerIndex].player.Stop ();
				bgMoviePlayers [nextMoviePlayerIndex].player.SetFile (null, nextMovie);
				bgMoviePlayers [nextMoviePlayerIndex].player.Prepare ();
			}
		}
	}

	string GetNextBgMovie (long nextBeatCount) {
		// A file is chosen only if the next beat ends the current movie. Length 8 draws from
		// bgMove4Files, otherwise from bgMove1Files.
		if (playedBeatCountbyMovie + 1 >= bgMovieLength) {
			var index = (int)(nextBeatCount / songPlayer.SubBeatNumber);
			var length = index < bgMovieLengthBySub.Length ? bgMovieLengthBySub [index] : 8;
			var bgMoveFiles = length == 8 ? bgMove4Files : bgMove1Files;

			bgMovieIndex = (bgMovieIndex + UnityEngine.Random.Range (1, bgMoveFiles.Length)) % bgMoveFiles.Length;

			return bgMoveFiles [bgMovieIndex];
		} else {
			return null;
		}
	}

	/// <summary>
	/// Start groups these times into blocks, so every call must come before Start.
	/// </summary>
	internal void AnalyseBmsAddNote (long insertTime) {
		noteTimes.Add (insertTime);
	}

	Shader ShaderDispatchFunction (CriMana.MovieInfo movieInfo, bool additiveMode) {
		return bgShader;
	}

	internal void Pause () {
		for (int index = 0; index < bgMoviePlayers.Length; index++) {
			bgMoviePlayers [index].player.Pause (true);
		}
	}

	internal void Resume () {
		for (int index = 0; index < bgMoviePlayers.Length; index++) {
			bgMoviePlayers [index].player.Pause (false);
		}
	}
}
