/*
 * Plays a short two-stage judgement sprite for each note. The note's grade picks a sprite set, and
 * Update steps every 1/30 through a large first frame and then a smaller second one before
 * clearing itself. Each sprite set needs at least two entries.
 */
using UnityEngine;

public class UIE_JudgeMessageScript : MonoBehaviour {
	public SpriteRenderer spriteRenderer;
	private Transform spriteTrans;

	public Sprite[] exSprites;
	public Sprite[] exactSprites;
	public Sprite[] greatSprites;
	public Sprite[] rightSprites;
	public Sprite[] missSprites;

	private Sprite[] currentSprites;
	private int currentIndex;

	private float playShiftLength;
	private float playShift;

	// Use this for initialization
	private void Start () {
		spriteTrans = spriteRenderer.transform;
		playShiftLength = 1f / 30f;
	}

	internal void Play(BMSLib.NoteEntity noteEntity) {
		switch (noteEntity.KnockGrade) {
			case 0: currentSprites = exSprites; break;
			case 1: currentSprites = exactSprites; break;
			case 2: currentSprites = greatSprites; break;
			case 3: currentSprites = rightSprites; break;
		    default: currentSprites = missSprites; break;
		}

		// Starting at -1 gives normal notes two steps of the first sprite and eight of the second;
		// long notes start at 0 and get one and eight.
		currentIndex = noteEntity.Type == BMSLib.NoteEntity.NoteType.LongNote ? 0 : -1;

		// Zero makes the first step happen on the next Update.
		playShift = 0;
    }

    // Update is called once per frame
    private void Update()
    {
	    if (currentSprites == null)
	    {
	    	spriteRenderer.sprite = null;
		    return;
	    }

	    playShift -= Time.deltaTime;
	    if (playShift < 0)
	    {
		    playShift = playShiftLength;

		    if (++currentIndex < 2)
		    {
			    spriteTrans.localScale = new Vector3(357f, 357f, 1f);
			    spriteRenderer.sprite = currentSprites[0];
			}
		    else if (currentIndex < 10)
		    {
			    spriteTrans.localScale = new Vector3(340f, 340f, 1f);
			    spriteRenderer.sprite = currentSprites[1];
			}
		    else
		    {
			    // Clearing the set makes the next Update blank the sprite until Play is called
			    // again.
			    currentSprites = null;
			}
		}
	}
}
