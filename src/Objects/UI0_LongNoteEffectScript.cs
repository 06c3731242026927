/*
 * Animates the glow for a held long note. SetLongNote binds the note and player, and Play detaches
 * the object onto the note's track at the dead line. Update starts each sub-segment once play time
 * passes it and slides the glow between tracks. Stop lets both sprite loops, which run half a
 * cycle apart, finish their current cycle before Finish reattaches and hides everything.
 */
using UnityEngine;
using BMSLib;

public class UI0_LongNoteEffectScript : MonoBehaviour
{
	private UI0_SongPlayer songPlayer;
	public Transform parentTrans;
	public SpriteRenderer effectSpriteRenderer;
	public SpriteRenderer effectSpriteRendererInv;

	public Sprite[] effectSprites;

	float startX;
	float moveX;

	private LongNote longNote;

	private long insertTime;
	private float elapsedTime;

	private int playSubI=0;

	private bool stoped=false;

	private int frameIndex;
	private float frameShift;
	private float frameTime;
	private int stopFrameIndex;

	internal void SetLongNote(LongNote longNote)
	{
		this.longNote = longNote;
		insertTime = 0;
		frameShift = 0;

		songPlayer = this.longNote.bmsPlayer as UI0_SongPlayer;

		stoped = false;

		// A full cycle of effectSprites spans two beats. For example, with 8 sprites, each frame
		// lasts a quarter beat.
		frameTime = songPlayer.BeatTime /(effectSprites.Length/2);

		effectSpriteRenderer.gameObject.SetActive(false);
		effectSpriteRendererInv.gameObject.SetActive(false);
	}

    private void Update()
    {
        if (longNote != null)
        {
            if (playSubI < longNote.SubCount)
            {
                if (longNote.SubList[playSubI].InsertTime < songPlayer.PlayTicks)
                {
                    GoOn(longNote.SubList[playSubI]);
                    playSubI += 1;
                }
            }
        }

        if (moveX != 0)
        {
            // This is linear progress through the current segment in ticks: 0 at its start and 1
            // after ElapsedTime.
            var shift = ((float)(songPlayer.PlayTicks - insertTime) / elapsedTime);
            transform.position = new Vector3(startX + (moveX * shift), songPlayer.DeadLine, 0);
        }

		// insertTime stays 0 between SetLongNote and Play, so no frames advance before Play.
		if (insertTime > 0)
		{
			frameShift += Time.deltaTime;
			frameIndex=(int)(frameShift/frameTime);

			// The offset renderer appears once the frame index passes half the cycle, which is
			// after one beat.
			if(!stoped&&!effectSpriteRendererInv.enabled&&frameIndex>(effectSprites.Length/2))
			{
				effectSpriteRendererInv.enabled=true;
			}
			if(stoped)
			{
				// Each renderer turns off when it crosses into the next full cycle after the stop.
				// For example, with 8 sprites and stopFrameIndex 5, the main one goes off at frame
				// 8 and the offset one at frame 12.
				if((stopFrameIndex/effectSprites.Length)<(frameIndex/effectSprites.Length))
				{
					effectSpriteRenderer.enabled=false;
				}
				if((stopFrameIndex+effectSprites.Length/2)/effectSprites.Length<(frameIndex+effectSprites.Length/2)/effectSprites.Length)
				{
					effectSpriteRendererInv.enabled=false;
				}
				if(!effectSpriteRenderer.enabled&&!effectSpriteRendererInv.enabled)
				{
					Finish();
				}

			}

			effectSpriteRenderer.sprite = effectSprites[ frameIndex% effectSprites.Length];
			effectSpriteRendererInv.sprite = effectSprites[ (frameIndex+effectSprites.Length/2) % effectSprites.Length];
		}



    }

	public void Play()
	{
		gameObject.SetActive(true);
		startX = songPlayer.TrackX[longNote.Track];

		moveX=0;

		playSubI = 0;

		insertTime = this.longNote.InsertTime;
		elapsedTime = longNote.ElapsedTime;

		frameIndex=0;

		effectSpriteRenderer.gameObject.SetActive(true);
		effectSpriteRendererInv.gameObject.SetActive(true);
		effectSpriteRenderer.enabled = true;
		effectSpriteRendererInv.enabled = false;

		// Detaching keeps the glow at its world position. Finish puts it back under parentTrans.
		transform.parent = null;
		transform.position = new Vector3(startX, songPlayer.DeadLine, 0);
	}

	void GoOn(LongNoteSub longNoteSub)
	{
		startX = songPlayer.TrackX[longNoteSub.Track];
		moveX = songPlayer.TrackX[longNoteSub.EndTrack] - songPlayer.TrackX[longNoteSub.Track];

		this.insertTime = longNoteSub.InsertTime;
		elapsedTime = longNoteSub.ElapsedTime;

		transform.position = new Vector3(startX, songPlayer.DeadLine, 0);

	}



	public void Stop()
	{
		if (stoped)
		{
			return;
		}

		stopFrameIndex=frameIndex;
		stoped=true;
	}

	void Finish()
	{
		transform.parent = parentTrans;

		effectSpriteRenderer.gameObject.SetActive(false);
		effectSpriteRendererInv.gameObject.SetActive(false);
        gameObject.SetActive(false);
    }
}
