/*
 * Plays one CallBangAnimWrapper's curves on a private beat clock whose beat length is randomly
 * offset from the song's. Every _CheckWaitBeat of its own beats it compares its beat count with
 * the song's and picks a new random beat length. That length is longer when it is ahead of the
 * song and shorter when it is behind, so it wanders around the song's beat without drifting far. A
 * BPM-change watcher rescales the current beat length in proportion to each tempo change. Tick
 * advances progress through the animation loop and rebuilds Rotations from the shoulder, arm and
 * hand curves.
 */
using System;
using UnityEngine;

public class AnimTimeRunner
{
    public CallBangRotations Rotations;

    /// <summary>
    /// Number of this runner's own beats between drift checks.
    /// </summary>
    private const int _CheckWaitBeat = 2;

    private CallBangAnimWrapper _Anim;
    private float _OneBeatTime;
    private float _FBeatCount;
    private int _NextAdjustBeat;
    private Func<float, float, float> _GetRandomNum;
    private float _Progress;

    public AnimTimeRunner(Func<float, float, float> getRandomNum, PlayInfo info, CallBangAnimWrapper anim)
    {
        _GetRandomNum = getRandomNum;
        // The int overload excludes the max, so Range yields -1 or 0; Mathf.Sign maps 0 to 1,
        // giving -1 or 1.
        var sign = Mathf.Sign(UnityEngine.Random.Range(-1, 1));
        _Anim = anim;
        _OneBeatTime = CalculateOffsetedOneBeatTime(info, sign);
        // The runner's beat count starts at the song's, so drift is measured from zero.
        _FBeatCount = info.FBeatCount;
        // For example, with the song at beat 5.7 the first check happens at beat 7.
        _NextAdjustBeat = Mathf.FloorToInt(_FBeatCount) + _CheckWaitBeat;
        var bpmWatcher = info.Register.Registe<BPMChangeCommand>();
        bpmWatcher.OnCommandChange += ChangeOneBeatTime;
    }

    public void Tick(PlayInfo playInfo)
    {
        // Progress is counted in whole loops: DeltaTime 0.016 with a 0.5 s beat and BeatPerLoop 4
        // adds 0.008. It is never wrapped, so values past 1 fall beyond the last key, where each
        // curve's post-wrap mode decides the value.
        var progressDelta = playInfo.DeltaTime / (_OneBeatTime * _Anim.BeatPerLoop);
        _Progress += progressDelta;
        _FBeatCount += playInfo.DeltaTime / _OneBeatTime;
        AdjustSelfBeatTimeIfNeed(playInfo);
        CalculateRotations();
    }

    private void CalculateRotations()
    {
        Rotations = new CallBangRotations
        {
            SholderAngle = GetAngleOnePart(_Anim.ShoulderCurves),
            ArmAngle = GetAngleOnePart(_Anim.ArmCurves),
            HandAngle = GetAngleOnePart(_Anim.HandCurves)
        };
    }

    private Vector3 GetAngleOnePart(PartCurves part)
    {
        return new Vector3
        {
            x = GetAngleOneCurve(part.XCurve),
            y = GetAngleOneCurve(part.YCurve),
            z = GetAngleOneCurve(part.ZCurve),
        };
    }

    private float GetAngleOneCurve(AnimationCurve curve)
    {
        // Scaling by the last key's time maps progress 1 onto the curve's end; the curve needs at
        // least one key.
        return curve.Evaluate(_Progress * curve[curve.length - 1].time);
    }

    private void AdjustSelfBeatTimeIfNeed(PlayInfo info)
    {
        if (_FBeatCount < _NextAdjustBeat)
        {
            return;
        }
        _NextAdjustBeat += _CheckWaitBeat;
        // Ahead of the song gives sign 1 and a longer beat, which slows the runner; behind gives
        // -1 and a shorter beat.
        float sign = _FBeatCount > info.FBeatCount ? 1 : -1;
        _OneBeatTime = CalculateOffsetedOneBeatTime(info, sign);
    }

    private float CalculateOffsetedOneBeatTime(PlayInfo info, float sign)
    {
        // With OneBeatTime 0.5 and MaxOffsetInverse 4, the offset is up to 0.125, so the beat
        // lands in 0.5..0.625 or 0.375..0.5 depending on sign.
        var maxOffset = info.OneBeatTime / _Anim.MaxOffsetInverse;
        var offset = _GetRandomNum(0f, maxOffset);
        return info.OneBeatTime + offset * sign;
    }

    private void ChangeOneBeatTime(BMSCommandWatcher<BPMChangeCommand> watcher, PlayInfo info)
    {
        float lastOneBeatTime = 0f;
        // The first tempo change has no previous command, so the song's starting beat time is the
        // base.
        if (watcher.PreviousCommand == null)
        {
            lastOneBeatTime = info.StartOneBeatTime;
        }
        else
        {
            lastOneBeatTime = watcher.PreviousCommand.OneBeatTime;
        }
        // Keeps the random offset as a ratio: 0.55 against an old 0.5, with a new 0.25, becomes
        // 0.275.
        _OneBeatTime = _OneBeatTime / lastOneBeatTime * watcher.CurrentCommand.OneBeatTime;
    }
}
