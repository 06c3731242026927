/*
 * Controls one pooled beat line. Reset places it at the height the song player gives for its
 * insert time. Each frame the line is repositioned, and it is handed back to the note factory
 * 3,000,000 ticks after that time.
 */
using UnityEngine;

using BMSLib;

public class UII_BeatLineScript : MonoBehaviour , INoteEntityScript
{
    public SpriteRenderer beatLineRenderer;
    private Transform trans;
    internal BeatLine beatLine;
    private UII_SongPlayer songPlayer;
    private bool knocked = false;
    private long overTime;

	public void Reset()
    {
        // The player and transform are cached on the first Reset only, so Reset must run before
        // the first Update.
        if (songPlayer == null)
        {
            songPlayer = beatLine.bmsPlayer as UII_SongPlayer;
            trans = transform;
        }

        knocked = false;
        // Recycle point: 3,000,000 ticks after the line's own time, counted in PlayTicks units.
        overTime = beatLine.InsertTime + 3000000;
        
        trans.position = new Vector3(trans.position.x, songPlayer.GetDistance(beatLine.InsertTime), trans.position.z);
    }

    void Update()
    {
        // The height is recomputed every frame from the same insert time, so the line scrolls as
        // PlayTicks advances. Update also forces x and z to zero, whereas Reset keeps them.
        trans.position = new Vector3(0f, songPlayer.GetDistance(beatLine.InsertTime), 0f);
        if (!knocked && beatLine.InsertTime < songPlayer.PlayTicks)
        {
            knocked = true;
        }
        if ( overTime < songPlayer.PlayTicks)
        {
            Recycle();
        }
    }

    /// <summary>
    /// Beat lines accept any knock and do nothing when lost.
    /// </summary>
    public bool Knock(long knockTime)
    {
        return true;
    }

    private void Recycle()
    {
        // Returns the line to the factory pool and deactivates it, which also stops its Update
        // until it is reused.
        songPlayer.noteFactory.RecycleBeatLine(this);
        this.gameObject.SetActive(false);
    }

    public void Lost(long lostTime)
    {
    }
}
