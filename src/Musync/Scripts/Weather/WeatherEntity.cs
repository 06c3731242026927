/*
 * Base for timed weather effects: a start time, a running flag, a type label and a per-frame
 * Update.
 */
using UnityEngine;

namespace Musync.Scripts.Weather
{
public abstract class WeatherEntity
{
    public long InsertTime { get; protected set; }
    public bool NeedRunning { get; protected set; }
    public string Type { get; protected set; }

    public abstract void Update(float deltaTime);
}
}
