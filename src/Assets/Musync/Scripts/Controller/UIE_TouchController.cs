/*
 * Makes a group of beat characters jump in time with song playback. Start shuffles the beatPeoples
 * array and gives each entry its seat index. Update then counts beats from PlayTicks, shifted a
 * fixed lead earlier, and fires jumps each time that count changes. Carrying, Knock and
 * KnockingJump send note events to entry 4 or entry 5 of the array, depending on the note's track.
 */
using UnityEngine;

public class UIE_TouchController:MonoBehaviour{
	public UIE_SongPlayer songPlayer;
	public UIE_BeatPeopleScript[] beatPeoples;
	/// <summary>
	/// A play order over entries 0–3 used for sub-beat jumps; it is reshuffled on every whole beat.
	/// </summary>
	int[] beatPeopleOrderIndexs = new int[]{ 0, 1, 2, 3 };

	public AnimationCurve knockJumpCurve;
	// Use this for initialization

	void Start(){
		// Swaps each slot with a random slot, which may be itself, across the whole array, entries
		// 4 and 5 included.
		for(int i = 0; i < beatPeoples.Length; i++){
			UIE_BeatPeopleScript beatPeopleScript = beatPeoples[i];
			int randomI = Random.Range(0, beatPeoples.Length);
			beatPeoples[i] = beatPeoples[randomI];
			beatPeoples[randomI] = beatPeopleScript;
		}
		for(int i = 0; i < beatPeoples.Length; i++){
			beatPeoples[i].SetSeatIndex(i, this);
		}
		// The lead works out to 1,250,000 ticks. It is added to PlayTicks so each beat boundary is
		// reached that much early and jumps start before the beat.
		jumpPrepareTimeL = (long)(0.25f * 5 * 1000000);
	}

	long beatCount;
	long jumpPrepareTimeL;

	// Update is called once per frame
	void Update(){
		if(songPlayer.PlayTicks < 0)
			return;
		long currentBeatCount = (songPlayer.PlayTicks + jumpPrepareTimeL) / songPlayer.BeatTimeL;
		if(currentBeatCount != beatCount){
			beatCount = currentBeatCount;
			// With SubBeatNumber 4 and beatCount 6, 6 % 4 = 2, so one character jumps:
			// beatPeoples[beatPeopleOrderIndexs[2]]. A count of 8 gives 0, which is a whole beat.
			if(beatCount % songPlayer.SubBeatNumber != 0){
				beatPeoples[beatPeopleOrderIndexs[beatCount % songPlayer.SubBeatNumber]].PlayBeatJump();
			}else{
				// On a whole beat, entries 0–3 all jump and the order array gets a random swap for
				// each slot.
				for(int i = 0; i < beatPeopleOrderIndexs.Length; i++){
					beatPeoples[i].PlayBeatJump();
					int randomI = Random.Range(0, 4);
					int beatPeopleOrderIndex = beatPeopleOrderIndexs[i];
					beatPeopleOrderIndexs[i] = beatPeopleOrderIndexs[randomI];
					beatPeopleOrderIndexs[randomI] = beatPeopleOrderIndex;
				}
			}
		}

		// Cleared on every Update, so Carrying forwards a note only if it is earlier than any note
		// already forwarded on that side since the last clear.
		foremostInsertTimeL = 0;
		foremostInsertTimeR = 0;
	}

	long foremostInsertTimeL;
	long foremostInsertTimeR;

	internal void Carrying(BMSLib.NoteEntity noteEntity){
		// Tracks above 4 go to entry 5; all other tracks go to entry 4.
		if(noteEntity.Track > 4){
			if(foremostInsertTimeR == 0 || noteEntity.InsertTime < foremostInsertTimeR){
				foremostInsertTimeR = noteEntity.InsertTime;
				beatPeoples[5].WelcomNoteTrack(noteEntity.InsertTime, noteEntity.Track);
			}
		}else{
			if(foremostInsertTimeL == 0 || noteEntity.InsertTime < foremostInsertTimeL){
				foremostInsertTimeL = noteEntity.InsertTime;
				beatPeoples[4].WelcomNoteTrack(noteEntity.InsertTime, noteEntity.Track);
			}
		}
	}

	internal void Knock(BMSLib.Note note){
		int passerbyIndex = note.Track > 4 ? 5 : 4;
		beatPeoples[passerbyIndex].PlayKnockJump();
	}

	internal void KnockingJump(UIE_LongNoteScript longNoteScript){
		int passerbyIndex = longNoteScript.longNote.Track > 4 ? 5 : 4;
		beatPeoples[passerbyIndex].LongJumping(longNoteScript);
	}

}
