/*
 * Keeps a pooled beat-line object at its BeatLine's insert time on the song's scroll distance, and
 * stretches its top plank toward the next line. Reset must run after beatLine is assigned, each
 * time the object is reused. Once playback passes the line's end time, Update deactivates it and
 * returns it to the note factory. The final line, whose insert and end times are equal, is never
 * recycled; it only stops updating.
 */
using UnityEngine;
using BMSLib;

public class UIJ_BeatLineScript : MonoBehaviour, INoteEntityScript
{
    public Transform topPlankUI_J;
    public SpriteRenderer fontSprite;
    public SpriteRenderer topSprite;
    
    Transform trans;
    internal BeatLine beatLine;
    UIJ_SongPlayer songPlayer;
    long overTime;
    bool  finalBeatLine;
    /// <summary>
    /// Subtracted from every non-final plank's scaled height.
    /// </summary>
    float crack = 44000f;

    public void Reset()
    {

        // The song player and transform are cached on the first Reset only.
        if (songPlayer == null)
        {
            songPlayer = beatLine.bmsPlayer as UIJ_SongPlayer;
            trans = transform;
        }
        overTime = beatLine.EndTime;
        finalBeatLine = beatLine.InsertTime == beatLine.EndTime;
        float height = 1000000;
        if (!finalBeatLine)
        {
            // Height is the scroll distance between this line and its end time, times 100, minus
            // crack.
            height = (songPlayer.GetDistance(overTime) - songPlayer.GetDistance(beatLine.InsertTime)) * 100 - crack;
        }
        else{
            // Pushes the final line's end time further ahead so it stays in place longer before
            // Update stops.
            overTime += 1000000;
        }
        topPlankUI_J.localScale = new Vector3(topPlankUI_J.localScale.x, height, 1);

        trans.position = new Vector3(trans.position.x, songPlayer.GetDistance(beatLine.InsertTime), trans.position.z);
    }
    void Update ()
    {
        // Unlike Reset, this also forces x and z to 0.
        trans.position = new Vector3(0, songPlayer.GetDistance(beatLine.InsertTime), 0);
        if (overTime < songPlayer.PlayTicks)
        {
            if (finalBeatLine)
            {
                enabled = false;
                return;
            }
            Recycle();
        }
	}
    /// <summary>
    /// Beat lines take no hits; any knock counts as handled.
    /// </summary>
    public bool Knock(long knockTime)
    {
        return true;
    }

    void Recycle()
    {
        gameObject.SetActive(false);
        songPlayer.noteFactory.RecycleBeatLine(this);
    }
    public void Lost(long lostTime)
    {
    }

}
