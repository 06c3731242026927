/*
 * Plays the frame animation for a judgement grade on one sprite renderer and starts the matching
 * background animation. Play chooses the frame set and resets playback. Update then advances one
 * frame about every 1/30 s and clears the sprite once the set is done.
 */
using UnityEngine;

public class UII_JudgeMessageScript : MonoBehaviour
{
    public UII_JudgeMessageAssistScript judgeMessageAssist;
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

    private void Start()
    {
        // About 1/30 second per frame.
        playShiftLength = 0.033333335f;
    }

    internal void Play(int knockGrade)
    {
        switch (knockGrade)
        {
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
                // Every grade outside 0 to 3, including negative ones, uses the miss frames; the
                // assist script receives the grade unchanged.
                currentSprites = missSprites;
                break;
        }

        judgeMessageAssist.Play(knockGrade);

        // Starting at -1 with the timer at zero makes the next Update show frame 0 at once.
        currentIndex = -1;
        playShift = 0f;
    }

    private void Update()
    {
        if (currentSprites == null)
        {
            spriteRenderer.sprite = null;
            return;
        }

        playShift -= Time.deltaTime;
        if (playShift < 0f)
        {
            playShift = playShiftLength;
            if ((++currentIndex) < currentSprites.Length)
            {
                spriteRenderer.sprite = currentSprites[currentIndex];
                for (int i = 0; i < judgeMessageAssist.assistRenderers.Length; i++)
                {
                    // The renderer's order is raised to one above every assist renderer; it is
                    // only ever raised, never lowered.
                    spriteRenderer.sortingOrder = Mathf.Max(spriteRenderer.sortingOrder, judgeMessageAssist.assistRenderers[i].sortingOrder + 1);
                }
            }
            else
            {
                // Clearing the set makes the next Update blank the renderer and stop there.
                currentSprites = null;
            }
        }
    }
}
