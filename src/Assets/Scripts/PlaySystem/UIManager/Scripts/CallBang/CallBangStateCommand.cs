/*
 * Parses call-bang mode lines into state commands. "DefaultCallBangMode" sets the starting state
 * at float.MinValue, and "CallBangMode" sets a timed state. Both read the mode name from the third
 * column and map it to a UIJ_CallBangState. When a chart has no default line,
 * TryCreateDefaultCommand supplies 静止 at float.MinValue. An unknown mode name throws instead of
 * being skipped, so one bad line stops parsing.
 */
using System;

public class CallBangStateCommand : IBMSCommand
{
    public float Time
    {
        get; private set;
    }

    public bool IsDefault
    {
        get;private set;
    }

    public UIJ_CallBangState State;

    public bool TryCreate(string[] blocks, out IBMSCommand command)
    {
        // The default form still reads the mode from column 2, so it needs the same column layout
        // as the timed form.
        if (blocks[0] == "DefaultCallBangMode")
        {
            command = new CallBangStateCommand
            {
                Time = float.MinValue,
                State = GetState(blocks[2]),
                IsDefault = true
            };
            return true;
        }
        else if (blocks[0] == "CallBangMode")
        {
            // Column 1 is converted with LoneTimeStr2Float, so it must be an integer string.
            command = new CallBangStateCommand
            {
                Time = BMSCommandTools.LoneTimeStr2Float(blocks[1]),
                State = GetState(blocks[2]),
                IsDefault = false
            };
            return true;
        }
        command = null;
        return false;
    }

    public bool TryCreateDefaultCommand(out IBMSCommand command)
    {
        command = new CallBangStateCommand
        {
            Time = float.MinValue,
            State = UIJ_CallBangState.静止,
            IsDefault = true
        };
        return true;
    }


    /// <summary>
    /// Names must match exactly, case included; any other string throws.
    /// </summary>
    private UIJ_CallBangState GetState(string stateStr)
    {
        switch (stateStr)
        {
            case "WaveMode":
                return UIJ_CallBangState.欢送;
            case "StrongMode":
                return UIJ_CallBangState.强烈;
            case "SmoothMode":
                return UIJ_CallBangState.舒缓;
            case "CheerMode":
                return UIJ_CallBangState.欢呼;
            case "SilentMode":
                return UIJ_CallBangState.静止;
            default:
                throw new Exception("不能识别的StateStr:" + stateStr);
        }
    }
}
