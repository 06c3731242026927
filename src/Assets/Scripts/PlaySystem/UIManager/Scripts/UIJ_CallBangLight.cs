/*
 * Fades the alpha of a set of call-bang sprites following CallLightCommand changes. Begin
 * subscribes to the command watcher. The first command sets the alpha to 1 or 0 at once. A later
 * command whose on/off value equals the next command's starts a fade from the opposite value to
 * its own, after a random wait, stretched over the time to the next command. The fade runs through
 * OnPlayTick, and the handler removes itself once the fade completes.
 */
using System;
using UnityEngine;

public class UIJ_CallBangLight : MonoBehaviour 
{
    [SerializeField]
    private SpriteRenderer[] _CallBangSpriteRenders;

    private float _WaitTime;
    private float _StartValue;
    private float _EndValue;
    private float _ChangeTime;
    private float _RunningTime;

    void Awake () {
        PlaySceneEvent.OnBeginPlay += Begin;
	}

    private void Begin(PlayInfo info)
    {
        info.Register.Registe<CallLightCommand>().OnCommandChange += OnCommandChange;
    }

    private void OnCommandChange(BMSCommandWatcher<CallLightCommand> watcher, PlayInfo info)
    {
        // A reference comparison: true only while the watcher sits on its first command.
        if (watcher.CurrentCommand == watcher.FirstCommand)
        {
            AdjustSpriteAlpha(watcher.FirstCommand.IsOn);
        }else if (!watcher.IsEnd && watcher.CurrentCommand.IsOn == watcher.NextCommand.IsOn)
        {
            SetUpToBeginChange(watcher);
        }
    }

    private void SetUpToBeginChange(BMSCommandWatcher<CallLightCommand> watcher)
    {
        _RunningTime = 0;
        // The fade starts from the opposite state and ends at the current command's state.
        _StartValue = watcher.CurrentCommand.IsOn ? 0 : 1;
        _EndValue = watcher.CurrentCommand.IsOn ? 1 : 0;
        // The int overload gives 0 or 1 second of delay.
        _WaitTime = UnityEngine.Random.Range(0,2);
        // A command at 10.0 followed by one at 12.5 fades over 2.5 s; the wait is not subtracted,
        // so the fade can end after the next command's time.
        _ChangeTime = watcher.NextCommand.Time - watcher.CurrentCommand.Time;
        // The fade fields are shared, so starting another fade resets them.
        PlaySceneEvent.OnPlayTick += TickToChangeColor;
    }

    private void TickToChangeColor(PlayInfo info)
    {
        _WaitTime -= info.DeltaTime;
        if (_WaitTime > 0)
        {
            return;
        }

        _RunningTime += info.DeltaTime;
        var pro = _RunningTime / _ChangeTime;
        // Past the end the alpha snaps exactly to the target and the handler unsubscribes; a zero
        // _ChangeTime finishes on the first tick after the wait.
        if (pro > 1)
        {
            AdjustSpriteAlpha(_EndValue);
            PlaySceneEvent.OnPlayTick -= TickToChangeColor;
        }
        else
        {
            AdjustSpriteAlpha(Mathf.Lerp(_StartValue, _EndValue, pro));
        }
    }

    private void AdjustSpriteAlpha(float alpha)
    {
        foreach (var one in _CallBangSpriteRenders)
        {
            var color = one.color;
            // RGB is kept so the tint set by the color manager survives the fade.
            one.color = new Color(color.r, color.g, color.b, alpha);
        }
    }

    private void AdjustSpriteAlpha(bool isOn)
    {
        AdjustSpriteAlpha(isOn ? 1 : 0);
    }
}
