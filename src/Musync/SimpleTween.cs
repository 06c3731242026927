/*
 * Easing curves that map a progress t in 0..1 to an eased value; each gives 0 at t = 0 and 1 at t
 * = 1, and none of them clamps t.
 */
using UnityEngine;

namespace Musync
{
    /// <summary>
    /// 缓动曲线：进度 t（0..1）映射到 0..1
    /// </summary>
    public static class SimpleTween
    {
        /// <summary>
        /// 两头慢中间快
        /// </summary>
        public static float SinSlowInSlowOut(float t)
        {
            return (1f - Mathf.Cos(Mathf.PI * t)) / 2f;
        }

        /// <summary>
        /// 先快后慢
        /// </summary>
        public static float SinFastInSlowOut(float t)
        {
            return Mathf.Sin(Mathf.PI * t / 2f);
        }

        /// <summary>
        /// 先慢后快
        /// </summary>
        public static float SinSlowInFastOut(float t)
        {
            return 1f - Mathf.Cos(Mathf.PI * t / 2f);
        }

        /// <summary>
        /// 先快后慢，power 越大越快到位
        /// </summary>
        public static float PowFastInSlowOut(float power, float t)
        {
            // Example: power 2 at t 0.5 gives 1 − 0.25 = 0.75, while power 1 is linear.
            return 1f - Mathf.Pow(1f - t, power);
        }

        /// <summary>
        /// 两头快中间慢
        /// </summary>
        public static float PowFastInFastOut(float power, float t)
        {
            // Each half is a scaled PowFastInSlowOut or its mirror: with power 2 it gives 0.375 at
            // t 0.25, 0.5 at t 0.5 and 0.625 at t 0.75, so the slope is flattest in the middle.
            return t < 0.5f ? (1f - Mathf.Pow(1f - 2f * t, power)) / 2f : (1f + Mathf.Pow(2f * t - 1f, power)) / 2f;
        }
    }
}
