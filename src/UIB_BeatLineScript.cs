/*
 * Keeps one pooled beat line at the song distance of its insert time each frame and sizes its top
 * plank to reach the next line. Once the end time has passed, it returns the line to the note
 * factory. A line whose insert and end times are equal is treated as final: it gets a very tall
 * plank and only disables its own updates.
 */
using BMSLib;
using UnityEngine;

public class UIB_BeatLineScript : MonoBehaviour, INoteEntityScript
{
    public Transform topPlankUI_B;

    public SpriteRenderer fontSprite;
    public SpriteRenderer topSprite;

    Transform trans;
    internal BeatLine beatLine;
    UIB_SongPlayer songPlayer;
    long overTime;

    float crack = 44000;
    bool finalBeatLine;

    void Start()
    {
        // songPlayer is assigned only in Reset, so Reset must run before this Start.
        songPlayer.weatherController.AddBeatLineRenderer(fontSprite, topSprite);
    }


    public void Reset()
    {
        // The first Reset caches the player and transform; later resets of a reused line skip
        // this.
        if (!songPlayer)
        {
            songPlayer = beatLine.bmsPlayer as UIB_SongPlayer;
            trans = this.transform;
        }

        overTime = beatLine.EndTime;
        finalBeatLine = beatLine.InsertTime == beatLine.EndTime;

        float height = 1000000;

        if (!finalBeatLine)
        {
            // The plank spans the distance between the two times scaled by 100, minus the crack
            // value, leaving a gap before the next line.
            height = (songPlayer.GetDistance(overTime) - songPlayer.GetDistance(beatLine.InsertTime)) * 100 - crack;
        }
        else
        {
            // The final line keeps updating for 1,000,000 extra ticks past its time.
            overTime += (long)(1 * 1000 * 1000);
        }

        topPlankUI_B.localScale = new Vector3(topPlankUI_B.localScale.x, height, 1);

        // Colours are taken from the current season on every reset, so a reused line picks up
        // season changes.
        fontSprite.color = songPlayer.weatherController.GetCurrentSeasonBeatLineFrontColor();
        topSprite.color = songPlayer.weatherController.GetCurrentSeasonBeatLineTopColor();

        trans.position = new Vector3(trans.position.x, songPlayer.GetDistance(beatLine.InsertTime), trans.position.z);
    }

    void Update()
    {
        trans.position = new Vector3(0, songPlayer.GetDistance(beatLine.InsertTime), 0);

        if (overTime < songPlayer.PlayTicks)
        {
            if (finalBeatLine)
            {
                this.enabled = false;
            }
            else
            {
                Recycle();
            }
        }
    }

    public bool Knock(long knockTime)
    {
        return true;
    }

    void Recycle()
    {
        this.gameObject.SetActive(false);
        songPlayer.noteFactory.RecycleBeatLine(this);
    }


    public void Lost(long lostTime)
    {
		
    }
}
