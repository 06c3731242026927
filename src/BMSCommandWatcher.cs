/*
 * Holds one command type's commands sorted by Time and moves a cursor through them as playback
 * time advances. Tick moves the cursor past every command whose Time is below PlayedTime and
 * raises OnCommandChange once for each command passed. It then recomputes Progress between the
 * current and next command. The previous, current and next views are read relative to the cursor.
 */
using System;
using System.Collections.Generic;

public class BMSCommandWatcher<T> : IBMSCommondWatcher where T : IBMSCommand
{
    public delegate void CommandEvent(BMSCommandWatcher<T> watcher, PlayInfo info);

    /// <summary>
    /// Index of the first command not yet passed. CurrentCommand is the one just before it, and 0
    /// means no command has been passed yet.
    /// </summary>
    private int _NextIndex;

    private List<T> _Cmds = new List<T>();
    public event CommandEvent OnCommandChange;

    public int CommandCount
    {
        get
        {
            return _Cmds.Count;
        }
    }

    public T PreviousCommand
    {
        get
        {
            return IsIndexInRange(_NextIndex - 2) ? _Cmds[_NextIndex - 2] : default(T);
        }
    }

    public T CurrentCommand
    {
        get
        {
            return IsIndexInRange(_NextIndex - 1) ? _Cmds[_NextIndex - 1] : default(T);
        }
    }

    public T NextCommand
    {
        get
        {
            return IsIndexInRange(_NextIndex) ? _Cmds[_NextIndex] : default(T);
        }
    }

    public T FirstCommand
    {
        get
        {
            return CommandCount == 0 ? default(T) : _Cmds[0];
        }
    }

    public bool IsEnd
    {
        get
        {
            return _NextIndex >= CommandCount;
        }
    }

    public float Progress
    {
        get;
        private set;
    }

    public void Tick(PlayInfo info)
    {
        if (CommandCount == 0)
        {
            return;
        }
        // The comparison is strict, so a command at 2 becomes current only once PlayedTime exceeds
        // 2. With commands at 0, 2 and 4 and PlayedTime 3, Tick raises two events, leaves the
        // cursor at 2 and sets Progress to (3-2)/(4-2) = 0.5.
        while (IsIndexInRange(_NextIndex) && info.PlayedTime > NextCommand.Time)
        {
            ++_NextIndex;
            RefreshProgress(info);

            if (null != OnCommandChange)
            {
                OnCommandChange(this, info);
            }
        }

        RefreshProgress(info);
    }

    private void RefreshProgress(PlayInfo info)
    {
        // Before the first command or after the last one, Progress is 0. For a reference-type T,
        // the default comparison is a null check.
        if (EqualityComparer<T>.Default.Equals(CurrentCommand, default(T)) || EqualityComparer<T>.Default.Equals(NextCommand, default(T)))
        {
            Progress = 0;
        }
        else
        {
            Progress = (info.PlayedTime - CurrentCommand.Time) / (NextCommand.Time - CurrentCommand.Time);
            Progress = UnityEngine.Mathf.Clamp01(Progress);
        }
    }

    private bool IsIndexInRange(int index)
    {
        return index >= 0 && index < CommandCount;
    }

    public void AddCommand(IBMSCommand command)
    {
        if (command is T)
        {
            T cmd = (T)command;

            bool isUpdateDefaultCmd = false;

            if (_Cmds.Count > 0)
            {
                // Only index 0 is checked, so a later default command replaces the earlier one
                // instead of being added as a second entry.
                if (_Cmds[0].IsDefault && cmd.IsDefault)
                {
                    _Cmds[0] = cmd;
                    isUpdateDefaultCmd = true;
                }
            }

            if (!isUpdateDefaultCmd)
            {
                _Cmds.Add(cmd);
                _Cmds.Sort((c1, c2) => { return Comparer<float>.Default.Compare(c1.Time, c2.Time); });
            }
        }
        else
        {
            throw new Exception("" + command.GetType() + " " + typeof(T));
        }
    }

    public T this[int index]
    {
        get
        {
            return _Cmds[index];
        }
    }
}
