/*
 * Sways a character's head between its rest position and an offset, one move per half beat
 * (waverBeatSize 2). A BPM above 190 at Start halves the BPM used from then on. Animal variants do
 * not move the head; instead they change face sprites every waverBeatSize moves.
 */
using Musync;
using UnityEngine;

public class ALVOVIO_BeatBabyScript:MonoBehaviour{

	public ALVOVIO_SongPlayer songPlayer;
	public Transform headTrans;

	Vector3 startPosition;
	Vector3 orgPosition;
	Vector3 waverPosition;

	[SerializeField]
	bool isAnimal;
	[SerializeField]
	SpriteRenderer faceRenderer;
	[SerializeField]
	Sprite[] faceSprites;

	[SerializeField]
	bool isLeft = true;

	float currentBpm;
	bool bpmReduceHalf;

	Vector3 targetPosition = new Vector3(0.3f, -0.23f, 0);
	int waverBeatSize = 2;

	long waverCount;
	long waverStartTime;
	long waverTime;

	bool toDown = true;

	void Start(){
		bpmReduceHalf = songPlayer.BPM > 190 ? true : false;
		currentBpm = songPlayer.BPM;
		currentBpm = bpmReduceHalf ? currentBpm / 2 : currentBpm;
		// At 120 BPM: 60 × 10,000,000 / 120 = 5,000,000, and halved that gives 2,500,000 ticks per
		// move. At 200 BPM the halved rate of 100 gives 3,000,000.
		waverTime = (long)(60f * 10000000 / currentBpm) / waverBeatSize;
		orgPosition = headTrans.localPosition;
		// A right-side character mirrors the x offset and uses 96% of it.
		targetPosition.x = isLeft ? targetPosition.x : -targetPosition.x;
		targetPosition = isLeft ? targetPosition : 0.96f * targetPosition;
		waverPosition = orgPosition + targetPosition;
	}

	void Update(){
		if(songPlayer.PlayTicks < 0)
			return;
		long waverCount = (songPlayer.PlayTicks / waverTime);
		// waverTime is recomputed only when the count changes, so a BPM change affects the next
		// move rather than the current one.
		if(waverCount != this.waverCount){
			currentBpm = songPlayer.BPM;
			currentBpm = bpmReduceHalf ? currentBpm / 2 : currentBpm;
			waverTime = (long)(60f * 10000000 / currentBpm) / waverBeatSize;
			this.waverCount = waverCount;
			waverStartTime = songPlayer.PlayTicks;
			// Odd counts move toward the offset; even counts move back to rest.
			toDown = this.waverCount % 2 == 1;
			startPosition = toDown ? orgPosition : waverPosition;
			targetPosition = toDown ? waverPosition : orgPosition;
			if(isAnimal)
				faceRenderer.sprite = faceSprites[(int)(this.waverCount / waverBeatSize) % faceSprites.Length];
		}
		// A waverStartTime of 0 means no move has started yet, so the head stays still.
		if(!isAnimal && waverStartTime > 0){
			float rate = (songPlayer.PlayTicks - waverStartTime) / (float)waverTime;
			if(rate < 1){
				rate = toDown ? SimpleTween.SinSlowInFastOut(rate) : SimpleTween.SinFastInSlowOut(rate);
				headTrans.localPosition = Vector3.Lerp(startPosition, targetPosition, rate);
			}
		}
	}

	/// <summary>
	/// Moves the chosen sprite into slot 0 and shows it, and stores the sprite that was showing in
	/// the chosen slot.
	/// </summary>
	internal void ChangeFace(int randomFaceIndex){
		if(!isAnimal){
			faceSprites[0] = faceSprites[randomFaceIndex];
			faceSprites[randomFaceIndex] = faceRenderer.sprite;
			faceRenderer.sprite = faceSprites[0];
		}
	}
}
