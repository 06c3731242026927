/*
 * Drives one call-bang arm's pose from CallBangStateCommand changes. The constructor registers a
 * watcher and subscribes ChangeState, which creates AnimTimeRunner instances. Tick advances the
 * runners each frame and publishes Rotations, blending the previous runner into the current one by
 * the watcher's Progress when both exist. When the scene setting fixes a state other than 变化, one
 * runner for that state is built on the first command change, and that branch never replaces it.
 * Tick does nothing until a runner exists, so Rotations stays at its default until then.
 */
using System;
using UnityEngine;

public class AnimBlendRunner
{
    public CallBangRotations Rotations;

    private AnimTimeRunner _LastAnimRunner;
    private AnimTimeRunner _CurrentAnimRunner;

    private CallBangAnimSetting _AllAnims;
    private readonly Func<float, float,float> _Getrandomnum;

    private BMSCommandWatcher<CallBangStateCommand> _Watcher;

    public AnimBlendRunner(IBMSCommandRegister register, CallBangAnimSetting allAnims,Func<float,float,float> getRandomNum) {
        _Watcher = register.Registe<CallBangStateCommand>();
        _Watcher.OnCommandChange += ChangeState;
        _AllAnims = allAnims;
        _Getrandomnum = getRandomNum;
    }

    private void ChangeState(BMSCommandWatcher<CallBangStateCommand> watcher, PlayInfo info)
    {
        // A null SceneSettings is treated the same as the 变化 (changing) setting.
        if (info.SceneSettings == null|| info.SceneSettings.StateSetting == UIJ_CallBangState.变化)
        {
            // The default command starts the first runner with nothing to blend from.
            if (watcher.CurrentCommand.IsDefault)
            {
                _CurrentAnimRunner = new AnimTimeRunner(_Getrandomnum, info, GetCurretAnim(watcher));
            }
            else if (watcher.IsEnd || watcher.CurrentCommand.State != watcher.NextCommand.State)
            {
                // Dropping the blend source leaves the existing current runner playing alone; no
                // new runner is created on this path.
                _LastAnimRunner = null;
            }
            else
            {
                // The running animation becomes the blend source, and a fresh runner for the new
                // command's state fades in over it.
                _LastAnimRunner = _CurrentAnimRunner;
                _CurrentAnimRunner = new AnimTimeRunner(_Getrandomnum, info, GetCurretAnim(watcher));
            }
        }
        else
        {
            if (_CurrentAnimRunner == null)
            {
                // Fixed state: the animation comes from the scene setting, not from the command,
                // and later command changes leave this runner alone.
                var anim = _AllAnims.GetAnim(info.SceneSettings.StateSetting);
                _CurrentAnimRunner = new AnimTimeRunner(_Getrandomnum, info, anim);
            }
        }
    }

    /// <summary>
    /// GetAnim returns null when no wrapper has the command's state.
    /// </summary>
    private CallBangAnimWrapper GetCurretAnim(BMSCommandWatcher<CallBangStateCommand> watcher)
    {
        return _AllAnims.GetAnim(watcher.CurrentCommand.State);
    }

    public void Tick(PlayInfo playInfo)
    {
        if (_LastAnimRunner == null && _CurrentAnimRunner == null)
        {
            // Nothing to pose yet; Rotations keeps its previous value.
            return;
        }
        // The outgoing runner keeps ticking so its pose still moves while it fades out.
        _LastAnimRunner?.Tick(playInfo);
        _CurrentAnimRunner.Tick(playInfo);
        if (_LastAnimRunner == null)
        {
            Rotations = _CurrentAnimRunner.Rotations;
        }
        else
        {
            // Progress 0 gives the old pose and 1 the new one; at 0.25 each angle has moved a
            // quarter of the way.
            Rotations = Blend(_LastAnimRunner.Rotations, _CurrentAnimRunner.Rotations, _Watcher.Progress);
        }
    }

    private CallBangRotations Blend(CallBangRotations r1, CallBangRotations r2, float progress)
    {
        return new CallBangRotations
        {
            ArmAngle = BlendOnePart(r1.ArmAngle, r2.ArmAngle, progress),
            HandAngle = BlendOnePart(r1.HandAngle, r2.HandAngle, progress),
            SholderAngle = BlendOnePart(r1.SholderAngle, r2.SholderAngle, progress)
        };
    }

    /// <summary>
    /// LerpAngle takes the shorter way round the circle: blending 350 and 10 at 0.5 gives 360, the
    /// same angle as 0, not 180.
    /// </summary>
    private Vector3 BlendOnePart(Vector3 v1, Vector3 v2, float progress)
    {
        return new Vector3
        {
            x = Mathf.LerpAngle(v1.x, v2.x, progress),
            y = Mathf.LerpAngle(v1.y, v2.y, progress),
            z = Mathf.LerpAngle(v1.z, v2.z, progress),
        };
    }
}
