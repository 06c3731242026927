/*
 * Moves only the green channel of a GlowEffect tint over a timed span and leaves the other
 * channels untouched. A target of 0 fades down from the green value captured on the first frame,
 * and any other target interpolates from the captured green to the target. The run stops, and its
 * flags reset, once the span has elapsed.
 */
using JetBrains.Annotations;
using UnityEngine;

namespace Musync.Scripts.Weather {
	public class ChangeColorG : WeatherEntity {
		
		private float changeTime;
		private float changeShift;
		private float changeShift2;
		private float ChangeColorNum;
		private float ChangeNum;
		private float ChangeNum2;
		/// <summary>
		/// Float one-shot flags: 0 means the starting green still has to be captured.
		/// </summary>
		private float num;
		private float num2;
		private GlowEffect GlowEffect; 

		public ChangeColorG(long insertTime, string changecolor, long endTime,[NotNull] GlowEffect glowEffect)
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
					ChangeNum = GlowEffect.glowTint.g;
					num++;
				}
				changeShift -= deltaTime;
				GlowEffect.glowTint.g = changeShift/changeTime*ChangeNum;
				if (changeShift < 0) {
					num = 0;
					GlowEffect.glowTint.g = 0;
					NeedRunning = false;
				}
			}
			else
			{
				changeShift2 += deltaTime;
				if (ChangeColorNum > GlowEffect.glowTint.g)
				{
					if (num2 == 0)
					{
						ChangeNum2 = GlowEffect.glowTint.g;
						num2++;
					}
					// Starting green 0.2, target 0.8 and changeTime 2 give 0.2 + 0.5 * 0.6 = 0.5
					// after 1 s.
					GlowEffect.glowTint.g = ChangeNum2 + changeShift2 / changeTime * (ChangeColorNum - ChangeNum2);
				}else if (GlowEffect.glowTint.g > ChangeColorNum)
				{
					if (num2 == 0)
					{
						ChangeNum2 = GlowEffect.glowTint.g;
						num2++;
					}
					GlowEffect.glowTint.g = ChangeNum2 - changeShift2 / changeTime * (ChangeNum2 - ChangeColorNum);
				}
				// Uses >=, so a frame that lands exactly on changeTime also ends the run.
				if (changeShift2 >= changeTime) {
					num2 = 0;
					Debug.Log("G="+GlowEffect.glowTint.g);
					changeShift2 = 0;
					NeedRunning = false;
				}
			}
		}
	}
}
