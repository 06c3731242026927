/*
 * Plays the login background music through a cue-playing audio source, fades it out and stops it,
 * and fades the background image in.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 登录界面的背景音乐与背景图
/// </summary>
public class BeginnerBgmScript : MonoBehaviour
{
    public CriAtomSource bgmAudioSourceCri;
    public Image bgImage;
    public string bgmCueName = "login_bgm";

    public void StartBgm()
    {
        // Volume is reset to 1 because DimingBgm leaves it lowered.
        bgmAudioSourceCri.volume = 1f;
        bgmAudioSourceCri.Play(bgmCueName);
    }

    public void StopBgm()
    {
        bgmAudioSourceCri.Stop();
    }

    public void HiddenImage()
    {
        bgImage.enabled = false;
    }

    public IEnumerator EnteringImage(float time)
    {
        bgImage.enabled = true;
        for (float timeShift = 0; timeShift < time; timeShift += Time.deltaTime)
        {
            bgImage.color = new Color(1, 1, 1, timeShift / time);
            yield return null;
        }
        // The loop stops short of full alpha, for example at 0.98, so the final colour is set
        // here. With a time of zero or less the image appears at once.
        bgImage.color = Color.white;
    }

    public IEnumerator DimingBgm(float time)
    {
        float startVolume = bgmAudioSourceCri.volume;
        for (float timeShift = 0; timeShift < time; timeShift += Time.deltaTime)
        {
            // The fade is linear: with time 2 and a start volume of 0.8, the volume is 0.6 after
            // 0.5 s.
            bgmAudioSourceCri.volume = startVolume * (1 - timeShift / time);
            yield return null;
        }
        StopBgm();
    }
}
