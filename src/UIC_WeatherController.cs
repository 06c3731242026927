/*
 * Runs timed visual effects against song playback. The Add methods append effect objects to a
 * pending list. After StartPlay, each Update moves pending entries whose insert time is below the
 * player's tick count into a running list, advances every running effect by the frame time, and
 * drops those whose NeedRunning is false.
 */
using Musync.Scripts.Weather;
using System.Collections.Generic;
using UnityEngine;

public class UIC_WeatherController : MonoBehaviour {

    public UIC_SongPlayer songPlayer;

    /// <summary>
    /// Pending effects are never removed; weatherIndex counts how many have already been moved to
    /// the running list.
    /// </summary>
    private List<WeatherEntity> weatherList = new List<WeatherEntity>();

    private List<WeatherEntity> runningWeathers = new List<WeatherEntity>();
    private int weatherIndex;
    private bool startPlay;

    public void AddMoveCamera(long insertTime, string Vector2, Material rever)
    {

        weatherList.Add(new MoveCamera(insertTime, Vector2, rever));
    }

    public void AddReverseColor(long insertTime, float reversecolor, long endTime, Material reverseMat)
    {
        weatherList.Add(new ReverseColor(insertTime, reversecolor, endTime, reverseMat));
    }

    public void AddChangeColorR(long insertTime, string reversecolor, long endTime, GlowEffect glowEffect)
    {
        weatherList.Add(new ChangeColorR(insertTime, reversecolor, endTime, glowEffect));
    }

    public void AddChangeColorB(long insertTime, string reversecolor, long endTime, GlowEffect glowEffect)
    {
        weatherList.Add(new ChangeColorB(insertTime, reversecolor, endTime, glowEffect));
    }

    public void AddChangeColorG(long insertTime, string reversecolor, long endTime, GlowEffect glowEffect)
    {
        weatherList.Add(new ChangeColorG(insertTime, reversecolor, endTime, glowEffect));
    }

    public void AddShowBg(long insertTime, string BgName, long endTime, SpriteRenderer bg)
    {
        weatherList.Add(new ShowBg(insertTime, BgName, endTime, bg));
    }
    // Use this for initialization
    void Start () {
		
	}

    public void StartPlay()
    {
        startPlay = true;
    }
	
	// Update is called once per frame
	void Update () {
        if (!startPlay)
        {
            return;
        }
        // Stops at the first entry not yet due, so an entry added after a later-starting one waits
        // behind it; callers should add effects in ascending insert time.
        while (weatherIndex < weatherList.Count &&
            weatherList[weatherIndex].InsertTime < songPlayer.PlayTicks)
            runningWeathers.Add(weatherList[weatherIndex++]);

        for (int i = 0; i < runningWeathers.Count; i++)
        {
            runningWeathers[i].Update(Time.deltaTime);

            // Decrementing i after RemoveAt keeps the element that shifts into slot i from being
            // skipped.
            if (!runningWeathers[i].NeedRunning)
                runningWeathers.RemoveAt(i--);
        }
    }
}
