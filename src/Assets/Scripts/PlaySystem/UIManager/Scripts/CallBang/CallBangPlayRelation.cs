/*
 * Holds every state's animation wrapper plus the shared Y-scale range, randomizes each wrapper
 * with that range, and finds a wrapper by state.
 */
using System;


[Serializable]
public class CallBangAnimSetting
{
    public FRange YScaleRange;
    public CallBangAnimWrapper[] Anims;

    public void GenerateRandomAnimCurve(Func<FRange, float> getRandomNum)
    {
        foreach (var one in Anims)
        {
            one.GenerateRandomAnimCurve(getRandomNum, YScaleRange);
        }
    }

    /// <summary>
    /// The first wrapper with a matching state wins; null is returned when none matches.
    /// </summary>
    public CallBangAnimWrapper GetAnim(UIJ_CallBangState state)
    {
        foreach (var one in Anims)
        {
            if (one.State == state)
            {
                return one;
            }
        }
        return null;
    }
}
