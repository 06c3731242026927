/*
 * Sets the transparency of the judge line sprites each frame. With no touches, the alpha pulses in
 * time with the song's tempo. While the screen is touched, it flickers between two fixed levels,
 * using separate values for the inverted style.
 */
using UnityEngine;

public class UII_JudgeLineScript : MonoBehaviour
{
    public UII_SongPlayer songPlayer;
    public SpriteRenderer[] spriteRenderers;

    public bool IsInverted;

    private float T;

    private bool singleF = false;

    private void Update()
    {
        // T is the length of four beats in seconds, 2 s at 120 BPM. PlayTicks is divided by
        // 10,000,000 to get seconds.
        T = (60f / songPlayer.BPM) * 4f;
        float a = Mathf.Sin((songPlayer.PlayTicks / 10000000f / T) * Mathf.PI);
        // The sine has a period of 2T, so at 120 BPM the alpha moves between 0.4 and 0.8 (0.12 and
        // 0.24 inverted) every 4 seconds.
        float alpha = IsInverted ? (0.18f + 0.06f * a) : (0.6f + 0.2f * a);

        if (TouchButtonClass.GetTouchNumber() == 0)
        {
            // With no touches, the flag is set so that the next touched frame starts on the
            // brighter value.
            singleF = true;
        }
        else if (TouchButtonClass.GetTouchNumber() == 1)
        {
            alpha = IsInverted ? (singleF ? 0.3f : 0.2f) : (singleF ? 1f : 0.7f);
            // Toggling every frame makes the touched alpha alternate frame by frame, which gives
            // the flicker.
            singleF = !singleF;
        }
        else if (TouchButtonClass.GetTouchNumber() > 1)
        {
            alpha = IsInverted ? (singleF ? 0.3f : 0.25f) : (singleF ? 1f : 0.85f);
            singleF = !singleF;
        }

        for (int i = 0; i < spriteRenderers.Length; i++)
        {
            spriteRenderers[i].color = new Color(1f, 1f, 1f, alpha);
        }
    }
}
