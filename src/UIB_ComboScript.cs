/*
 * Shows the combo as four digit sprites stored least significant first, with a ripple carry on
 * each hit, and dims the display on a break. After every break, and at start, the first five hits
 * are counted silently. On the fifth, the digits are set to 05, so the display resumes at 06. A
 * break folds the current run into maxCombo before clearing it.
 */
using UnityEngine;

public class UIB_ComboScript : MonoBehaviour
{
    public SpriteRenderer comboRenderer;

    public SpriteRenderer[] comboNumberRens;
    public Sprite[] numberSprites;

    internal MetronomePeopleScript metronomePeopleScript;
    int[] combos;

    int maxCombo;
    bool isBreak;
    int figure = 4;

    int breakCombo;

    void Start()
    {
        combos = new int[figure];
        isBreak = true;

        Dim();
    }

    public void AddOne()
    {
        if (isBreak && breakCombo < 5)
        {
            breakCombo++;

            if (breakCombo >= 5)
            {
                // Seeds the digits with the silent count, here 5 gives digits 5 and 0.
                combos[1] = (breakCombo % 100) / 10;
                combos[0] = breakCombo % 10;
            }


            return;
        }

        isBreak = false;
        bool turn = true;

        // Carries through the digits, for example 0199 becomes 0200. 9999 wraps to 0000.
        for (int i = 0; turn && i < figure; i++)
        {
            combos[i]++;

            if (combos[i] > 9)
            {
                combos[i] = combos[i] % 10;
            }
            else
            {
                turn = false;
            }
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

    public void BreakCombo()
    {
        isBreak = true;
        breakCombo = 0;
        int comboNumber = 0;
        int weigth = 1;
        // Rebuilds the number from the digits with weights 1, 10, 100 and 1000.
        for (int i = 0; i < combos.Length; i++)
        {
            comboNumber += combos[i] * weigth;
            combos[i] = 0;
            comboNumberRens[i].sprite = numberSprites[combos[i]];
            weigth *= 10;
        }

        maxCombo = comboNumber > maxCombo ? comboNumber : maxCombo;

        Dim();

        if (metronomePeopleScript)
        {
            metronomePeopleScript.Break();
        }
    }

    void Dim()
    {
        for (int i = 0; i < figure; i++)
        {
            comboNumberRens[i].color = new Color(1, 1, 1, 0.2f);
        }
        comboRenderer.color = new Color(1, 1, 1, 0.2f);
    }

    /// <summary>
    /// Folds the running combo into maxCombo and zeroes the digits, as BreakCombo does, without
    /// dimming.
    /// </summary>
    internal int GetMaxCombo()
    {
        int comboNumber = 0;
        int weigth = 1;

        for (int i = 0; i < combos.Length; i++)
        {
            comboNumber += combos[i] * weigth;
            combos[i] = 0;
            weigth *= 10;
        }

        maxCombo = comboNumber > maxCombo ? comboNumber : maxCombo;
        return maxCombo;
    }
}
