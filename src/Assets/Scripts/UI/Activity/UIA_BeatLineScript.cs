/*
 * Draws a bar line for a BeatLine. Each frame it sits at the height the song player gives for the
 * line's insert time, and it fades in over 0.7 seconds. Once playback passes that time it goes
 * back to the note factory. Reset must run after beatLine is assigned, because it reads the player
 * from it. Knock and Lost let the player handle it like a note that never needs hitting.
 */
using BMSLib;
using UnityEngine;

public class UIA_BeatLineScript : MonoBehaviour, INoteEntityScript
{
    public SpriteRenderer leftPartRenderer;
    public SpriteRenderer rightPartRenderer;

    private Transform trans;
    internal BeatLine beatLine;
    private UIA_SongPlayer songPlayer;
    private float enterShift;
    private long overTime;

    public void Reset()
    {
        if (songPlayer == null)
        {
            songPlayer = beatLine.bmsPlayer as UIA_SongPlayer;
            trans = transform;
        }
        // Recycling waits until playback is 1,000,000 ticks past the line's insert time.
        overTime = beatLine.InsertTime + 1000000L;
        enterShift = 0f;
        leftPartRenderer.color = Color.clear;
        rightPartRenderer.color = Color.clear;
        trans.position = new Vector3(trans.position.x, songPlayer.GetDistance(beatLine.InsertTime), trans.position.z);
    }

    private void Update()
    {
        trans.position = new Vector3(0, songPlayer.GetDistance(beatLine.InsertTime), 0);
        if (enterShift < 0.7f)
        {
            enterShift += Time.deltaTime;
            float alpha = enterShift / 0.7f;
            leftPartRenderer.color = new Color(1f, 1f, 1f, alpha);
            rightPartRenderer.color = new Color(1f, 1f, 1f, alpha);
            if (alpha >= 1f)
            {
                leftPartRenderer.color = Color.white;
                rightPartRenderer.color = Color.white;
            }
        }
        if (overTime < songPlayer.PlayTicks)
        {
            Recycle();
        }
    }

    public bool Knock(long knockTime)
    {
        return true;
    }

    private void Recycle()
    {
        songPlayer.noteFactory.RecycleBeatLine(this);
        gameObject.SetActive(false);
    }

    public void Lost(long lostTime)
    {

    }
}
