/*
 * Shows the current combo as per-digit sprites and keeps the highest combo reached. The count
 * lives in combos as decimal digits, ones digit first, and AddOne advances it by carry. After a
 * break, and at start, hits are counted silently up to five, and the lit digits appear from the
 * sixth. BreakCombo and GetMaxCombo turn the digits back into a number, keep the larger of it and
 * maxCombo, and zero the digits.
 */
using UnityEngine;

public class UID_ComboScript : MonoBehaviour {

    public int figure = 4;

    public SpriteRenderer comboRenderer;
    public SpriteRenderer[] comboNumberRens;

    public Sprite[] numberSprites;

    internal MetronomePeopleScript metronomePeopleScript;

    /// <summary>
    /// Digit i holds the 10^i place; a count past what figure digits can hold wraps to zero.
    /// </summary>
    private int[] combos;

    private int maxCombo;
    private bool isBreak;
    private int breakCombo;

	// Use this for initialization
	void Start () {
        combos = new int[figure];
        isBreak = true;
        Dim();
	}

    private void Dim()
    {
        for (int i = 0; i < figure; i++)
        {
            comboNumberRens[i].color = new Color(1f, 1f, 1f, 0.2f);
        }
        comboRenderer.color = new Color(1f, 1f, 1f, 0.2f);
    }

    internal void AddOne()
    {
        if (isBreak && breakCombo < 5)
        {
            breakCombo++;
            if (breakCombo >= 5)
            {
                // At the fifth silent hit the count becomes digits [5,0,...], which needs figure
                // of at least 2, so the next call shows 6.
                combos[1] = breakCombo % 100 / 10;
                combos[0] = breakCombo % 10;
            }
            return;
        }
        isBreak = false;
        // Ripple carry: [9,9,1] becomes [0,0,2], that is 199 to 200; the loop ends as soon as a
        // digit takes the carry without passing 9.
        for (int i = 0, add = 1; add == 1 && i < figure; i++)
        {
            combos[i] += add;
            if (combos[i] > 9)
            {
                combos[i] = combos[i] % 10;
            }
            else
                add = 0;
        }
        for (int i = 0; i < figure; i++)
        {
            comboNumberRens[i].color = Color.white;
            comboNumberRens[i].sprite = numberSprites[combos[i]];
        }
        comboRenderer.color = Color.white;

        if (metronomePeopleScript)
        {
            metronomePeopleScript.CurrentCombo(combos);
        }
    }

    internal void ComboCombo(int combo)
    {
        for (int i = 0; i < combo; i++)
        {
            AddOne();
        }
    }

    internal void BreakCombo()
    {
        isBreak = true;
        breakCombo = 0;
        int addup = 0;
        // Digits [3,2,1] sum as 3 + 20 + 100 = 123.
        for (int i = 0, ten = 1; i < combos.Length; i++)
        {
            addup += combos[i] * ten ;
            combos[i] = 0;
            comboNumberRens[i].sprite = numberSprites[combos[i]];
            ten *= 10;
        }
        maxCombo = addup > maxCombo ? addup : maxCombo;

        Dim();
        if (metronomePeopleScript)
        {
            metronomePeopleScript.Break();
        }
    }

    internal int GetMaxCombo()
    {
        int result = 0;
        for (int i = 0, ten = 1; i < combos.Length; i++)
        {
            result += combos[i] * ten;
            // Clears the digits like BreakCombo but leaves the shown sprites as they are.
            combos[i] = 0;
            ten *= 10;
        }
        maxCombo = result > maxCombo ? result : maxCombo;
        return maxCombo;
    }
}
