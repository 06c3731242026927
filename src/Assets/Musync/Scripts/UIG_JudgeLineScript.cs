/*
 * Plays a one-shot flash on the judgment line. Start sets the index to the array length, which is
 * the idle state showing defaultSprites. Play rewinds the index to -1, and Update then steps one
 * sprite every 1/60 s until the index runs past the end.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIG_JudgeLineScript : MonoBehaviour
{
    public SpriteRenderer spriteRenderer;
    public Sprite[] effectSprites;
    public Sprite defaultSprites;

    int currentIndex;
    float playShiftLength;
    float playShift;

    void Start()
    {
        playShiftLength = 1 / 60f;
        currentIndex = effectSprites.Length;
    }

    void Update()
    {
        if (currentIndex < effectSprites.Length)
        {
            playShift -= Time.deltaTime;
            if (playShift < 0)
            {
                playShift = playShiftLength;
                // The pre-increment can land on Length, which stops the animation and switches to
                // the default sprite on the next frame.
                if ((++currentIndex) < effectSprites.Length)
                {
                    spriteRenderer.sprite = effectSprites[currentIndex];
                }
            }
        }
        else
        {
            spriteRenderer.sprite = defaultSprites;
        }
    }

    internal void Play()
    {
        currentIndex = -1;
    }
}
