/*
 * Keeps one BMSCommandWatcher per exact runtime command type and forwards every Tick to all
 * watchers in the order they were created. Registe<T> and AddCommand both create a type's watcher
 * on first use. The dictionary looks up a type's watcher, and the parallel list fixes the tick
 * order.
 */
using System;
using System.Collections.Generic;

public class BMSCommandRegisterImp : IBMSCommandRegister
{
    private Dictionary<Type, IBMSCommondWatcher> _CmdType2Watcher = new Dictionary<Type, IBMSCommondWatcher>();
    private List<IBMSCommondWatcher> _Watchers = new List<IBMSCommondWatcher>();

    public int WatcherCount
    {
        get
        {
            return _CmdType2Watcher.Count;
        }
    }

    public BMSCommandWatcher<T> Registe<T>() where T : IBMSCommand
    {
        CreateWatcherIfNotExist(typeof(T));
        return _CmdType2Watcher[typeof(T)] as BMSCommandWatcher<T>;
    }

    public void AddCommand(IBMSCommand cmd)
    {
        CreateWatcherIfNotExist(cmd.GetType());
        IBMSCommondWatcher wc = _CmdType2Watcher[cmd.GetType()];
        wc.AddCommand(cmd);
    }

    private void CreateWatcherIfNotExist(Type cmdType)
    {
        if (!_CmdType2Watcher.ContainsKey(cmdType))
        {
            Type type = typeof(BMSCommandWatcher<>);
            // The open generic is closed at run time, so AddCommand can build a watcher for a type
            // known only from cmd.GetType(). A command whose runtime type is a subclass of a
            // registered T therefore lands in a separate watcher.
            Type type2 = type.MakeGenericType(new Type[]{ cmdType });
            IBMSCommondWatcher w = Activator.CreateInstance(type2) as IBMSCommondWatcher;
            _CmdType2Watcher[cmdType] = w;
            _Watchers.Add(w);
        }
    }

    public void Tick(PlayInfo info)
    {
        for (int i = 0; i < WatcherCount; ++i)
        {
            _Watchers[i].Tick(info);
        }
    }
}
