/*
 * Cross-fades from a renderer's current sprite to a replacement over the span from insertTime to
 * endTime. On the first frame the replacement goes on the second renderer. The front renderer's
 * alpha then falls from 1 to 0. When the span ends, the front renderer takes the replacement at
 * full colour and the second renderer is cleared.
 */
using UnityEngine;

namespace Musync.Scripts.Weather
{
public class WeatherSpriteReplace : WeatherEntity
{
    private Sprite replaceSprite;
    private SpriteRenderer spriteRenderer;
    private SpriteRenderer invSpriteRenderer;

    private float changeTime;
    private float changeShift;

    public WeatherSpriteReplace(long insertTime, Sprite replaceSprite, long endTime, ReplaceRenderer replaceRenderer)
    {
        InsertTime = insertTime;
        this.replaceSprite = replaceSprite;
        spriteRenderer = replaceRenderer.SpriteRenderer;
        invSpriteRenderer = replaceRenderer.InvSpriteRenderer;
        NeedRunning = true;

        changeTime = (endTime - insertTime) / 10000000.0f;
        // changeShift counts down from changeTime, in seconds, so the equality check below catches
        // only the first Update.
        changeShift = changeTime;
    }

    public override void Update(float deltaTime)
    {
        if (changeShift == changeTime)
            invSpriteRenderer.sprite = replaceSprite;
        changeShift -= deltaTime;
        // For example, with changeTime 2 and 0.5 s elapsed, the alpha is 1.5 / 2 = 0.75.
        spriteRenderer.color = new Color(1, 1, 1, changeShift / changeTime);
        if (changeShift < 0)
        {
            NeedRunning = false;
            spriteRenderer.color = Color.white;
            spriteRenderer.sprite = replaceSprite;
            invSpriteRenderer.sprite = null;
        }
    }
}
}
