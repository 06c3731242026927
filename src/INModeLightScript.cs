/*
 * Scrolls four rows of cloud sprites leftward, snapping each back to a start x once it passes a
 * limit, and replays an audio cue on a timer by alternating two sources. Start clones each row's
 * template cloud into evenly spaced copies and wraps every sprite in a CloudLight. It also stores
 * the starting alpha of rows 2 and 3, so the two fade coroutines can hide and restore them.
 * Toggling enabled starts and stops Update, and exiting also hides every cloud after a delay.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class INModeLightScript : MonoBehaviour {
	/// <summary>
	/// Needs at least two sources: each play swaps them, so consecutive plays alternate between
	/// them.
	/// </summary>
	public CriAtomSource[] inAudios;
	/// <summary>
	/// Countdown to the next cue: the first play comes 1.5 s after enabling, then every 34 s.
	/// ExitingInMode resets it to 1.5.
	/// </summary>
	float audioShift = 1.5f;

	public Sprite[] blackOrLightBg;

	internal int infoTopSorting;

	/// <summary>
	/// These per-row arrays are indexed by row number, so each needs at least four entries to match
	/// cloudLights.
	/// </summary>
	public int[] lifeCount = new int[] { 2, 2, 3, 2 };
	public float[] cloudWidth = new float[] { 5.4f, 7, 4, 7.6f };
	public float[] startPosition = new float[] { 6, 6.4f, 4.8f, 6.2f };
	public float[] overX = new float[] { -6, -6.5f, -4.6f, -7 };
	public float[] speed = new float[] { -30, -70, -140, -200 };

	public GameObject[] clouds;
	List<CloudLight>[] cloudLights = new List<CloudLight>[4];

	/// <summary>
	/// alphas[mode] holds the original alpha of each cloud in row 2 + mode. Fades scale these
	/// stored values rather than the current color, so repeated fades don't compound.
	/// </summary>
	float[][] alphas = new float[2][];

	void Start() {
		for (int lightNumber = 0; lightNumber < cloudLights.Length; lightNumber++) {
			cloudLights[lightNumber] = new List<CloudLight>();
			for (int lifeNumber = 0; lifeNumber < lifeCount[lightNumber]; lifeNumber++) {
				GameObject cloud = clouds[lightNumber];
				if (lifeNumber != 0) {
					cloud = Instantiate(cloud);
					cloud.transform.parent = clouds[lightNumber].transform.parent;
					// Copies sit to the right of the template, one row width apart. For example,
					// row 0's copy 1 is placed 5.4 units right.
					cloud.transform.localPosition = clouds[lightNumber].transform.localPosition + new Vector3(cloudWidth[lightNumber] * lifeNumber, 0, 0);
					cloud.transform.localScale = clouds[lightNumber].transform.localScale;
				}
				cloudLights[lightNumber].Add(new CloudLight(cloud, lightNumber, this));
			}
		}

		for (int mode = 0; mode < alphas.Length; mode++) {
			alphas[mode] = new float[cloudLights[2 + mode].Count];
			for (int lifeNumber = 0; lifeNumber < alphas[mode].Length; lifeNumber++) {
				alphas[mode][lifeNumber] = cloudLights[2 + mode][lifeNumber].spriteRenderer.color.a;
				cloudLights[2 + mode][lifeNumber].spriteRenderer.sortingOrder = infoTopSorting + 10 + mode;
			}
		}
	}

	void Update() {
		audioShift -= Time.deltaTime;
		if (audioShift < 0) {
			audioShift = 34;
			inAudios[0].cueName = "selectSong_inHard_infernoEX";
			inAudios[0].Play();
			CriAtomSource tmp = inAudios[0];
			inAudios[0] = inAudios[1];
			inAudios[1] = tmp;
		}

		for (int lightNumber = 0; lightNumber < cloudLights.Length; lightNumber++) {
			for (int lifeNumber = 0; lifeNumber < cloudLights[lightNumber].Count; lifeNumber++) {
				cloudLights[lightNumber][lifeNumber].Update(Time.deltaTime);
				if (cloudLights[lightNumber][lifeNumber].Over) {
					cloudLights[lightNumber][lifeNumber].Restart();
				}
			}
		}
	}

	internal void EnterInModeLight() {
		enabled = true;
		for (int lightNumber = 0; lightNumber < cloudLights.Length; lightNumber++) {
			// Lists exist only after Start, so entering earlier skips the clouds instead of
			// throwing.
			if (cloudLights[lightNumber] != null) {
				for (int lifeNumber = 0; lifeNumber < cloudLights[lightNumber].Count; lifeNumber++) {
					cloudLights[lightNumber][lifeNumber].gameObject.SetActive(true);
					if (lightNumber > 1) {
						cloudLights[lightNumber][lifeNumber].spriteRenderer.sortingOrder = infoTopSorting + 10 + lightNumber;
					}
				}
			}
		}
	}

	internal void ExitInModeLight() {
		enabled = false;
		StartCoroutine(ExitingInMode());
	}
	IEnumerator ExitingInMode() {
		float time = 1.5f;
		// Clouds keep their last positions for 1.5 s after Update stops, then are hidden.
		yield return new WaitForSeconds(time);
		for (int lightNumber = 0; lightNumber < cloudLights.Length; lightNumber++) {
			if (cloudLights[lightNumber] != null) {
				for (int lifeNumber = 0; lifeNumber < cloudLights[lightNumber].Count; lifeNumber++) {
					cloudLights[lightNumber][lifeNumber].gameObject.SetActive(false);
				}
			}
		}
		audioShift = 1.5f;
	}

	internal void InModeSelectCurrentSong() {
		StartCoroutine(InModeSelectingCurrentSong());
	}
	IEnumerator InModeSelectingCurrentSong() {
		float time = 0.26f;
		// Over 0.26 s, progress runs from 0 to just under 1. At 0.13 s a cloud's alpha is half its
		// stored value. The loop ends before progress reaches 1, so alpha never quite hits 0.
		for (float timeShift = 0; timeShift < time; timeShift += Time.deltaTime) {
			float progress = timeShift / time;
			for (int mode = 0; mode < alphas.Length; mode++) {
				for (int lifeNumber = 0; lifeNumber < alphas[mode].Length; lifeNumber++) {
					// The color is rebuilt as white, replacing any tint with only the scaled
					// alpha.
					cloudLights[2 + mode][lifeNumber].spriteRenderer.color = new Color(1, 1, 1, alphas[mode][lifeNumber] * (1 - progress));
				}
			}
			yield return 0;
		}
	}

	internal void InModeSelectCurrentSongBack() {
		StartCoroutine(InModeSelectCurrentSongBacking());
	}
	IEnumerator InModeSelectCurrentSongBacking() {
		float time = 0.26f;
		for (float timeShift = 0; timeShift < time; timeShift += Time.deltaTime) {
			float progress = timeShift / time;
			for (int mode = 0; mode < alphas.Length; mode++) {
				for (int lifeNumber = 0; lifeNumber < alphas[mode].Length; lifeNumber++) {
					// This is the reverse ramp. The last frame is still below full progress, so
					// alpha ends slightly under the stored value.
					cloudLights[2 + mode][lifeNumber].spriteRenderer.color = new Color(1, 1, 1, alphas[mode][lifeNumber] * progress);
				}
			}
			yield return 0;
		}
	}



	/// <summary>
	/// One cloud sprite; no is its row and indexes the parent's startPosition, overX and speed
	/// arrays.
	/// </summary>
	class CloudLight {
		internal GameObject gameObject;
		INModeLightScript inModeLightScript;
		Transform trans;
		internal SpriteRenderer spriteRenderer;

		int no;

		internal CloudLight(GameObject gameObject, int no, INModeLightScript inModeLightScript) {
			this.gameObject = gameObject;
			this.trans = gameObject.transform;
			this.spriteRenderer = gameObject.GetComponent<SpriteRenderer>();
			this.spriteRenderer.enabled = true;
			this.inModeLightScript = inModeLightScript;
			this.no = no;
		}

		internal bool Over { get; private set; }

		internal void Restart() {
			trans.localPosition = new Vector3(inModeLightScript.startPosition[no], trans.localPosition.y, trans.localPosition.z);
			Over = false;
		}

		internal void Update(float elapsedTime) {
			// The limit is tested before moving, so a cloud travels one more frame past overX
			// before Restart snaps it back.
			if (trans.localPosition.x < inModeLightScript.overX[no]) {
				Over = true;
			}
			// Negative speeds move clouds left. With speed -30, a 0.1 s frame shifts a cloud by
			// -3.
			trans.Translate(elapsedTime * inModeLightScript.speed[no], 0, 0);
		}
	}
}
