/*
 * ShowBg is a weather entity that shows a background sprite named in its parameter string. It
 * fades that sprite in or out over the span between its insert and end times, and clears
 * NeedRunning when the fade completes.
 */
using BMSLib;
using UnityEngine;

namespace Musync.Scripts.Weather
{
    public class ShowBg : WeatherEntity
    {
        private float changeTime;
        private float changeShift;
        private float changeShift2;

        string[] Vector2Arr;
        string BgName;
        float alpha;
        private SpriteRenderer Bg;


        /// <summary>
        /// vector2 holds "name alpha", split on single spaces. Alpha is parsed culture-invariantly,
        /// and only whether it is 0 matters: 0 fades out, anything else fades in. Times are in 100
        /// ns ticks, so a span of 20,000,000 gives a 2 s fade.
        /// </summary>
        public ShowBg(long insertTime,string vector2, long endTime, SpriteRenderer bg)
        {
            InsertTime = insertTime;
            Vector2Arr = vector2.Split(' ');
            BgName = Vector2Arr[0];
            Bg = bg;
           
            Bg.sprite = Resources.Load<Sprite>("ShowBg/" + BgName);
            alpha = float.Parse(Vector2Arr[1], System.Globalization.CultureInfo.InvariantCulture);
            
            NeedRunning = true;
            changeTime = (endTime-insertTime)/10000000f;
            changeShift = changeTime;
            changeShift2 = 0;
        }

        public override void Update(float deltaTime)
        {
            Bg.sprite = Resources.Load<Sprite>("ShowBg/" + BgName);
            if (alpha == 0)
            {
                changeShift -= deltaTime;
                Bg.color = new Color(1, 1, 1, changeShift / changeTime);
                if (changeShift < 0)
                {
                    NeedRunning = false;
                }
            }
            else
            {
                changeShift2 += deltaTime;
                Bg.color = new Color(1, 1, 1, changeShift2 / changeTime);
                if (changeShift2 > changeTime)
                {
                    changeShift2 = 0;
                    NeedRunning = false;
                }

            }
            


        }
    }
}
