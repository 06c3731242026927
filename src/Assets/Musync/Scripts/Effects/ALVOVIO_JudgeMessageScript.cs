/*
 * Shows the judgement sprite for a hit note. Play chooses a sprite set from KnockGrade (0 to 3, or
 * the miss set otherwise) and restarts the sequence. Update steps at 30 steps per second: it shows
 * set[0] while the index is below 2, set[1] while it is below 10, and then clears the display.
 */
using BMSLib;
using UnityEngine;

public class ALVOVIO_JudgeMessageScript:MonoBehaviour{

	public SpriteRenderer spriteRenderer;

	public Sprite[] exSprites;
	public Sprite[] exactSprites;
	public Sprite[] greatSprites;
	public Sprite[] rightSprites;
	public Sprite[] missSprites;

	Sprite[] currentSprites;

	int currentIndex;

	// Use this for initialization
	void Start(){
		playShiftLength = 1f / 30;
	}

	internal void Play(NoteEntity noteEntity){
		switch(noteEntity.KnockGrade){
			case 0:
				currentSprites = exSprites;
				break;
			case 1:
				currentSprites = exactSprites;
				break;
			case 2:
				currentSprites = greatSprites;
				break;
			case 3:
				currentSprites = rightSprites;
				break;
			default:
				currentSprites = missSprites;
				break;
		}
		// A tap starts at -1 and shows set[0] for two steps (indexes 0 and 1), then set[1] for
		// eight steps (2 to 9). A long note starts at 0, so it shows set[0] for only one step.
		currentIndex = noteEntity.Type == NoteEntity.NoteType.LongNote ? 0 : -1;
		// Zeroing the shift makes the next Update step right away, so the first sprite appears
		// without delay.
		playShift = 0;
	}

	float playShiftLength;
	float playShift;

	// Update is called once per frame
	void Update(){
		if(currentSprites == null){
			spriteRenderer.sprite = null;
			return;
		}
		
		playShift -= Time.deltaTime;
		if(playShift < 0){
			playShift = playShiftLength;
			if(++currentIndex < 2){
				spriteRenderer.sprite = currentSprites[0];
				return;
			}
			if(currentIndex < 10){
				spriteRenderer.sprite = currentSprites[1];
				return;
			}
			// With the set cleared, the next Update nulls the renderer's sprite.
			currentSprites = null;
		}
	}
}
