/*
 * Drives one audience figure: placement by seat, idle turning, jumps, walking toward an upcoming
 * note's track, and riding along a long note's path. SetSeatIndex must run first, because it
 * supplies songPlayer and the jump curve and fixes the figure type. Seats 0–3 become idle figures
 * and seats 4–5 become walkers. Update layers walking, a short z-offset jump, sprite cycling and
 * long-note motion. Each mode is started by WelcomNoteTrack, PlayBeatJump, PlayKnockJump or
 * LongJumping, and ends on arrival, on a knock or through StopJumping.
 */
using UnityEngine;
using Random = UnityEngine.Random;

public class UIE_BeatPeopleScript : MonoBehaviour {
	public SpriteRenderer	peopleRenderer;
	public Sprite[] peopleSprites;

	private int[] moveSpriteIndexs;
	/// <summary>
	/// Each array lists indices into peopleSprites; the walking arrays repeat their first frame to
	/// form a four-step cycle.
	/// </summary>
	private int[] walkLeftIndexs = new int[] { 3, 4, 3, 5 };
	private int[] walkRightIndexs = new int[] { 6, 7, 6, 8 };
	private int[] standBackIndexs = new int[] { 9 };
	private int[] walkUpIndexs = new int[] { 10, 11 };
	private int[] lastWalkIndexs;

	internal Transform trans;
	internal AnimationCurve knockJumpCurve;
	/// <summary>
	/// Starts above jumpingWithTime, so no jump plays until PlayBeatJump or PlayKnockJump resets it
	/// to zero.
	/// </summary>
	private float jumpingShift = 1f;
	private float jumpHeight = 400f;
	internal const float jumpingWithTime = 0.25f;
	private float turnBodyShift = 1f;
	private float turnBodyWithTime = 1f;

	private int peopleType;
	private int peopleSpriteIndex;

	private long foremostInsertTime;
	private float foremostPositionX;

	// 纵坐标
	private float organiZ;

	private UIE_SongPlayer songPlayer;

	private UIE_LongNoteScript longNoteScript;
	private BMSLib.LongNote longNote;
	private float startX;
	private float moveX;
	private long longNoteMoveInsertTime;
	private float longNoteMoveElapsedTime;
	private int longNoteMoveSubI;

	private bool canMove;

	private void Awake() {
		trans = transform;
		turnBodyWithTime = Random.Range(0.5f, 2f);
	}

	internal void SetSeatIndex(int seatIndex, UIE_TouchController touchController) {
		songPlayer = touchController.songPlayer;
		knockJumpCurve = touchController.knockJumpCurve;

		switch (seatIndex) {
			case 0: {
				SetPeopleType(0);
				trans.position = new Vector3(-290f, -135f, -80f);
				break;
			}
			case 1: {
				SetPeopleType(0);

				trans.position = new Vector3(-220f, -70f, -138f);
				break;
			}
			case 2: {
				SetPeopleType(0);
				trans.position = new Vector3(220f, -70f, -138f);
				break;
			}
			case 3: {
				SetPeopleType(0);
				trans.position = new Vector3(295f, -135f, -80f);
				break;
			}
			case 4: {
				SetPeopleType(1);

				trans.position = new Vector3(-173f, -262f, 65f);
				break;
			}
			case 5: {
				SetPeopleType(1);

				trans.position = new Vector3(173f, -262f, 65f);
				break;
			}
		}
		peopleRenderer.sprite = peopleSprites[0];

		organiZ = trans.position.z;

		canMove = false;
	}

	private void SetPeopleType(int peopleType) {
		this.peopleType = peopleType;

		if (peopleType == 0) {
			// Type 0 keeps only every third sprite (indices 0, 3, 6, 9), so the assigned array
			// needs at least ten entries; the random pick in Update then chooses among these four.
			Sprite[] sprites = new Sprite[4];
			for (int i = 0; i < sprites.Length; i++) {
				sprites[i] = peopleSprites[i * 3];
			}
			peopleSprites = sprites;

			peopleRenderer.sortingOrder = 2;
		} else if (peopleType == 1) {
			moveSpriteIndexs = standBackIndexs;
			jumpHeight = 350f;
			peopleRenderer.sortingOrder = 30;
			// Zero makes the frame cycle in Update advance on every call until walking sets a real
			// interval.
			turnBodyWithTime = 0;
		}
	}

	internal void WelcomNoteTrack(long foremostInsertTime, int track) {
		this.foremostInsertTime = foremostInsertTime;
		this.foremostPositionX = songPlayer.TouchPeopleX[track];

		canMove = true;
	}

	// Update is called once per frame
	private void Update () {
		if (songPlayer.PlayTicks < 0) {
			return;
		}

		Vector3 pos = trans.localPosition;

		if (canMove && peopleType == 1 && longNoteScript == null) {
			float dis = foremostPositionX - trans.localPosition.x;
			// Speed chosen to reach the target x exactly at foremostInsertTime, with ticks divided
			// by 10,000,000 to match Time.deltaTime.
			float speedX = (foremostPositionX - trans.localPosition.x) / ((foremostInsertTime - songPlayer.PlayTicks) / 10000000f);
			float sign = Mathf.Sign(speedX);
			float autodis = Mathf.Abs(speedX);
			// Enforces a minimum speed of 40 while keeping the direction, e.g. 10 units to cover
			// in 1 unit of time gives 40, not 10.
			speedX = autodis < 40f ? sign * 40f : speedX;
			int[] indexs = sign > 0f ? walkRightIndexs : walkLeftIndexs;
			// On a direction change the interval is set equal to the elapsed counter, so the frame
			// check below advances the sprite at once. Otherwise faster walking shortens the
			// interval, e.g. speed 120 gives 12 / 120 = 0.1.
			turnBodyWithTime = moveSpriteIndexs != indexs ? turnBodyShift : 12 / autodis;
			moveSpriteIndexs = indexs;
			
			float curDis = speedX * Time.deltaTime;
			// If this step would pass the target, the figure snaps onto it and stands; canMove
			// stays true, so later frames reach this branch again with zero distance.
			if (Mathf.Abs(curDis) < Mathf.Abs(dis)) {
				pos.x += curDis;
			} else {
				pos.x += dis;
				moveSpriteIndexs = standBackIndexs;
				turnBodyWithTime = 0;
			}
			trans.localPosition = pos;
		}

		if (jumpingShift < jumpingWithTime && longNoteScript == null) {
			jumpingShift += Time.deltaTime;
			// Over the 0.25-long jump the curve is sampled from 0 to 0.1. Its value, scaled by
			// jumpHeight (400, or 350 for type 1), is subtracted from the resting z.
			pos.z = organiZ - knockJumpCurve.Evaluate(jumpingShift / 2.5f) * jumpHeight;
			trans.localPosition = pos;
		} else {
			if (peopleType == 0) {
				if (turnBodyShift < turnBodyWithTime) {
					turnBodyShift += Time.deltaTime;
				} else {
					turnBodyShift = 0f;
					// Idle figures show a random sprite after a random 0.5–2 wait.
					turnBodyWithTime = Random.Range(0.5f, 2f);

					int index = Random.Range(0, peopleSprites.Length);
					peopleRenderer.sprite = peopleSprites[index];
				}
			}
		}

		if (peopleType == 1) {
			if (turnBodyShift < turnBodyWithTime) {
				turnBodyShift += Time.deltaTime;
			} else {
				turnBodyShift = 0f;
				// The modulo keeps the index valid when moveSpriteIndexs is replaced by a shorter
				// array, e.g. index 3 of a walk cycle followed by standBackIndexs gives 4 % 1 = 0.
				peopleSpriteIndex = ++peopleSpriteIndex % moveSpriteIndexs.Length;
				peopleRenderer.sprite = peopleSprites[moveSpriteIndexs[peopleSpriteIndex]];
			}
		}

		if (longNoteScript != null) {
			// At most one sub-segment starts per frame, once its InsertTime has passed.
			if (longNoteMoveSubI < longNote.SubCount && longNote.SubList[longNoteMoveSubI].InsertTime < songPlayer.PlayTicks) {
				GoOn(longNote.SubList[longNoteMoveSubI]);
				longNoteMoveSubI++;
			}
			if (moveX != 0)
			{
				// Linear interpolation over the current segment, e.g. startX -100, moveX 200 and
				// half of the elapsed time gone put x at 0.
				pos.x = startX + (songPlayer.PlayTicks - longNoteMoveInsertTime) / longNoteMoveElapsedTime * moveX;
				trans.localPosition = pos;
			}

			// Ends the ride when the long note is no longer held, or when the current segment's
			// span has passed (before any segment, the whole note's span).
			if (!longNote.Knocking || longNoteMoveInsertTime + longNoteMoveElapsedTime < songPlayer.PlayTicks) {
				StopJumping();
			}
		}
    }

	internal void PlayBeatJump() {
		jumpingShift = 0f;
	}

	internal void PlayKnockJump() {
		jumpingShift = 0f;

		moveSpriteIndexs = standBackIndexs;
		turnBodyWithTime = 0;
		canMove = false;
	}

	internal void LongJumping(UIE_LongNoteScript longNoteScript) {
		this.longNoteScript = longNoteScript;

		longNote = longNoteScript.longNote;
		startX = songPlayer.TouchPeopleX[longNote.Track];
		moveX = 0;

		longNoteMoveSubI = 0;
		longNoteMoveInsertTime = longNote.InsertTime;
		longNoteMoveElapsedTime = longNote.ElapsedTime;

		moveSpriteIndexs = walkUpIndexs;
		turnBodyWithTime = 0.08f;
		// Setting the counter equal to the interval shows the first walk-up frame on the next
		// Update; after that, frames change every 0.08.
		turnBodyShift = turnBodyWithTime;

		Vector3 pos = trans.localPosition;
		pos.z = 35f;
		trans.localPosition = pos;
	}

	private void GoOn(BMSLib.LongNoteSub longNoteSub) {
		startX = songPlayer.TouchPeopleX[longNoteSub.Track];
		moveX = songPlayer.TouchPeopleX[longNoteSub.EndTrack] - songPlayer.TouchPeopleX[longNoteSub.Track];
		longNoteMoveInsertTime = longNoteSub.InsertTime;
		longNoteMoveElapsedTime = longNoteSub.ElapsedTime;
	}

	/// <summary>
	/// Puts z back to the seat's resting value and leaves the figure standing until WelcomNoteTrack
	/// enables walking again.
	/// </summary>
	public void StopJumping() {
		longNoteScript = null;
		longNote = null;

        Vector3 pos = trans.localPosition;
		pos.z = organiZ;
		trans.localPosition = pos;

		moveSpriteIndexs = standBackIndexs;
		turnBodyWithTime = 0f;
		canMove = false;
	}
}
