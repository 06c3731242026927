/*
 * Pooled beat-line marker that follows the song scroll. Reset runs on each reuse: it positions the
 * marker for its InsertTime and sets an expiry 3,000,000 ticks later. Update keeps y in sync every
 * frame, and once the expiry passes it hands the marker back to the factory pool and deactivates
 * it. Knock always succeeds and Lost does nothing.
 */
using BMSLib;
using UnityEngine;

public class UIG_BeatLineScript : MonoBehaviour, INoteEntityScript
{
    public SpriteRenderer beatLineRenderer;

    Transform trans;

    internal BeatLine beatLine;
    UIG_SongPlayer songPlayer;
    bool knocked;
    long overTime;

    public void Reset()
    {
        // The player and transform are cached on the first Reset only, so beatLine must already be
        // assigned at that point.
        if (songPlayer == null)
        {
            songPlayer = beatLine.bmsPlayer as UIG_SongPlayer;
            trans = transform;
        }
        knocked = false;
        overTime = beatLine.InsertTime + 300 * 10000L;
        trans.position = new Vector3(trans.position.x, songPlayer.GetDistance(beatLine.InsertTime), trans.position.z);
    }

    void Update()
    {
        trans.position = new Vector3(0, songPlayer.GetDistance(beatLine.InsertTime), 0);

        if (!knocked && beatLine.InsertTime < songPlayer.PlayTicks)
        {
            knocked = true;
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
