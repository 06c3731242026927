/*
 * Fades the material's _RevValue float linearly to a target value over the span between the insert
 * and end times, starting from whatever value the material holds at the first Update, then sets
 * NeedRunning to false.
 */
using UnityEngine;

namespace Musync.Scripts.Weather
{
    /// <summary>
    /// 反色：在 insertTime 到 endTime 之间把画面反色值 _RevValue 渐变到目标值
    /// </summary>
    public class ReverseColor : WeatherEntity
    {
        private float targetValue;
        private float startValue;
        private float changeTime;
        private float changeShift;
        private bool started;
        private Material ReverseMat;

        public ReverseColor(long insertTime, float value, long endTime, Material reverseMat)
        {
            InsertTime = insertTime;
            targetValue = value;
            ReverseMat = reverseMat;
            // Times are in ticks of 10,000,000 per second, so a span of 5,000,000 ticks fades over
            // 0.5 s; an equal end and insert time gives 0, and the first Update jumps straight to
            // the target.
            changeTime = (endTime - insertTime) / 10000000f;
            NeedRunning = true;
        }

        public override void Update(float deltaTime)
        {
            if (!started)
            {
                // The start value is read here rather than in the constructor, so the fade begins
                // from the value the material holds when this entity first runs.
                startValue = ReverseMat.GetFloat("_RevValue");
                started = true;
            }
            changeShift += deltaTime;
            if (changeShift >= changeTime)
            {
                ReverseMat.SetFloat("_RevValue", targetValue);
                NeedRunning = false;
                return;
            }
            ReverseMat.SetFloat("_RevValue", Mathf.Lerp(startValue, targetValue, changeShift / changeTime));
        }
    }
}
