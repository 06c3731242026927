/// <summary>
/// Non-generic watcher interface so watchers of mixed types share Tick and AddCommand.
/// </summary>
public interface IBMSCommondWatcher
{
    void Tick(PlayInfo info);

    void AddCommand(IBMSCommand command);
}
