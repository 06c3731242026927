/*
 * Groups three Vector3 angles, SholderAngle, ArmAngle and HandAngle, into one value.
 */
using UnityEngine;

public struct CallBangRotations
{
    public Vector3 SholderAngle;

    public Vector3 ArmAngle;

    public Vector3 HandAngle;
}
