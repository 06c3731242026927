/*
 * Plays song previews and menu sound effects through two CRI Atom sources. Every preview change or
 * unload increments previewVersion, and each preview coroutine stores the version it started with
 * and gives up once it no longer matches, so a newer change cancels an older fade or a delayed
 * start. PlayPreview should follow ChangeSongPreview, because it captures the current version and
 * plays the stored previewCue.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// 选曲界面的声音：曲目试听（songPreview 音频表中以试听路径为名的音频）与界面音效（selectSceneSoundEffect）
/// </summary>
public class SoundEffectScript : MonoBehaviour
{
    public CriAtomSource previewAudioSourceCri;
    public CriAtomSource effectAudioSourceCri;

    const float NormalVolume = 1f, LittleVolume = 0.3f;
    string previewCue;
    int previewVersion;

    /// <summary>
    /// 淡出当前试听并换成新的试听（null：只淡出）
    /// </summary>
    public void ChangeSongPreview(float fadeTime, string previewPath = null)
    {
        // Incrementing the version first stops any running fade or pending play from earlier calls
        // from acting.
        previewVersion++;
        previewCue = previewPath;
        StartCoroutine(FadingOutPreview(fadeTime, previewVersion));
    }

    IEnumerator FadingOutPreview(float time, int version)
    {
        float startVolume = previewAudioSourceCri.volume;
        for (float timeShift = 0; timeShift < time; timeShift += Time.deltaTime)
        {
            if (version != previewVersion) yield break;
            // The fade is linear from the volume at the start, so a 0.5 s fade from 1 is at 0.5
            // after 0.25 s; a zero or negative time skips the loop and stops the preview at once.
            previewAudioSourceCri.volume = startVolume * (1 - timeShift / time);
            yield return null;
        }
        // The preview is stopped only if no newer preview change happened during the fade.
        if (version == previewVersion) previewAudioSourceCri.Stop();
    }

    public void PlayPreview(float delay)
    {
        StartCoroutine(PlayingPreview(delay, previewVersion));
    }

    IEnumerator PlayingPreview(float delay, int version)
    {
        yield return new WaitForSeconds(delay);
        // The play is dropped if the preview changed or was unloaded during the delay, or if no
        // cue is set.
        if (version != previewVersion || string.IsNullOrEmpty(previewCue)) yield break;
        previewAudioSourceCri.volume = NormalVolume;
        previewAudioSourceCri.Play(previewCue);
    }

    public void ChangePreviewVolume(float time, float volume)
    {
        StartCoroutine(ChangingPreviewVolume(time, volume));
    }

    /// <summary>
    /// This coroutine is not tied to previewVersion, so it runs to the end even if the preview
    /// changes, and it always finishes on the exact target volume.
    /// </summary>
    IEnumerator ChangingPreviewVolume(float time, float volume)
    {
        float startVolume = previewAudioSourceCri.volume;
        for (float timeShift = 0; timeShift < time; timeShift += Time.deltaTime)
        {
            previewAudioSourceCri.volume = Mathf.Lerp(startVolume, volume, timeShift / time);
            yield return null;
        }
        previewAudioSourceCri.volume = volume;
    }

    public void PreviewVolumeLittle() { ChangePreviewVolume(0.3f, LittleVolume); }
    public void PreviewVolumeNormal() { ChangePreviewVolume(0.3f, NormalVolume); }
    public void PreviewVolumeOver() { ChangePreviewVolume(0.3f, 0f); }

    public void UnloadSongPreview()
    {
        // Incrementing the version cancels pending fades and delayed plays before the source is
        // stopped.
        previewVersion++;
        previewCue = null;
        previewAudioSourceCri.Stop();
    }

    /// <summary>
    /// Each effect plays a cue by name on the effect source.
    /// </summary>
    public void PlaySelectMusicLeft() { effectAudioSourceCri.Play("selectMusicLeft"); }
    public void PlaySelectMusicRight() { effectAudioSourceCri.Play("selectMusicRight"); }
    public void PlaySelectSelect() { effectAudioSourceCri.Play("selectSelect"); }
    public void PlaySliedeOfDecid() { effectAudioSourceCri.Play("slideOfDecide"); }
    public void PlaySliedeOfBack() { effectAudioSourceCri.Play("slideOfBack"); }
    public void PlaySwitchBack() { effectAudioSourceCri.Play("switchBack"); }
    public void PlaySwitchDifficultly() { effectAudioSourceCri.Play("switchDifficultly"); }
    public void PlaySwitchSoundWithDim() { effectAudioSourceCri.Play("switchSoundWithDim"); }
    public void PlaySwitchStart() { effectAudioSourceCri.Play("switchStart"); }
}
