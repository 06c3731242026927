/*
 * Holds one call-bang state's timing settings and its X/Y/Z rotation curves for shoulder, arm and
 * hand. GenerateRandomAnimCurve stores the random source and the Y-scale range, then changes only
 * the shoulder curves. Each shoulder axis has all its key values scaled by one random ratio, and
 * one random key is inserted between each pair of adjacent keys. Arm and hand curves are used as
 * authored. The curves are changed in place, so a second call compounds the changes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class CallBangAnimWrapper
{
    public UIJ_CallBangState State;
    /// <summary>
    /// AnimTimeRunner divides the beat length by this, so larger values give smaller random beat
    /// offsets.
    /// </summary>
    [Range(1.3f,16)]
    public float MaxOffsetInverse;
    /// <summary>
    /// Song beats for one pass through the curves.
    /// </summary>
    [Range(1, 16)]
    public int BeatPerLoop;
    public AnimationClip Clip;
    public PartCurves ShoulderCurves;
    public PartCurves ArmCurves;
    public PartCurves HandCurves;


    private Func<FRange, float> _GetRandomNum;
    private FRange _YScaleRange;
    private List<PartCurves> _AllPart;

    public void GenerateRandomAnimCurve(Func<FRange, float> getRandomNum, FRange yScaleRange)
    {
        _GetRandomNum = getRandomNum;
        _YScaleRange = yScaleRange;
        AdjustPartCurves(ShoulderCurves);
    }

    private void AdjustPartCurves(PartCurves curves)
    {
        RandomMaxAndMinAngle(curves.XCurve);
        InsertSpeedChangePoints(curves.XCurve);
        RandomMaxAndMinAngle(curves.YCurve);
        InsertSpeedChangePoints(curves.YCurve);
        RandomMaxAndMinAngle(curves.ZCurve);
        InsertSpeedChangePoints(curves.ZCurve);
    }

    private void RandomMaxAndMinAngle(AnimationCurve curve)
    {
        // One ratio per curve, so every key scales together and the curve keeps its shape.
        var ratio = _GetRandomNum(_YScaleRange);
        for (int i = 0; i < curve.length; i++)
        {
            var key = curve[i];
            key.value = (key.value *= ratio);
            // Keyframe is a struct; the changed copy has to be written back with MoveKey.
            curve.MoveKey(i, key);
        }
    }

    private void InsertSpeedChangePoints(AnimationCurve curve)
    {
        // New keys are collected first and added after the loop, because adding keys inside it
        // would shift the indices and length being walked.
        var insertPoints = new List<Keyframe>();
        for (int i = 1; i < curve.length; i++)
        {
            var cmp = curve[i];
            var last = curve[i - 1];
            FRange timeRange = new FRange(last.time, cmp.time);
            var timeRate = timeRange.Scale(0.1f);
            // Value bounds come from the curve itself at the two ends of the scaled time span.
            var valueRange = new FRange(curve.Evaluate(timeRate.Min), curve.Evaluate(timeRate.Max));
            var insert = new Keyframe(_GetRandomNum(timeRate), _GetRandomNum(valueRange));
            insertPoints.Add(insert);
        }
        foreach (var one in insertPoints)
        {
            int index = curve.AddKey(one);
            // Smooths the new key's tangents with weight 0 so the inserted point blends into the
            // curve.
            curve.SmoothTangents(index, 0);
        }
    }
}
