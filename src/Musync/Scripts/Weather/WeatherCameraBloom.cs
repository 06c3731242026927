/*
 * Animates the intensity of a FastBloom camera effect through a list of keyframes. The constructor
 * turns the raw tick times into seconds by dividing by 10,000,000. The first Update enables the
 * effect. Each Update then lerps between the current pair of keyframes and moves to the next pair
 * when a segment ends. Once the whole span has passed, the effect is disabled and NeedRunning
 * turns false.
 */
using UnityEngine;
using UnityStandardAssets.ImageEffects;

namespace Musync.Scripts.Weather
{
public class WeatherCameraBloom : WeatherEntity
{
    private float[] times;
    private float[] intensitys;

    private FastBloom fastBloomScript;
    private float startIntensity;
    private float targetIntensity;

    private float elapsedTime;
    private float changeShift;
    private int subIndex;
    private float subTime;
    private float subShift;

    public WeatherCameraBloom(long[] times, float[] intensitys, FastBloom fastBloomScript)
    {
        // InsertTime keeps the raw tick value, while the times array holds seconds. At least two
        // keyframes are needed, because times[1] and intensitys[1] are read below.
        InsertTime = times[0];
        this.times = new float[times.Length];
        for (int i = 0; i < times.Length; i++)
            this.times[i] = times[i] / 10000000.0f;
        this.intensitys = intensitys;

        this.fastBloomScript = fastBloomScript;
        NeedRunning = true;

        elapsedTime = this.times[times.Length - 1] - this.times[0];
        changeShift = 0;
        subIndex = 0;
        subTime = this.times[1] - this.times[0];
        subShift = 0;
        startIntensity = intensitys[0];
        targetIntensity = intensitys[1];
    }

    public override void Update(float deltaTime)
    {
        // changeShift is still 0 only before any time has been added, so this branch marks the
        // first frame.
        if (changeShift == 0)
        {
            fastBloomScript.enabled = true;
            fastBloomScript.intensity = startIntensity;
        }
        changeShift += deltaTime;
        subShift += deltaTime;

        // Mathf.Lerp clamps its factor to 0..1, so an overshoot holds the target. For example,
        // with subTime 2 and subShift 0.5, the intensity is a quarter of the way from start to
        // target.
        fastBloomScript.intensity = Mathf.Lerp(startIntensity, targetIntensity, subShift / subTime);
        if (subShift > subTime)
        {
            subIndex++;
            // After the last segment no pair is loaded, so subShift keeps growing and the
            // intensity stays at the final value until the span ends.
            if (subIndex + 1 < times.Length)
            {
                subTime = times[subIndex + 1] - times[subIndex];
                subShift = 0;
                startIntensity = intensitys[subIndex];
                targetIntensity = intensitys[subIndex + 1];
            }
        }
        if (changeShift > elapsedTime)
        {
            NeedRunning = false;
            fastBloomScript.enabled = false;
        }
    }
}
}
