/*
 * On each new beat, shuffles the stars' stored base positions among them. Each star is then placed
 * at its base plus a random offset along changeRange, with a random z rotation.
 */
using UnityEngine;

public class ALVOVIO_BeatStarScript:MonoBehaviour{

	[SerializeField]
	ALVOVIO_SongPlayer songPlayer;

	[SerializeField]
	Transform[] starTrans;

	public Vector3 changeRange;

	Vector3[] starOrgPositions;

	// Use this for initialization
	void Start(){
		starOrgPositions = new Vector3[starTrans.Length];
		for(int i = 0; i < starOrgPositions.Length; i++){
			starOrgPositions[i] = starTrans[i].position;
		}
	}

	long beatCount;

	// Update is called once per frame
	void Update(){
		if(songPlayer.PlayTicks < 0)
			return;
		// beatCount starts at 0, so the first shuffle happens at beat 1.
		long currentBeatCount = songPlayer.PlayTicks / songPlayer.BeatTimeL;
		if(currentBeatCount != beatCount){
			beatCount = currentBeatCount;
			for(int i = 0; i < starOrgPositions.Length; i++){
				int randomI = Random.Range(0, starOrgPositions.Length);
				Vector3 starOrgPosition = starOrgPositions[randomI];
				starOrgPositions[randomI] = starOrgPositions[i];
				starOrgPositions[i] = starOrgPosition;
			}
			for(int i = 0; i < starOrgPositions.Length; i++){
				// A single random factor scales the whole vector, so the offset lies on the line
				// through changeRange, between −1 and 1 times it.
				starTrans[i].position = starOrgPositions[i] + Random.Range(-1f, 1f) * changeRange;
				Vector3 angles = starTrans[i].rotation.eulerAngles;
				// The integer range yields 0 to 364 degrees.
				angles.z = Random.Range(0, 365);
				starTrans[i].rotation = Quaternion.Euler(angles);
			}
		}
	}
}
