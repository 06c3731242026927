/*
 * Sets up and animates the per-track touch effects. Start gives each track its button sign sprite
 * from TouchButtonClass.ButtonNamesByTrack and, for a 4-button layout, rearranges and hides
 * effects and lines. Update shows a track's effect at full scale while its finger button is on
 * screen and shrinks it away over 0.4 s after release. Arrays are indexed by track number, and
 * Update only touches tracks 2 to 7.
 */
using UnityEngine;

public class UI0_ButtonEffectScript : MonoBehaviour
{
	public SpriteRenderer[] buttonSignByTrack;
    public SpriteRenderer[] buttonSignInvByTrack;
    public Sprite[] buttonSignSprites;

	public Transform[] buttonEffects;
	public Transform[] buttonEffectScales;
	public Transform[] buttonEffectContents;

	/// <summary>
	/// Only indices 3 to 6 are read, in the 4-button layout. There the four effects sit 0.621
	/// apart, centred on zero.
	/// </summary>
	private Vector3[] buttonEffectPositions=new Vector3[] {default(Vector3), default(Vector3),default(Vector3),
	new Vector3(-0.9315f, 0,0),new Vector3(-0.3105f, 0,0),new Vector3(0.3105f, 0,0),new Vector3(0.9315f, 0,0)};

	public Transform[] trackIntervalLines;

	/// <summary>
	/// This is also read only at indices 3 to 6. Index 6 holds default, and that line is hidden in
	/// that layout.
	/// </summary>
	private Vector3[] trackIntervalLinePositions=new Vector3[] {default(Vector3), default(Vector3),default(Vector3),
	new Vector3(-1.035f*0.6f, 0, 0),new Vector3(0, 0, 0),new Vector3(1.035f*0.6f, 0, 0),default(Vector3)};

	/// <summary>
	/// These are the seconds since release for each track, indexed by track number.
	/// </summary>
	private float[] timeShifts=new float[9];

    // Use this for initialization
    void Start()
	{
		for (int i = 0; i < TouchButtonClass.ButtonNamesByTrack.Length; i++)
		{

    // Unity's bool test on the renderer skips tracks whose slot is unassigned or destroyed.
    if (buttonSignByTrack[i])
    {
        // Names jb0 to jb11 pick the sign sprite with that index for both renderers. Any other
        // name clears both sprites.
        switch (TouchButtonClass.ButtonNamesByTrack[i])
        {
            case "jb0":
                buttonSignByTrack[i].sprite = buttonSignSprites[0];
                buttonSignInvByTrack[i].sprite = buttonSignSprites[0];
                break;
            case "jb1":
                buttonSignByTrack[i].sprite = buttonSignSprites[1];
                buttonSignInvByTrack[i].sprite = buttonSignSprites[1];
                break;
            case "jb2":
                buttonSignByTrack[i].sprite = buttonSignSprites[2];
                buttonSignInvByTrack[i].sprite = buttonSignSprites[2];
                break;
            case "jb3":
                buttonSignByTrack[i].sprite = buttonSignSprites[3];
                buttonSignInvByTrack[i].sprite = buttonSignSprites[3];
                break;
            case "jb4":
                buttonSignByTrack[i].sprite = buttonSignSprites[4];
                buttonSignInvByTrack[i].sprite = buttonSignSprites[4];
                break;
            case "jb5":
                buttonSignByTrack[i].sprite = buttonSignSprites[5];
                buttonSignInvByTrack[i].sprite = buttonSignSprites[5];
                break;
            case "jb6":
                buttonSignByTrack[i].sprite = buttonSignSprites[6];
                buttonSignInvByTrack[i].sprite = buttonSignSprites[6];
                break;
            case "jb7":
                buttonSignByTrack[i].sprite = buttonSignSprites[7];
                buttonSignInvByTrack[i].sprite = buttonSignSprites[7];
                break;
            case "jb8":
                buttonSignByTrack[i].sprite = buttonSignSprites[8];
                buttonSignInvByTrack[i].sprite = buttonSignSprites[8];
                break;
            case "jb9":
                buttonSignByTrack[i].sprite = buttonSignSprites[9];
                buttonSignInvByTrack[i].sprite = buttonSignSprites[9];
                break;
            case "jb10":
                buttonSignByTrack[i].sprite = buttonSignSprites[10];
                buttonSignInvByTrack[i].sprite = buttonSignSprites[10];
                break;
            case "jb11":
                buttonSignByTrack[i].sprite = buttonSignSprites[11];
                buttonSignInvByTrack[i].sprite = buttonSignSprites[11];
                break;

            default:
                buttonSignByTrack[i].sprite = null;
                buttonSignInvByTrack[i].sprite = null;
                break;
        }
    }
}

        if (UserMemory.ButtonNumber == 4)
        {
            for (int i = 0 ; i < 4; i++)
            {
                int trackOffset = i + 3;

                buttonEffects[trackOffset].localPosition = buttonEffectPositions[trackOffset];
                buttonEffectContents[trackOffset].localScale = new Vector3(buttonEffectContents[trackOffset].localScale.x * 3f / 2f, buttonEffectContents[trackOffset].localScale.y, 1);
                trackIntervalLines[trackOffset].localPosition = trackIntervalLinePositions[trackOffset];
            }

            buttonEffects[2].gameObject.SetActive(false);
            buttonEffects[7].gameObject.SetActive(false);
            trackIntervalLines[2].gameObject.SetActive(false);
            trackIntervalLines[6].gameObject.SetActive(false);
            trackIntervalLines[7].gameObject.SetActive(false);
        }

	}

	// Update is called once per frame
	void Update()
	{

		for (int i = 2; i < 2 + 6; i++)
		{
			var fingerButton = TouchButtonClass.GetFingerTouchButtonsByTrack(i);

			if (fingerButton!=null&&fingerButton.onScreen)
			{
				buttonEffectScales[i].localScale = Vector3.one;
				timeShifts[i] = 0;
			}
			else
			{
				// A scale of zero marks a finished fade, so timing stops until the next touch
				// resets it.
				if (buttonEffectScales[i].localScale.x > 0)
				{
					timeShifts[i] += Time.deltaTime;
					if (timeShifts[i] > 0.4f)
					{
						buttonEffectScales[i].localScale = Vector3.zero;
					}
					else
					{
						// For example, 0.2 s after release the x scale is 1 - PowFastInSlowOut(5,
						// 0.5). Past 0.4 s it snaps to zero.
						buttonEffectScales[i].localScale=new Vector3(1 - Musync.SimpleTween.PowFastInSlowOut(5,(timeShifts[i] / 0.4f)), 1, 1);
					}
				}
			}


		}


	}


}
