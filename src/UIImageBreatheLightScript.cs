/*
 * Each frame sets every listed image's alpha to one time-varying value, keeping its RGB;
 * CurrentAlpha holds that value.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 图片呼吸灯：启用时各图片的透明度在明暗之间往复
/// </summary>
public class UIImageBreatheLightScript : MonoBehaviour
{
    public Image[] images;
    public float period = 2f;
    public float minAlpha = 0.3f;
    float timeShift;

    public float CurrentAlpha { get; private set; }

    void Update()
    {
        timeShift += Time.deltaTime;
        // PingPong makes one 0→1→0 cycle per period seconds: period 2, timeShift 1 gives 1.
        CurrentAlpha = minAlpha + (1 - minAlpha) * Musync.SimpleTween.SinSlowInSlowOut(Mathf.PingPong(timeShift * 2 / period, 1));
        for (int i = 0; i < images.Length; i++)
        {
            Color color = images[i].color;
            color.a = CurrentAlpha;
            images[i].color = color;
        }
    }
}
