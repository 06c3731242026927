/*
 * Runs timed visual effects (weather entries) once song playback passes each entry's start tick.
 * The Add methods only queue entries, and nothing runs until StartPlay is called. After that, each
 * Update moves due entries into the running list and updates every running entry each frame. An
 * entry is dropped as soon as it reports it no longer needs running.
 */
using UnityEngine;
using System.Collections.Generic;
using Musync.Scripts.Weather;

public class UID_WeatherController : MonoBehaviour {
	public UID_SongPlayer songPlayer;

	/// <summary>
	/// Index of the next entry in weatherList that has not started yet.
	/// </summary>
	private int weatherIndex;
	/// <summary>
	/// Entries are started strictly in list order, so they must be added in ascending InsertTime;
	/// an entry queued behind a later-starting one waits until that one is due.
	/// </summary>
	private List<WeatherEntity> weatherList = new List<WeatherEntity>();
	private List<WeatherEntity> runningWeathers = new List<WeatherEntity>();

	private bool startPlay;

    #region 全局作用效果

	public void AddMoveCamera (long insertTime, string Vector2, Material rever) {
		weatherList.Add(new MoveCamera(insertTime, Vector2,rever));
	}
    /// <summary>
    /// 反色（全局）
    /// </summary>
    /// <param name="insertTime">开始时间</param>
    /// <param name="reversecolor">levelMask（1-0），一般来说2个离整合用例子是0|0.5（正常颜色），1（全反色）</param>
    /// <param name="endTime">结束时间</param>
    public void AddReverseColor (long insertTime, float reversecolor, long endTime, Material reverseMat) {
        weatherList.Add(new ReverseColor(insertTime, reversecolor, endTime, reverseMat));
    }
    #endregion

    #region 局部作用效果

	public void AddChangeColorR (long insertTime, string reversecolor, long endTime, GlowEffect glowEffect) {
        weatherList.Add(new ChangeColorR(insertTime, reversecolor, endTime, glowEffect));
    }

    public void AddChangeColorB(long insertTime, string reversecolor, long endTime, GlowEffect glowEffect) {
		weatherList.Add(new ChangeColorB(insertTime, reversecolor, endTime, glowEffect));
	}

    public void AddChangeColorG(long insertTime, string reversecolor, long endTime, GlowEffect glowEffect) {
		weatherList.Add(new ChangeColorG(insertTime, reversecolor, endTime, glowEffect));
	}
    public void AddShowBg(long insertTime, string BgName, long endTime, SpriteRenderer bg)
    {
        weatherList.Add(new ShowBg(insertTime, BgName, endTime, bg));
    }
    #endregion

	
	private void Start () {
	}

	public void StartPlay () {
		startPlay = true;
	}

	// Update is called once per frame
	private void Update() {
		if (!startPlay) {
			return;
		}

		// Starts every entry whose InsertTime is already behind PlayTicks, so several entries can
		// start in the same frame.
		while (weatherIndex < weatherList.Count && weatherList[weatherIndex].InsertTime < songPlayer.PlayTicks) {
			runningWeathers.Add(weatherList[weatherIndex++]);
		}

		for (int i = 0; i < runningWeathers.Count; ++i) {
		    runningWeathers[i].Update(Time.deltaTime);

			if (!runningWeathers[i].NeedRunning) {
				// Decrementing i after the removal stops the loop from skipping the entry that
				// shifts into this slot.
				runningWeathers.RemoveAt(i--);
			}
		}
	}
}
