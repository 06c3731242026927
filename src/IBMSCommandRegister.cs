/// <summary>
/// Returns a typed watcher for command type T when asked.
/// </summary>
public interface IBMSCommandRegister
{
    BMSCommandWatcher<T> Registe<T>() where T : IBMSCommand;
}
