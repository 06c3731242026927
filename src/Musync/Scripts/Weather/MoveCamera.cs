/*
 * Parses an "x,y" offset once at construction, then on each Update writes it into the _OffsetX and
 * _OffsetY properties of the given material.
 */
using System;
using UnityEngine;

namespace Musync.Scripts.Weather
{
    public class MoveCamera : WeatherEntity
    {
        private string[] Vector2Arr;

        private float Vector2x;
        private float Vector2y;

        private Material ReverseMat;

        public MoveCamera(long insertTime, string vector2,Material reverseMat)
        {
            InsertTime = insertTime;
            ReverseMat = reverseMat;

            // Needs at least two comma-separated numbers; "0.5,-1" gives x 0.5 and y -1, and
            // invariant culture keeps the dot as the decimal mark.
            Vector2Arr = vector2.Split(',');

            Vector2x = float.Parse(Vector2Arr[0], System.Globalization.CultureInfo.InvariantCulture);
            Vector2y = float.Parse(Vector2Arr[1], System.Globalization.CultureInfo.InvariantCulture);

            NeedRunning = true;
        }

        public override void Update(float deltaTime)
        {
            ReverseMat.SetFloat("_OffsetX",Vector2x);
            ReverseMat.SetFloat("_OffsetY",Vector2y);
        }

    }
}
