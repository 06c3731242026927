/*
 * Plays a judgement animation and a flashing score digit. Play picks a sprite sequence by grade
 * and PlayJudgeScore picks a score sprite, and both restart the frame counter. Update then steps
 * the sequence at 30 frames per second.
 */
using UnityEngine;

public class UI0_JudgeMessageScript : MonoBehaviour
{

	public SpriteRenderer spriteRenderer;
	public Sprite[] exactSprites;
	public Sprite[] greatSprites;
	public Sprite[] rightSprites;
	public Sprite[] missSprites;

	private Sprite[] currentSprites;
	private int currentIndex;
	private float playShiftLength;
	private float playShift;


	public SpriteRenderer judgeScoreSpriteRenderer;
	public Sprite[] judgeScoreSprites;

	public SpriteRenderer judgeScoreGradeSpriteRenderer;
	public Sprite[] judgeScoreGradeSprites;
	// Use this for initialization
	void Start()
	{
		playShiftLength = 1f / 30f;
	}

	internal void Play(int judgeGrade)
	{
		// Grades 0 and 1 share exactSprites, and anything above 3 uses missSprites. The grade also
		// indexes judgeScoreGradeSprites, so that array needs an entry for each grade passed.
		switch (judgeGrade)
		{
			case 0:
			currentSprites = exactSprites;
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
		judgeScoreGradeSpriteRenderer.sprite = judgeScoreGradeSprites[judgeGrade];

		currentIndex = -1;
		playShift = 0;
	}

	internal void PlayJudgeScore(float judgeScore)
	{
		// This takes the tenths digit of the score; for example, 0.87 gives 8. Exactly 1.0 maps to
		// sprite 10, and anything above it to 11.
		int tempInt = ((int)(judgeScore * 10f)) % 10;

		tempInt = (judgeScore > 1.0f) ? 11 : tempInt;
		tempInt = (judgeScore == 1.0f) ? 10 : tempInt;

		judgeScoreSpriteRenderer.sprite = judgeScoreSprites[tempInt];

		currentIndex = -1;
		playShift = 0;

		
	}

	// Update is called once per frame
	void Update()
	{
		if (currentSprites == null)
		{
            spriteRenderer.sprite = null;
			return;
		}

		playShift -= Time.deltaTime;

		if (playShift < 0)
		{
			playShift += playShiftLength;

			currentIndex += 1;
			if (currentIndex < currentSprites.Length)
			{
				spriteRenderer.sprite = currentSprites[currentIndex];
			}
			else
			{
				currentSprites = null;

			}
		}

		// During the first eight frames, the score and grade show only on even indices (off at -1,
		// on at 0, off at 1). After that their sprites are cleared, which happens only while a
		// sequence is still playing.
		if (currentIndex < 8)
		{
			judgeScoreSpriteRenderer.enabled = currentIndex % 2 == 0;
			judgeScoreGradeSpriteRenderer.enabled= judgeScoreSpriteRenderer.enabled;
		}
		else
		{
			judgeScoreSpriteRenderer.sprite = null;
			judgeScoreGradeSpriteRenderer.sprite = null;
		}


	}
}
