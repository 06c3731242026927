/*
 * Moves only the blue channel of a GlowEffect tint over a timed span and leaves red, green and
 * alpha as they are. A target of 0 fades down from the blue value seen on the first frame. Any
 * other target interpolates from the starting blue to the target. Update runs each frame and
 * clears NeedRunning at the end of the span.
 */
using JetBrains.Annotations;
using UnityEngine;

namespace Musync.Scripts.Weather {
	public class ChangeColorB : WeatherEntity {
		
		private float changeTime;
		private float changeShift;
		private float changeShift2;
		private float ChangeColorNum;
		private float ChangeNum;
		private float ChangeNum2;
		/// <summary>
		/// num and num2 act as one-shot flags: 0 means the starting blue has not been captured yet.
		/// </summary>
		private float num;
		private float num2;
		private GlowEffect GlowEffect; 

		public ChangeColorB(long insertTime, string changecolor, long endTime,[NotNull] GlowEffect glowEffect)
		{
			InsertTime = insertTime;
			ChangeColorNum = float.Parse(changecolor, System.Globalization.CultureInfo.InvariantCulture);
			GlowEffect = glowEffect;
			NeedRunning = true;
			changeTime = (endTime - insertTime) / 10000000f;
			changeShift = changeTime;
			changeShift2 = 0;
		}

		public override void Update(float deltaTime) {
			if (ChangeColorNum == 0)
			{
				if (num == 0)
				{
					ChangeNum = GlowEffect.glowTint.b;
					num++;
				}
				changeShift -= deltaTime;
				// Starting blue 0.6 with changeTime 2 gives 1.5 / 2 * 0.6 = 0.45 after 0.5 s.
				GlowEffect.glowTint.b = changeShift/changeTime*ChangeNum;
				if (changeShift < 0) {
					num = 0;
					GlowEffect.glowTint.b = 0;
					NeedRunning = false;
				}
			}
			else
			{
				changeShift2 += deltaTime;
				// If blue already equals the target, neither branch runs and blue stays unchanged
				// until the span ends.
				if (ChangeColorNum > GlowEffect.glowTint.b)
				{
					if (num2 == 0)
					{
						ChangeNum2 = GlowEffect.glowTint.b;
						num2++;
					}
					GlowEffect.glowTint.b = ChangeNum2 + changeShift2 / changeTime * (ChangeColorNum - ChangeNum2);
				}else if (GlowEffect.glowTint.b > ChangeColorNum)
				{
					if (num2 == 0)
					{
						ChangeNum2 = GlowEffect.glowTint.b;
						num2++;
					}
					GlowEffect.glowTint.b = ChangeNum2 - changeShift2 / changeTime * (ChangeNum2 - ChangeColorNum);
				}
				if (changeShift2 > changeTime) {
					Debug.Log("B = "+GlowEffect.glowTint.b);
					num2 = 0;
					changeShift2 = 0;
					NeedRunning = false;
				}
			}
		}
	}
}
