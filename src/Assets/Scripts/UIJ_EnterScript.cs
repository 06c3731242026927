/*
 * Runs the scene entry. It darkens the selected song background to black over bgFadeOutTime, then
 * plays an entry sound through a CRI Atom source together with a prepared video. When the video
 * stops playing, it hides the black cover and the background and fades a white screen out over one
 * second. It ends by disabling itself and, if the song player has a metronome figure, activating
 * it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Video;

public class UIJ_EnterScript : MonoBehaviour
{
    public UIJ_SongPlayer songPlayer;
    public SpriteRenderer selectedSongBgRenderer;
    public SpriteRenderer whiteScrren;
    public SpriteRenderer blackScreen;
    public SpriteRenderer songBg;
    public VideoPlayer player;

    CriAtomSource enterAudioCri;
    private float bgFadeOutTime = 1f;

    private void Awake()
    {
        blackScreen.enabled = true;
    }

    private void Start()
    {
        enterAudioCri = new GameObject("enterAudioCri").AddComponent<CriAtomSource>();
        enterAudioCri.use3dPositioning = false;
        enterAudioCri.androidUseLowLatencyVoicePool = true;

        // Preparing the video in Start gives it the fade-out second to load before Play is called.
        player.Prepare();
        if (songPlayer.songInfoCore != null)
        {
            songBg.sprite = selectedSongBgRenderer.sprite;
        }

        StartCoroutine(Entering());
    }

    public IEnumerator Entering()
    {
        for (float timeShift = 0f; timeShift < bgFadeOutTime; timeShift += Time.deltaTime)
        {
            // progress runs from 0 to 1, so RGB goes from white (unchanged sprite) to black, while
            // alpha stays at 1.
            float progress = timeShift / bgFadeOutTime;
            selectedSongBgRenderer.color =
                new Color(1 - progress, 1 - progress, 1 - progress, 1f);
            yield return 0;
        }

        enterAudioCri.Play("UIJ_enterSceneSound");

        player.Play();
        // The coroutine polls every frame and continues once isPlaying turns false.
        while (player.isPlaying)
        {
            yield return null;
        }

        blackScreen.enabled = false;
        selectedSongBgRenderer.enabled = false;
        whiteScrren.enabled = true;
        player.Stop();
        for (float timeShift = 0f; timeShift < 1f; timeShift += Time.deltaTime)
        {
            float progress = timeShift;
            // Alpha goes from 1 to 0 as timeShift covers one second, revealing the scene beneath.
            whiteScrren.color = new Color(1f, 1f, 1f, 1 - progress);
            yield return null;
        }
        whiteScrren.enabled = false;
        enabled = false;

        if (songPlayer.metronomePeopleScript)
        {
            songPlayer.metronomePeopleScript.gameObject.SetActive(true);
        }
    }
}
