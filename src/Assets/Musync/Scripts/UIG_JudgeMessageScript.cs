/*
 * Shows a short judgment animation for a note's knock grade. Play picks a sprite set by grade and
 * rewinds it. Update shows one sprite every 1/60 s, then drops the set, which blanks the renderer.
 */
using BMSLib;
using UnityEngine;
using UnityEngine.UI;

public class UIG_JudgeMessageScript : MonoBehaviour
{
    public SpriteRenderer spriteRenderer;
    public Sprite[] exSprites;
    public Sprite[] exactSprites;
    public Sprite[] greatSprites;
    public Sprite[] rightSprites;
    public Sprite[] missSprites;

    Sprite[] currentSprites;

    int currentIndex;
    float playShiftLength;
    float playShift;

    void Start()
    {
        playShiftLength = 1 / 60f;
    }

    internal void Play(NoteEntity noteEntity)
    {
        switch (noteEntity.KnockGrade)
        {
            // Grades 0 to 3 have their own sets; any other value, including grade 4, which the
            // long note treats as a miss, uses missSprites.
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

        currentIndex = -1;
        // With index -1 and no time left, the first sprite appears on the next Update. A new Play
        // restarts the animation even if one is mid-way.
        playShift = 0;
    }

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
            if ((++currentIndex) < currentSprites.Length)
            {
                spriteRenderer.sprite = currentSprites[currentIndex];
            }
            else
            {
                // Clearing the set makes the next Update null the renderer's sprite and stop
                // stepping.
                currentSprites = null;
            }
        }
    }
}
