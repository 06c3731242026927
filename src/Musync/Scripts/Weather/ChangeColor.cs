/*
 * Drives one colour channel of a GlowEffect tint over a timed span, using a parameter such as "R
 * 0.5". A level of 0 fades that channel from full down to clear, and any other level ramps it from
 * 0 up to the level. Update is called each frame with the elapsed frame time and clears
 * NeedRunning when the span is over.
 */
using JetBrains.Annotations;
using UnityEngine;
namespace Musync.Scripts.Weather {
	public class ChangeColor : WeatherEntity {
		
		private float changeTime;
		private float changeShift;
		private float changeShift2;
		private string Changecolor;
		private float ChangeColorNum;
		private string[] ColorArr;
		private GlowEffect GlowEffect; 

		public ChangeColor(long insertTime, string changecolor, long endTime,[NotNull] GlowEffect glowEffect)
		{
			InsertTime = insertTime;
			// The parameter needs a channel letter and a number separated by a space; the number
			// is parsed with invariant culture, so "0.5" reads the same in every locale.
			ColorArr = changecolor.Split(' ');
			Changecolor = ColorArr[0];
			ChangeColorNum = float.Parse(ColorArr[1], System.Globalization.CultureInfo.InvariantCulture);
			GlowEffect = glowEffect;
			NeedRunning = true;
			// Divides the tick span by 10,000,000 so it can be compared with deltaTime; for
			// example, a span of 20,000,000 gives changeTime 2.
			changeTime = (endTime - insertTime) / 10000000f;
			changeShift = changeTime;
			changeShift2 = 0;

		}
		
		public override void Update(float deltaTime) {
			
			// Any letter other than R, G or B leaves both the tint and NeedRunning as they are.
			switch (Changecolor)
			{
				case "R":
					ColorR(deltaTime);
					break;
				case "G":
					ColorG(deltaTime);
					break;
				case "B":
					ColorB(deltaTime);
					break;
			}
		}

		private void ColorR(float deltaTime) {
			
			if (ChangeColorNum == 0)
			{
				changeShift -= deltaTime;
				// The whole tint is replaced, so green, blue and alpha are zeroed; with changeTime
				// 2, red is 0.75 after 0.5 s.
				GlowEffect.glowTint = new Color(changeShift/changeTime,0,0,0);
				if ((changeShift / changeTime) <= 0)
				{
				GlowEffect.glowTint = Color.clear;
				}
				if (changeShift < 0) {
					NeedRunning = false;
				}
				
			}
			else
			{
				changeShift2 += deltaTime;
				// With changeTime 2 and level 0.8, red reaches 0.4 after 1 s.
				GlowEffect.glowTint = new Color(changeShift2/changeTime*ChangeColorNum,0,0,0);
				if (changeShift2 > changeTime) {
					changeShift2 = 0;
					NeedRunning = false;
				}
			}
			
		}

		private void ColorG(float deltaTime)
		{
			if (ChangeColorNum == 0)
			{
				changeShift -= deltaTime;
				GlowEffect.glowTint = new Color(0,changeShift/changeTime,0,0);
				if ((changeShift / changeTime) <= 0)
				{
					GlowEffect.glowTint = Color.clear;
				}
				if (changeShift < 0) {
					NeedRunning = false;
				}
				
			}
			else
			{
				changeShift2 += deltaTime;
				GlowEffect.glowTint = new Color(0,changeShift2/changeTime*ChangeColorNum,0,0);
				if (changeShift2 > changeTime) {
					changeShift2 = 0;
					NeedRunning = false;
				}
			}
		}

		private void ColorB(float deltaTime)
		{
			if (ChangeColorNum == 0)
			{
				changeShift -= deltaTime;
				GlowEffect.glowTint = new Color(0,0,changeShift/changeTime,0);
				if ((changeShift / changeTime) <= 0)
				{
					GlowEffect.glowTint = Color.clear;
				}
				if (changeShift < 0) {
					NeedRunning = false;
				}
				
			}
			else
			{
				changeShift2 += deltaTime;
				GlowEffect.glowTint = new Color(0,0,changeShift2/changeTime*ChangeColorNum,0);
				if (changeShift2 > changeTime) {
					changeShift2 = 0;
					NeedRunning = false;
				}
			}
		}
	}
}
