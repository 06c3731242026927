/*
 * Queues weather entities built by the Add methods and, after StartPlay, starts each one once the
 * song player's PlayTicks exceeds its InsertTime. Started entities get Update with the frame time
 * every frame and are dropped once NeedRunning turns false.
 */
using System.Collections.Generic;
using Musync.Scripts.Weather;
using UnityEngine;

public class UIJ_WeatherController : MonoBehaviour
{
    public UIJ_SongPlayer songPlayer;

    public UIJ_NoteFactory noteFactory;

    /// <summary>
    /// Index of the next queued entity that has not started yet. It only ever moves forward.
    /// </summary>
    private int weatherIndex;

    private List<WeatherEntity> weatherList = new List<WeatherEntity>();

    private List<WeatherEntity> runningWeathers = new List<WeatherEntity>();

    private bool startPlay;

    private void Start()
    {
    }

    public void AddMoveCamera(long insertTime, string Vector2, Material rever)
    {
        this.weatherList.Add(new MoveCamera(insertTime, Vector2, rever));
    }

    public void AddReverseColor(long insertTime, float reversecolor, long endTime, Material reverseMat)
    {
        this.weatherList.Add(new ReverseColor(insertTime, reversecolor, endTime, reverseMat));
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
        this.weatherList.Add(new ShowBg(insertTime, BgName, endTime, bg));
    }

    public void StartPlay()
    {
        this.startPlay = true;
    }

    private void Update()
    {
        if (!this.startPlay)
        {
            return;
        }
        // The scan stops at the first entry that is not yet due, so entries must be added in
        // ascending InsertTime order. An early entry queued behind a later one waits until that
        // later one is due. Several entries can start in the same frame.
        while (this.weatherIndex < this.weatherList.Count && this.weatherList[this.weatherIndex].InsertTime < this.songPlayer.PlayTicks)
        {
            this.runningWeathers.Add(this.weatherList[this.weatherIndex++]);
        }
        for (int i = 0; i < this.runningWeathers.Count; i++)
        {
            this.runningWeathers[i].Update(Time.deltaTime);
            if (!this.runningWeathers[i].NeedRunning)
            {
                // Decrementing i revisits the slot that the next entity shifted into.
                this.runningWeathers.RemoveAt(i--);
            }
        }
    }
}
