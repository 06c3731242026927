/*
 * Pulses the judge line's alpha with the tempo and flickers it while the screen is touched, using
 * a fainter range when IsInverted is set.
 */
using UnityEngine;

public class UIA_JudgeLineScript : MonoBehaviour
{
    public UIA_SongPlayer songPlayer;
    public SpriteRenderer spriteRenderer;
    public bool IsInverted;
    private float T;
    private bool singleF;

    private void Start()
    {
        
    }

    private void Update()
    {
        T = 60f / songPlayer.BPM * 4f;
        // T is four beats in seconds. Reading PlayTicks/1e7 as seconds gives a sine with period
        // 2T, for example 4 s at 120 BPM.
        float y = Mathf.Sin(songPlayer.PlayTicks / 10000000f / T * Mathf.PI);

        float alpha = IsInverted ? 0.18f + 0.06f * y : 0.6f + 0.2f * y;
        if (TouchButtonClass.GetTouchNumber() == 0)
        {
            singleF = true;
        }
        else if (TouchButtonClass.GetTouchNumber() == 1)
        {
            // While touched, alpha alternates between two values each frame; singleF becomes true
            // again once all touches end.
            alpha = IsInverted ? singleF ? 0.3f : 0.2f : singleF ? 1f : 0.7f;

            singleF = !singleF;
        }
        else if (TouchButtonClass.GetTouchNumber() > 1)
        {
            alpha = IsInverted ? singleF ? 0.3f : 0.25f : singleF ? 1f : 0.85f;

            singleF = !singleF;
        }
        spriteRenderer.color = new Color(1f, 1f, 1f, alpha);
    }
}
