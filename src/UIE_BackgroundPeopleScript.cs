/*
 * Animates two background figures on a looping sprite cycle locked to the song's tick position. It
 * also swaps both figures between a normal and a Max sprite set at scheduled times. Switch times
 * queued by AddFireTime are applied in order, each only when the loop wraps, so a switch never
 * lands mid-cycle. defaultFire chooses the starting set and must be set before Start runs.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIE_BackgroundPeopleScript : MonoBehaviour {
	public UIE_SongPlayer songPlayer;

	public SpriteRenderer leftChefRenderer;
	public GameObject	leftChefFrontDisplay;
	public SpriteRenderer rightChefRenderer;

	private Sprite[] leftSprites;
	public Sprite[] leftNorSprites;
	public Sprite[] leftMaxSprites;

	private Sprite[] rightSprites;
	public Sprite[] rightNorSprites;
	public Sprite[] rightMaxSprites;

	private Vector3 leftNorPostion = new Vector3(-190f, 143.6f, 525f);
	private Vector3 leftMaxPostion = new Vector3(-178.6f, 144.45f, 525f);
	private Vector3 leftFrontMaxPostion = new Vector3(0.06f, -0.075f, 0f);

	/// <summary>
	/// Length of one animation loop in ticks. Start divides it by 10,000,000 and by the frame
	/// count, e.g. 8 normal sprites give 80,000,000 / 10,000,000 / 8 = 1 per frame.
	/// </summary>
	private long chefAniTL = 80000000L;

	private float framePlayShift;
	private float lastFramePlayShift;

	private float leftFrameTime;
	private float rightFrameTime;

	internal bool defaultFire;
	private List<long> fireTimeList;
	private List<bool> fireTimeIsFireList;
	private int fireTimeIndex;

	/// <summary>
	/// Keeps two parallel lists indexed together; times must be added in ascending order because
	/// Update consumes them one at a time from the front.
	/// </summary>
	internal void AddFireTime(long insertTime, bool on) {
		if (fireTimeList == null) {
			fireTimeList = new List<long>();
			fireTimeIsFireList = new List<bool>();
		}

		fireTimeList.Add(insertTime);
		fireTimeIsFireList.Add(on);
	}

	// Use this for initialization
	private void Start () {
		// Frame times come from the normal sprite counts only, so each Max array needs at least as
		// many sprites, or the index computed in Update runs past its end.
		leftFrameTime = chefAniTL / 10000000f / leftNorSprites.Length;
		rightFrameTime = chefAniTL / 10000000f / rightNorSprites.Length;

		if (!defaultFire) {
			leftChefRenderer.transform.localPosition = leftNorPostion;

			leftSprites = leftNorSprites;
			rightSprites = rightNorSprites;
		} else {
			leftChefRenderer.transform.localPosition = leftMaxPostion;
			leftChefFrontDisplay.transform.localPosition = leftFrontMaxPostion;

			leftSprites = leftMaxSprites;
			rightSprites = rightMaxSprites;
		}
		leftChefRenderer.sprite = leftSprites[0];
		rightChefRenderer.sprite = rightSprites[0];
	}
	
	// Update is called once per frame
	private void Update () {
		if (songPlayer.PlayTicks < 0) {
			return;
		}
		if (leftChefFrontDisplay.activeSelf && songPlayer.PlayTicks > 0) {
			leftChefFrontDisplay.SetActive(false);
		}

		// Position inside the current loop, from 0 up to just under 8.
		framePlayShift = (songPlayer.PlayTicks % chefAniTL) / 10000000f;

		// framePlayShift dropping below its previous value means the loop has just wrapped; at
		// most one queued switch is applied per frame.
		if (fireTimeList != null && fireTimeIndex < fireTimeList.Count && fireTimeList[fireTimeIndex] < songPlayer.PlayTicks && framePlayShift < lastFramePlayShift) {
			if (!fireTimeIsFireList[fireTimeIndex]) {
				leftChefRenderer.transform.localPosition = leftNorPostion;

				leftSprites = leftNorSprites;
				rightSprites = rightNorSprites;
			} else {
				leftChefRenderer.transform.localPosition = leftMaxPostion;

				leftSprites = leftMaxSprites;
				rightSprites = rightMaxSprites;
			}

			fireTimeIndex++;
		}

		if (lastFramePlayShift != framePlayShift) {
			// Dividing the loop position by the frame time picks the frame, e.g. 3.5 / 1 selects
			// sprite 3.
			leftChefRenderer.sprite = leftSprites[(int)(framePlayShift / leftFrameTime)];
			rightChefRenderer.sprite = rightSprites[(int)(framePlayShift / rightFrameTime)];
		}

		lastFramePlayShift = framePlayShift;
	}
}
