/*
 * Exposes a player's speeds, BPM, beat timing in float and long forms, sub-beat count and
 * PlayTicks, plus sound playback by id and GetBeatTimeL. PlayModeJudge is a bool check over knock,
 * play and insert times.
 */
using UnityEngine;

namespace BMSLib
{
    public interface IBMSPlayer
    {
        float SpeedL
        {
            get;
        }
        float SpeedF
        {
            get;
        }
        float BPM
        {
            get;
        }
        float BeatTime
        {
            get;
        }
        long BeatTimeL
        {
            get;
        }

        int SubBeatNumber
        {
            get;
        }


        long PlayTicks
        {
            get;
        }


        bool PlayWAVById(string wavId);


        long GetBeatTimeL(long insertTime);
    }

    public delegate bool PlayModeJudge(long knockTime,long playTime,long insertTime);
}
