/*
 * Cycles the judge line through judgeLineY_Sprites one step every two seconds, wrapping back to
 * the first; the array needs at least one sprite.
 */
using UnityEngine;

public class UIJ_judgeLine : MonoBehaviour
{
    public SpriteRenderer judgeLineSprite;
    public Sprite[] judgeLineY_Sprites;

    private float time;
    private int spriteIndex;
    private void Start()
    {
        judgeLineSprite.sprite = judgeLineY_Sprites[0];
    }

    private void Update()
    {
        time += Time.deltaTime;
        if (time >= 2f)
        {
            // Time past two seconds is dropped rather than carried over, so steps drift slightly
            // later.
            time = 0f;
            ++spriteIndex;
            if (spriteIndex >= judgeLineY_Sprites.Length)
            {
                spriteIndex = 0;
            }
            judgeLineSprite.sprite = judgeLineY_Sprites[spriteIndex];
        }
    }
}
