/*
 * Drives beat-synced stage lights from UI0_SongPlayer timing. The side sprites fade once per beat,
 * and the beat light cycles its frames once per beat. The stage light's alpha flickers with the
 * number of touches, while ChangeStageLightColor steps its colour through a seven-colour palette.
 * StartPlay sets frameTime, which Update needs once PlayTicks is positive.
 */
using UnityEngine;

public class UI0_BeatLightScript : MonoBehaviour
{
	public UI0_SongPlayer songPlayer;
	public SpriteRenderer beatLightSprite;
	public Sprite[] beatLightSprites;
	private float frameShift;
	private float frameTime;

	public SpriteRenderer stageLightSprite;
	private int stageLightingCount;
	private int stageLightChangeColorCount;
	private int stageLightCountSubtotal;

	public SpriteRenderer sideLeftSprite;
	public SpriteRenderer sideRightSprite;

	void Update()
	{
		// This is the fraction of the current beat that has elapsed. For example, halfway through
		// a beat it is 0.5, and the side sprites sit at alpha 0.5.
		var beatI=(float)(songPlayer.PlayTicks%songPlayer.BeatTimeL) / (float)songPlayer.BeatTimeL;

		sideLeftSprite.color=new Color(1,1,1,1-beatI);
		sideRightSprite.color=new Color(1,1,1,1-beatI);

        if (songPlayer.PlayTicks > 0)
        {
            frameShift += Time.deltaTime;

            beatLightSprite.sprite = beatLightSprites[(int)(frameShift / frameTime)% beatLightSprites.Length];
        }

		var touchNumber = TouchButtonClass.GetTouchNumber();

		stageLightingCount++;

		var color = stageLightSprite.color;
		// Even frames scale alpha with the touch count, while odd frames use only touched or not.
		// The alternation makes the light flicker while fingers are down.
		if ((stageLightingCount % 2) == 0)
		{
			switch(touchNumber)
			{
				case 0:
				color.a = 0.5f;
				break;
				case 1:
				color.a = 0.6f;
				break;
				case 2:
				color.a = 0.8f;
				break;
				case 3:
				color.a = 0.9f;
				break;
				default:
				color.a = 1f;
				break;
			}
		}
		else
		{
			if (touchNumber == 0)
			{
				color.a = 0.5f;
			}else
			{
				color.a = 1f;
			}
		}
		stageLightSprite.color = color;
	}




	internal void ChangeStageLightColor()
	{
		//当前颜色
		var color00 = GetStageLightBeatColor(stageLightChangeColorCount);
		var color01 = GetStageLightBeatColor(stageLightChangeColorCount + 1);
		// The colour blends from palette colour n toward n+1 in fifths. The subtotal runs 0..5, so
		// each pair takes six calls, and the colour reached at 5 repeats as step 0 of the next
		// pair.
		stageLightSprite.color = color00 + (color01 - color00) / 5 * stageLightCountSubtotal;

        if ((stageLightCountSubtotal += 1) > 5)
		{
			stageLightCountSubtotal = 0;
			stageLightChangeColorCount += 1;
		}
	}


	private Color GetStageLightBeatColor(int colorCount)
	{
		Color color = new Color(1, 1, 1, 0.9f);
		switch (colorCount % 7)
		{
			case 0:
				color = new Color(1, 1, 1, 0.9f);
				break;
			case 1:
				color = new Color(1, 0, 0, 0.9f);
				break;
			case 2:
				color = new Color(1, 0, 1, 0.9f);
				break;
			case 3:
				color = new Color(0.3f, 0.3f, 1, 0.9f);
				break;
			case 4:
				color = new Color(0, 1, 1, 0.9f);
				break;
			case 5:
				color = new Color(0, 1, 0, 0.9f);
				break;
			case 6:
				color = new Color(1, 1, 0, 0.9f);
				break;

			default:
			break;
		}
		return color;
	}

	internal void StartPlay()
	{
		frameTime = songPlayer.BeatTime / beatLightSprites.Length;

		stageLightChangeColorCount = UnityEngine.Random.Range(0, 7);
		ChangeStageLightColor();
	}
}
