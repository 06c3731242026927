/*
 * Plays a short judgement animation. Play picks a sprite sequence by grade (0 to 3, anything else
 * uses the miss set), and Update steps through it at a fixed interval, clearing the renderer once
 * the sequence ends.
 */
using UnityEngine;

public class UID_JudgeMessageScript : MonoBehaviour {

    public SpriteRenderer spriteRenderer;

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
	void Start () {
        // Seconds each sprite stays up, about 0.033.
        playShiftLength = 33.333333333333336f / 1000;
	}

    internal void Play(int judgeGrade)
    {
        switch (judgeGrade)
        {
            case 0: currentSprites = exSprites; break;
            case 1: currentSprites = exactSprites; break;
            case 2: currentSprites = greatSprites; break;
            case 3: currentSprites = rightSprites; break;
            default: currentSprites = missSprites; break;
        }
        // Starting at -1 with a zero timer makes the very next Update show frame 0.
        currentIndex = -1;
        playShift = 0;
    }
	
	// Update is called once per frame
	void Update () {
        if (currentSprites == null)
        {
            spriteRenderer.sprite = null;
            return;
        }
        playShift -= Time.deltaTime;
        if (playShift < 0)
        {
            playShift = playShiftLength;
            if (++currentIndex < currentSprites.Length)
            {
                spriteRenderer.sprite = currentSprites[currentIndex];
            }
            else
            {
                // Nulling the array makes the next Update clear the renderer and stop stepping.
                currentSprites = null;
            }
        }
	}
}
