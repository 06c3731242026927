/*
 * A pooled beat line that scrolls toward the deadline. Reset caches its references and sets an
 * expiry 3,000,000 ticks after the line's time. Update positions the line each frame. Once the
 * line passes, it triggers one shared face change on every beat baby. After expiry it returns
 * itself to the factory. Knock always reports true, and Lost does nothing.
 */
using BMSLib;
using UnityEngine;

public class ALVOVIO_BeatLineScript:MonoBehaviour,INoteEntityScript{

	public SpriteRenderer beatLineRenderer;

	Transform trans;

	internal BeatLine beatLine;
	ALVOVIO_SongPlayer songPlayer;

	bool knocked;

	ALVOVIO_BeatBabyScript[] beatBabyScripts;

	long overTime;

	public void Reset(){
		// The lookup runs only on the first Reset; reused pooled lines keep their cached
		// references.
		if(songPlayer == null){
			songPlayer = beatLine.bmsPlayer as ALVOVIO_SongPlayer;
			trans = transform;
			beatBabyScripts = FindObjectsOfType<ALVOVIO_BeatBabyScript>();
		}
		knocked = false;
		overTime = beatLine.InsertTime + 3000000;
		trans.position = new Vector3(trans.position.x, songPlayer.GetDistance(beatLine.InsertTime), trans.position.z);
	}

	void Update(){
		trans.position = new Vector3(0, songPlayer.GetDistance(beatLine.InsertTime), 0);
		if(!knocked && beatLine.InsertTime < songPlayer.PlayTicks){
			knocked = true;
			// The integer range gives 1 to 3, so slot 0 is never the chosen face.
			int randomFaceIndex = Random.Range(1, 4);
			for(int i = 0; i < beatBabyScripts.Length; i++){
				beatBabyScripts[i].ChangeFace(randomFaceIndex);
			}
		}
		if(overTime < songPlayer.PlayTicks)
			Recycle();
	}

	public bool Knock(long knockTime){
		return true;
	}

	void Recycle(){
		songPlayer.noteFactory.RecycleBeatLine(this);
		this.gameObject.SetActive(false);
	}

	public void Lost(long lostTime){

	}
}
