/*
 * Parses tempo lines into commands. A "BPM" line gives the starting tempo as a default command at
 * float.MinValue, and a "BPMChanger" line gives a timed change. Both store the beat length as 60 /
 * BPM. TryCreateDefaultCommand supplies nothing, so a tempo default exists only when the chart has
 * a "BPM" line.
 */
using UnityEngine;

public class BPMChangeCommand : IBMSCommand
{
    public float Time
    {
        get; private set;
    }

    public float BPM
    {
        get; private set;
    }

    public float OneBeatTime
    {
        get; private set;
    }

    public bool IsDefault
    {
        get; private set;
    }

    public bool TryCreate(string[] blocks, out IBMSCommand command)
    {
        if (blocks[0].Equals("BPM"))
        {
            // InvariantCulture makes "128.5" parse the same whatever the machine's locale.
            var bpm = float.Parse(blocks[1], System.Globalization.CultureInfo.InvariantCulture);
            command = new BPMChangeCommand
            {
                BPM = bpm,
                OneBeatTime = 60 / bpm,
                Time = float.MinValue,
                IsDefault = true
            };
            return true;
        }
        else if (blocks[0].Equals("BPMChanger"))
        {
            // Column 1 holds the time and column 2 the tempo; IsDefault stays false.
            var bpm = float.Parse(blocks[2], System.Globalization.CultureInfo.InvariantCulture);
            command = new BPMChangeCommand
            {
                Time = BMSCommandTools.LoneTimeStr2Float(blocks[1]),
                BPM = bpm,
                OneBeatTime = 60 / bpm
            };
            return true;
        }
        command = null;
        return false;
    }

    public bool TryCreateDefaultCommand(out IBMSCommand command)
    {
        command = null;
        return false;
    }
}
