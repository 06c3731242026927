/*
 * Drives the colour of a glow effect from colorIndex. Mode 4 switches the glow off, modes 1 to 3
 * set a fixed tint, and mode 0 makes Update cycle the tint slowly through red and blue. The cycle
 * uses the blue level found at StartRgb as its peak. SongOver stops the cycle by changing the
 * mode, then fades the tint to black over about one second before disabling the glow.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UII_GlowRbgScript : MonoBehaviour
{
    public GlowEffect glowEffect;
    /// <summary>
    /// Each entry is a colour channel index (0 red, 2 blue) and a direction (1 ramps up, -1 ramps
    /// down). The four phases raise red, lower blue, raise blue and lower red, in that order.
    /// </summary>
    private int[][] rgbWheel = new int[][]
    {
        new int[]{0, 1},
        new int[]{2, -1},
        new int[]{2, 1},
        new int[]{0, -1}
    };
    internal int colorIndex = 0;

    private float rgbProgress = 0f;
    private int rgbProgressIndex = 0;
    private float initColorValue;
    private Color[] glowColors = new Color[]
    {
        new Color( 0.216f, 0f, 0f),
        new Color( 0f, 0f, 0.216f),
        new Color( 0.216f, 0f, 0.216f),
    };

	internal void StartRgb()
    {
        if (colorIndex == 4)
        {
            glowEffect.enabled = false;
            return;
        }
        glowEffect.enabled = true;
        // The peak for the cycle is the tint's blue value when StartRgb runs, whatever the mode.
        initColorValue = glowEffect.glowTint.b;

        if (0 < colorIndex && colorIndex < 4)
        {
            glowEffect.glowTint = glowColors[colorIndex - 1];
        }
    }

    void Update()
    {
        if (colorIndex == 0)
        {
            if (rgbProgress >= 1f)
            {
                rgbProgressIndex = (rgbProgressIndex + 1) % rgbWheel.Length;
                rgbProgress = 0f;
            }
            // Each phase lasts about 1 / 0.13, roughly 7.7 seconds. Progress can pass 1 by one
            // frame, and the clamps below keep the channel within 0 and the peak.
            rgbProgress += Time.deltaTime * 0.13f;

            Color color = glowEffect.glowTint;
            color[rgbWheel[rgbProgressIndex][0]] = initColorValue * ((rgbWheel[rgbProgressIndex][1] == 1) ? rgbProgress : (1 - rgbProgress));
            color[rgbWheel[rgbProgressIndex][0]] = Mathf.Max(color[rgbWheel[rgbProgressIndex][0]], 0f);
            color[rgbWheel[rgbProgressIndex][0]] = Mathf.Min(color[rgbWheel[rgbProgressIndex][0]], initColorValue);

            glowEffect.glowTint = color;
        }
    }

	internal void Pause()
    {
        glowEffect.enabled = false;
    }

    internal void Resume()
    {
        glowEffect.enabled = true;
    }

    internal void SongOver()
    {
        // Any value other than 0 stops the cycle in Update, so the fade below is not overwritten.
        colorIndex = -1;
        StartCoroutine(FinishingGlowRgb());
    }

    private IEnumerator FinishingGlowRgb()
    {
        Color color = glowEffect.glowTint;
        float glowRgbOverTime = 1f;

        for (float timeShift = 0f; timeShift < glowRgbOverTime; timeShift += Time.deltaTime)
        {
            float progress = timeShift / glowRgbOverTime;
            // Scales all channels, alpha included, linearly to zero: halfway through, the tint is
            // half the starting colour.
            glowEffect.glowTint = color * (1f - progress);
            yield return 0;
        }

        glowEffect.enabled = false;
    }
}
