/// <summary>
/// Parses "DefaultCallLight" and "CallLight" lines into on/off commands, with on only when the
/// third column is exactly "On". The timed form reads its time from column 1. When no default line
/// exists, TryCreateDefaultCommand supplies an on state at float.MinValue, so the lights start
/// visible.
/// </summary>
public class CallLightCommand : IBMSCommand
{
    public float Time
    {
        get; private set;
    }

    public bool IsOn
    {
        get; private set;
    }

    public bool IsDefault
    {
        get; private set;
    }

    public bool TryCreate(string[] blocks, out IBMSCommand command)
    {
        if (blocks[0] == "DefaultCallLight")
        {
            command = new CallLightCommand
            {
                Time = float.MinValue,
                IsOn = blocks[2] == "On",
                IsDefault = true
            };
            return true;
        }
        else if (blocks[0] == "CallLight")
        {
            command = new CallLightCommand
            {
                Time = BMSCommandTools.LoneTimeStr2Float(blocks[1]),
                IsOn = blocks[2] == "On"
            };
            return true;
        }
        command = null;
        return false;
    }

    public bool TryCreateDefaultCommand(out IBMSCommand command)
    {
        command = new CallLightCommand
        {
            Time = float.MinValue,
            IsOn = true,
            IsDefault = true
        };
        return true;
    }
}
