/*
 * Serializable float interval whose Min and Max setters clamp into [MinLimit, MaxLimit]. Changing
 * a limit re-clamps both ends, and neither limit can be set past the other. Middle and Lenth
 * derive the midpoint and length, and helpers scale the interval about its middle or map a value
 * from this interval onto another.
 */
using System;
using UnityEngine;

[Serializable]
public class FRange
{
    [SerializeField]
    private float _Min;

    [SerializeField]
    private float _Max;

    [SerializeField]
    private float _MinLimit = float.MinValue;

    [SerializeField]
    private float _MaxLimit = float.MaxValue;

    public float MinLimit
    {
        get
        {
            return _MinLimit;
        }
        set
        {
            _MinLimit = value > MaxLimit ? MaxLimit : value;
            _Min = Mathf.Clamp(_Min, MinLimit, MaxLimit);
            _Max = Mathf.Clamp(_Max, MinLimit, MaxLimit);
        }
    }

    public float Min
    {
        get
        {
            return _Min;
        }
        set
        {
            _Min = Mathf.Clamp(value, MinLimit, MaxLimit);
        }
    }

    public float MaxLimit
    {
        get
        {
            return _MaxLimit;
        }
        set
        {
            _MaxLimit = value < MinLimit ? MinLimit : value;
            _Min = Mathf.Clamp(_Min, MinLimit, MaxLimit);
            _Max = Mathf.Clamp(_Max, MinLimit, MaxLimit);
        }
    }

    public float Max
    {
        get
        {
            return _Max;
        }
        set
        {
            _Max = Mathf.Clamp(value, MinLimit, MaxLimit);
        }
    }

    public float Middle
    {
        get
        {
            return (Max + Min) / 2f;
        }
    }

    public float Lenth
    {
        get
        {
            return Max - Min;
        }
    }

    public FRange()
    {
    }

    /// <summary>
    /// Sorts the arguments, so FRange(5,1) and FRange(1,5) give the same range.
    /// </summary>
    public FRange(float v1, float v2)
    {
        Min = Mathf.Min(v1, v2);
        Max = Mathf.Max(v1, v2);
    }

    /// <summary>
    /// Keeps Middle and multiplies the length. For example, [2,6] scaled by 2 gives half-length 4
    /// around 4, which is [0,8].
    /// </summary>
    public FRange Scale(float scale)
    {
        float halfLenth = Lenth * scale / 2f;
        return new FRange(Middle - halfLenth, Middle + halfLenth);
    }

    public float MapToThisRange(FRange targetRange, float value)
    {
        // Maps by offset from Middle relative to Lenth. For example, value 2.5 in [0,10] mapped
        // onto [0,100] gives (2.5-5)/10*100+50 = 25.
        return ((value - Middle) / Lenth) * targetRange.Lenth + targetRange.Middle;
    }
}
