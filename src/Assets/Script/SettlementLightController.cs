/*
 * Plays a timed light burst: LightStart runs LightStarting, which drives FastBloom and four light
 * sprites through three phases and then saves a screenshot. Meanwhile Update adds a small random
 * flicker to the alpha of three sprites, using the base colours that the coroutine stores. When
 * hardMode is "in", Start drains saturation, and ColorCorrectionOvering or Againin later restore
 * it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using BMSLib;

public class SettlementLightController : MonoBehaviour {

    public FastBloom crameBloom;

    public ColorCorrectionCurves colorCorrectionCurves;


    private SongInfoPackageScript  songInfoPackageObject;

    public SpriteRenderer light01;
    public SpriteRenderer light02;
    public SpriteRenderer lightUp;
    public SpriteRenderer lightEx;


	/// <summary>
	/// These are phase lengths in seconds. Phase 3 ends when the shared timer reaches step3Time, so
	/// it lasts about 5 - 0.83 = 4.17 s after phase 2.
	/// </summary>
	private float step1Time = 0.06f;
	private float step2Time = 0.83f;
	private float step3Time = 5;

	public Vector2 shineOffset = new Vector2(-0.05f, 0.05f);
	public float shineInterval = 0.05f;

    /// <summary>
    /// These are the base colours for the flicker in Update. They stay default transparent black
    /// until LightStarting first writes them.
    /// </summary>
    private Color color02;
    private Color colorUp;
    private Color colorEx;

	// Use this for initialization
	void Start () {
        crameBloom.intensity = 0;
        light01.color = Color.clear;
        light02.color = Color.clear;
        lightUp.color = Color.clear;
        lightEx.color = Color.clear;
        songInfoPackageObject = FindObjectOfType<SongInfoPackageScript>();

        if (songInfoPackageObject != null && songInfoPackageObject.songInfoCore.hardMode == "in")
        {
            colorCorrectionCurves.enabled = true;
            colorCorrectionCurves.saturation = 0;
        }
    }

	/// <summary>
	/// This counts down to the next flicker. When it runs out, each alpha gets a fresh random
	/// offset in shineOffset (half that range for lightEx), and the countdown restarts at
	/// shineInterval.
	/// </summary>
	private float shineShift;
	void Update()
	{
		if (shineShift > 0)
		{
			shineShift -= Time.deltaTime;
		}else
		{
			shineShift = shineInterval;
			var colorTemp = color02;
			colorTemp.a += Random.Range(shineOffset[0], shineOffset[1]);
			light02.color = colorTemp;
			colorTemp = colorUp;
			colorTemp.a += Random.Range(shineOffset[0], shineOffset[1]);
			lightUp.color = colorTemp;
			colorTemp = colorEx;
			colorTemp.a += Random.Range(shineOffset[0] / 2, shineOffset[1] / 2);
			lightEx.color = colorTemp;
		}
	}

    public void LightStart()
    {
        StartCoroutine(LightStarting());

        if (songInfoPackageObject != null)
        {
            // Saturation comes back after phase 1 only when hardMode is "in" and GetRankGrade
            // returns 0. Otherwise it stays drained until Againin is called.
            int gradeInt = JudgeGrade.GetRankGrade(songInfoPackageObject.songInfoCore.SyncNumberThis);
            if (songInfoPackageObject.songInfoCore.hardMode == "in" && gradeInt == 0)
            {
                StartCoroutine(ColorCorrectionOvering());
            }
        }
    }

    IEnumerator LightStarting()
    {
        crameBloom.enabled = true;

        float timeShift = 0;

        timeShift = 0;
        // Phase 1 fades everything in together and raises bloom to 1.6. The base colours are
        // captured every frame so that the flicker follows the fade.
        while (timeShift < step1Time)
        {
            var progress = timeShift / step1Time;
            crameBloom.intensity = 1.6f * progress;
            light01.color = new Color(1, 1, 1, progress);
            light02.color = new Color(1, 1, 1, progress);
            lightUp.color = new Color(1, 1, 1, progress);
            lightEx.color = new Color(1, 1, 1, progress);
            color02 = light02.color;
            colorUp = lightUp.color;
            colorEx = lightEx.color;
            yield return 0;

            timeShift += Time.deltaTime;
        }

        light01.color = Color.white;
        light02.color = Color.white;
        lightUp.color = Color.white;
        lightEx.color = Color.white;

        // Phase 2 fades light01 out and dims lightUp to 0.9. Bloom follows the eased curve
        // measured against step3Time, not step2Time.
        timeShift = 0;
        while (timeShift < step2Time)
        {
            var progress = timeShift / step2Time;
            crameBloom.intensity = 1.6f * (1f - Musync.SimpleTween.PowFastInSlowOut(3, (timeShift / step3Time)));
            light01.color = new Color(1, 1, 1, 1 - progress);
            lightUp.color = new Color(1, 1, 1, 1 - 0.1f * progress);
            colorUp = lightUp.color;
            yield return 0;

            timeShift += Time.deltaTime;
        }

        light01.color = Color.clear;
        lightUp.color = new Color(1, 1, 1, 0.9f);

        // timeShift is not reset here, so the bloom curve carries on from where phase 2 left it
        // and ends at 1.6 * (1 - PowFastInSlowOut(3, 1)).
        while (timeShift < step3Time)
        {
            crameBloom.intensity = 1.6f * (1f - Musync.SimpleTween.PowFastInSlowOut(3, (timeShift / step3Time)));
            yield return 0;

            timeShift += Time.deltaTime;
        }

        ScreenCapture.CaptureScreenshot("screenshot.png");

        crameBloom.enabled = false;
    }


    /// <summary>
    /// This waits the length of phase 1, then restores full saturation and disables the effect.
    /// </summary>
    IEnumerator ColorCorrectionOvering()
    {
        yield return new WaitForSeconds(step1Time);
        colorCorrectionCurves.saturation = 1;
        colorCorrectionCurves.enabled = false;
    }

    public void Againin()
    {
        StartCoroutine(ColorCorrectionOvering2());
    }

    /// <summary>
    /// Saturation fades from 0 to 1 over one second. For example, 0.25 s in, saturation is 0.25.
    /// </summary>
    IEnumerator ColorCorrectionOvering2()
    {
        var time = 1f;
        var timeShift = 0f;
        while (timeShift < time)
        {
            var progress = timeShift / time;

            colorCorrectionCurves.saturation = progress;

            yield return null;

            timeShift += Time.deltaTime;
        }
        colorCorrectionCurves.saturation = 1;
        colorCorrectionCurves.enabled = false;
    }
}
