/*
 * Counts elapsed beats as a fraction: each Tick adds deltaTime divided by one beat's length.
 */
using UnityEngine;
using System;

[Serializable]
public class BeatCounter
{
    public float FBeatCount = 0;

    public void Tick(float deltaTime,float oneBeatTime) {
        FBeatCount += deltaTime/oneBeatTime;
    }
}
