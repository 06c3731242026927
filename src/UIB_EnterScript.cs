/*
 * Plays the scene intro once the song player finishes preparing. It fades out the selected song's
 * background over time1 and plays the entry sound. It then shrinks the black tunnel to nothing
 * over time3 while fading the black background over time2. At the end it hides these pieces,
 * disables itself and shows the metronome figure if there is one.
 */
using System.Collections;
using UnityEngine;

public class UIB_EnterScript : MonoBehaviour {
    public UIB_SongPlayer songPlayer;

    public Transform blackTunnelTrans;
    public SpriteRenderer selectedSongBgRenderer;
    public SpriteRenderer blackBgRenderer;

    CriAtomSource enterAudioCri;

    float scaleLength;

    float time1 = 1.7f;
    float time2 = 2f;
    float time3 = 3f;

    void Start () {

        // The tunnel's start length scales with speed, for example SpeedF 400 gives 400 × 3 / 40 =
        // 30.
        scaleLength = songPlayer.SpeedF * time3 / 40;
        blackTunnelTrans.localScale = new Vector3(1, scaleLength, 1);

        // A standalone audio source, created without 3D positioning, plays the entry sound.
        enterAudioCri = new GameObject("enterAudioCri").AddComponent<CriAtomSource>();
        enterAudioCri.use3dPositioning = false;

        if (songPlayer.songInfoCore != null)
        {
            selectedSongBgRenderer.sprite = songPlayer.songInfoCore.LoadSongBgImmediately();
            blackBgRenderer.sprite = songPlayer.songInfoCore.bgSprite;
        }

        StartCoroutine(Entering(time1, time2, time3));
    }

    IEnumerator Entering(float time1,float time2,float time3)
    {
        while (!songPlayer.FinishPrepare)
        {
            yield return 0;
        }

        float timeShift = 0;
        while (timeShift < time1)
        {
            float progress = timeShift / time1;
            selectedSongBgRenderer.color = new Color(1, 1, 1, 1 - progress);
            yield return 0;

            timeShift += Time.deltaTime;
        }

        selectedSongBgRenderer.enabled = false;
        enterAudioCri.Play("UIB_enterSceneSound");

        timeShift = 0;
        while (timeShift < time3)
        {
            // The black fade runs over time2 while the loop and shrink run to time3.
            float progress2 = timeShift / time2;
            blackBgRenderer.color = new Color(0,0,0,1 - progress2);

            blackTunnelTrans.localScale = new Vector3(1, scaleLength * (1 - (timeShift / time3)), 1);

            yield return 0;

            timeShift += Time.deltaTime;
        }

        blackBgRenderer.enabled = false;
        blackTunnelTrans.gameObject.SetActive(false);
        this.enabled = false;

        if(songPlayer.metronomePeopleScript)
        {
            songPlayer.metronomePeopleScript.gameObject.SetActive(true);
        }
        

    }
}
