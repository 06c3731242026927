/*
 * Plays a short judgement animation on one of two renderers. Play picks a sprite sequence from the
 * judge grade and the track. Update then steps the chosen sequence one sprite at a time until it
 * runs out, and clears the renderer after that. The left and right sides keep separate sequences,
 * indices and timers, so a new Play on one side restarts only that side.
 */
using UnityEngine;

public class UIH_JudgeMessageScript : MonoBehaviour
{
    public SpriteRenderer leftSpriteRenderer;
    public SpriteRenderer rightSpriteRenderer;
    public Sprite[] exSprites;
    public Sprite[] exactSprites;
    public Sprite[] greatSprites;
    public Sprite[] rightSprites;
    public Sprite[] missSprites;
    Sprite[] leftCurrentSprites;
    Sprite[] rightCurrentSprites;
    int currentIndexLeft;
    int currentIndexRight;
    float playShiftLeft;
    float playShiftRight;
    float playShiftLength;

    // Use this for initialization
    void Start()
    {
        // Time each sprite is held, about one thirtieth of a second; Update advances at most one
        // sprite per frame, so below that frame rate the animation plays slower.
        playShiftLength = 0.033333335f;
    }
    internal void Play(int judgeGrade, int track)
    {
        // Tracks below 5 go to the left renderer and all others to the right.
        if (track < 5)
        {
            // Grades 0 to 3 pick their own sequence; any other value, negatives included, shows
            // the miss sequence.
            switch (judgeGrade)
            {
                case 0:
                    leftCurrentSprites = exSprites;
                    break;
                case 1:
                    leftCurrentSprites = exactSprites;
                    break;
                case 2:
                    leftCurrentSprites = greatSprites;
                    break;
                case 3:
                    leftCurrentSprites = rightSprites;
                    break;
                default:
                    leftCurrentSprites = missSprites;
                    break;
            }
            // Grade 0 is drawn at 70 units instead of 60.
            leftSpriteRenderer.transform.localScale = judgeGrade == 0 ? new Vector3(70f, 70f, 1) : new Vector3(60f, 60f, 1);
            // Index -1 and timer 0 make the next Update drop the timer below zero at once and show
            // sprite 0.
            currentIndexLeft = -1;
            playShiftLeft = 0;
        }
        else
        {
            switch (judgeGrade)
            {
                case 0:
                    rightCurrentSprites = exSprites;
                    break;
                case 1:
                    rightCurrentSprites = exactSprites;
                    break;
                case 2:
                    rightCurrentSprites = greatSprites;
                    break;
                case 3:
                    rightCurrentSprites = rightSprites;
                    break;
                default:
                    rightCurrentSprites = missSprites;
                    break;
            }
            rightSpriteRenderer.transform.localScale = judgeGrade == 0 ? new Vector3(70f, 70f, 1) : new Vector3(60f, 60f, 1);
            currentIndexRight = -1;
            playShiftRight = 0;
        }
    }
    void Update()
    {
        if (leftCurrentSprites == null)
        {
            leftSpriteRenderer.sprite = null;
        }
        else
        {
            if (leftCurrentSprites != null)
            {
                playShiftLeft -= Time.deltaTime;
                if (playShiftLeft < 0)
                {
                    playShiftLeft = playShiftLength;
                    // Pre-increment: after the last sprite the index equals Length, so the
                    // sequence is set to null and the following Update clears the renderer.
                    if (++currentIndexLeft < leftCurrentSprites.Length)
                    {
                        leftSpriteRenderer.sprite = leftCurrentSprites[currentIndexLeft];
                    }
                    else
                    {
                        leftCurrentSprites = null;
                    }
                }
            }
        }


        if (rightCurrentSprites == null)
        {
            rightSpriteRenderer.sprite = null;
        }
        else
        {
            if (rightCurrentSprites != null)
            {
                playShiftRight -= Time.deltaTime;
                if (playShiftRight < 0)
                {
                    playShiftRight = playShiftLength;
                    if (++currentIndexRight < rightCurrentSprites.Length)
                    {
                        rightSpriteRenderer.sprite = rightCurrentSprites[currentIndexRight];
                    }
                    else
                    {
                        rightCurrentSprites = null;
                    }
                }
            }
        }
    }
}
