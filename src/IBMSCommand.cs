/// <summary>
/// A command with a Time and IsDefault flag, plus factories from string blocks or defaults.
/// </summary>
public interface IBMSCommand
{
    float Time
    {
        get;
    }

    bool IsDefault
    {
        get;
    }

    bool TryCreate(string[] blocks, out IBMSCommand command);

    bool TryCreateDefaultCommand(out IBMSCommand command);
}
