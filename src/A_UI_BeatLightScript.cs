/*
 * Pulses beat-light sprites in time with the song player. Each frame it takes how far PlayTicks is
 * into the current beat and fades the colours from full toward dim. When a new beat index appears,
 * the main, left-side and lens sprites snap back to full. StartPlay only re-enables the component.
 */
using UnityEngine;

public class UIA_BeatLightScript : MonoBehaviour
{
    public UIA_SongPlayer songPlayer;
    public SpriteRenderer beatLightSprite, beatLightInvSprite,
        sideLeftSprite, sideRightSprite,
        lensCSprite;
    /// <summary>
    /// Index of the last beat that triggered a reset. It starts at 0, so the first snap to full
    /// happens at beat 1.
    /// </summary>
    long beatCount;
    Color defaultColor = Color.white,
        dimColor = new Color(1f, 1f, 1f, 0.6f),
        dimSideColor = new Color(1f, 1f, 1f, 0.75f),
        defaultLensColor = new Color(1f, 1f, 1f, 0.7f),
        dimLensColor = new Color(1f, 1f, 1f, 0.4f);

    void Update()
    {
        // Integer division gives the beat index. For example, 12,500,000 ticks with a BeatTimeL of
        // 5,000,000 is beat 2. BeatTimeL must be non-zero.
        long playBeat = songPlayer.PlayTicks / songPlayer.BeatTimeL;
        // Fraction of the current beat already elapsed, from 0 up to just below 1. With the
        // numbers above it is 0.5, so each colour is halfway to its dim value.
        float beatTimeP = (float)(songPlayer.PlayTicks % songPlayer.BeatTimeL) / songPlayer.BeatTimeL;
        beatLightSprite.color = Color.Lerp(defaultColor, dimColor, beatTimeP);
        beatLightInvSprite.color = beatLightSprite.color;
        sideLeftSprite.color = Color.Lerp(defaultColor, dimSideColor, beatTimeP);
        sideRightSprite.color = sideLeftSprite.color;
        lensCSprite.color = Color.Lerp(defaultLensColor, dimLensColor, beatTimeP);
        // On the frame the beat changes, only these three sprites are reset. The inverse and
        // right-side sprites keep the faded colour they copied above until the next frame.
        if (playBeat != beatCount)
        {
            beatCount = playBeat;
            beatLightSprite.color = defaultColor;
            sideLeftSprite.color = defaultColor;
            lensCSprite.color = defaultLensColor;
        }
    }

    internal void StartPlay()
    {
        this.enabled = true;
    }
}
