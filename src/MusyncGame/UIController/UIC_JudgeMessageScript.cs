/*
 * Plays the central judgement animation and forwards the grade to the side feedback. Play picks a
 * sprite set: 0 ex, 1 exact, 2 great, 3 right, anything else miss. It then resets the frame
 * counter. Update steps one frame every playShiftLength seconds. When the frames run out, it sets
 * currentSprites to null, which clears the sprite on later frames.
 */
using UnityEngine;

public class UIC_JudgeMessageScript : MonoBehaviour
{
    public UIC_JudgeMessageAssistScript judgeMessageAssist;
    /// <summary>
    /// 自身的精灵渲染器
    /// </summary>
    public SpriteRenderer spriteRenderer;
    /// <summary>
    /// ex判定图
    /// </summary>
    public Sprite[] exSprites;
    /// <summary>
    /// exact判定图
    /// </summary>
    public Sprite[] exactSprites;
    /// <summary>
    /// great判定图
    /// </summary>
    public Sprite[] greatSprites;
    /// <summary>
    /// right判定图
    /// </summary>
    public Sprite[] rightSprites;
    /// <summary>
    /// miss判定图
    /// </summary>
    public Sprite[] missSprites;

    private Sprite[] currentSprites;

    private int currentIndex;
    private float playShiftLength;
    private float playShift;

    void Start ()
    {
        // About 1/30 of a second per frame.
        playShiftLength = 0.033333335f;
	}

    internal void Play(int judgeGrade)
    {
        switch (judgeGrade)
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
                currentSprites = missSprites;
                break;
        }
        judgeMessageAssist.Play(judgeGrade);
        // With the index at -1 and the countdown at 0, the next Update shows frame 0 at once.
        // Calling Play mid-animation restarts from the first frame.
        currentIndex = -1;
        playShift = 0;
    }
	
	void Update ()
    {
        if (currentSprites == null)
        {
            spriteRenderer.sprite = null;
            return;
        }

        playShift -= Time.deltaTime;
        if (playShift<0)
        {
            playShift = playShiftLength;
            if(++currentIndex<currentSprites.Length)
                spriteRenderer.sprite = currentSprites[currentIndex];
            else
                currentSprites = null;
        }
	}
}
