/*
 * Shows the current combo as decimal digit sprites, with the least significant digit in combos[0],
 * and tracks the highest combo reached. After a break, the first five hits only count in
 * breakCombo, and then the stored digits are set to 5. Later hits carry through the digits, and
 * each change dims the display for one frame before the new digits are drawn.
 */
using UnityEngine;

public class UI0_ComboScript : MonoBehaviour
{

	public SpriteRenderer comboRenderer;
	public SpriteRenderer comboRendererInv;

	public SpriteRenderer[] comboNumberRens;

	public SpriteRenderer[] comboNumberRensInv;
	public Sprite[] numberSprites;

	public int figure=4;

    private int maxCombo = 0;

    /// <summary>
    /// Start replaces this with an array of figure digits. The top digit wraps without carry, so
    /// with 4 digits, 9999 plus one becomes 0000.
    /// </summary>
    private int[] combos = new int[4];
	private bool comboChange = false;
	private bool isDim=false;
	private int dimCount=0;
	private bool isBreak=false;
	private int breakCombo=0;


    // Use this for initialization
    void Start()
	{
		combos = new int[figure];

        isBreak = true;

        Dim();
    }

    // Update is called once per frame
    void Update()
	{
		// dimCount of 1 is decremented to 0 in this same frame, so the refresh happens on the next
		// Update.
		if (comboChange&& !isBreak)
		{
			Dim();
			isDim = true;
			comboChange = false;
			dimCount = 1;
		}

		if (isDim)
		{
			dimCount--;

			if (dimCount < 0)
			{
				for (int i=0;i<figure;i++)
				{
					comboNumberRens[i].color= Color.white;
					comboNumberRens[i].sprite=numberSprites[combos[i]];
				}
				comboRenderer.color = Color.white;
				isDim = false;
			}

		}
	}

    public void AddOne()
    {
        if (isBreak && breakCombo < 5)
        {
            breakCombo += 1;
            if (breakCombo >= 5)
            {
                combos[1] = (breakCombo % 100) / 10;
                combos[0] = breakCombo % 10;
            }
        }
        else
        {
            isBreak = false;

            comboChange = true;
            var rising = true;
            // The carry ripples up through the digits: [9,9,1,0] (combo 199) becomes [0,0,2,0]
            // (200).
            for (int i = 0; (rising && i < figure); i++)
            {
                combos[i] += 1;
                if (combos[i] > 9)
                {
                    combos[i] = (combos[i] % 10);

                }
                else
                {
                    rising = false;
                }
            }
        }
    }

    internal void ComboCombo(int combo)
    {
        for (int i=0;i<combo;i++)
        {
            AddOne();
        }

    }

    public void BreakCombo()
	{
        isBreak = true;
        breakCombo = 0;

        int tempInt = 0;
        int power = 1;
        for (int i = 0; i < combos.Length; i++)
        {
            tempInt += combos[i] * power;
            combos[i] = 0;
            comboNumberRens[i].sprite = numberSprites[combos[i]];
            power *= 10;
        }
        maxCombo = (tempInt > maxCombo) ? tempInt : maxCombo;
        Dim();

    }

	private void Dim()
	{

		for (int i = 0; i < figure; i++)
		{
			comboNumberRens[i].color = new Color(1, 1, 1, 0.2f);

		}
		comboRenderer.color= new Color(1, 1, 1, 0.2f);

	}

    /// <summary>
    /// This folds the current digits into maxCombo the same way BreakCombo does, and also resets
    /// them to zero.
    /// </summary>
    internal int GetMaxCombo()
    {
        int tempInt = 0;
        int power = 1;
        for (int i = 0; i < combos.Length; i++)
        {
            tempInt += combos[i] * power;
            combos[i] = 0;
            power *= 10;
        }
        maxCombo = (tempInt > maxCombo) ? tempInt : maxCombo;

        return maxCombo;
    }
}
