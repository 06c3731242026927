/*
 * Serializable rotation curves for one arm part, one per Euler axis.
 */
using System;
using UnityEngine;

[Serializable]
public class PartCurves
{
    public AnimationCurve XCurve;
    public AnimationCurve YCurve;
    public AnimationCurve ZCurve;
}
