/*
 * Keeps the combo as decimal digits in combos, least significant first, and draws them with number
 * sprites. After a break, the first five hits are only counted in breakCombo; later hits increment
 * the digits with carry and notify the metronome script. An increment also flags a change, which
 * Update applies to the renderers. BreakCombo and GetMaxCombo both fold the digits into an int to
 * track the highest combo, and both zero the digits.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIG_ComboScript : MonoBehaviour
{
    public SpriteRenderer comboRenderer;
    public SpriteRenderer[] comboNumberRens;
    public Sprite[] numberSprites;

    /// <summary>
    /// Four digits: a carry out of the top digit is dropped, so 9999 + 1 wraps to 0000.
    /// </summary>
    int figure = 4;
    int[] combos;
    int maxCombo;

    internal MetronomePeopleScript metronomePeopleScript;

    void Start()
    {
        combos = new int[figure];
        // Starts in the broken state, so the opening hits go through the five-hit warm-up.
        isBreak = true;
    }

    bool comboChange;
    bool isDim;
    int dimCount;
    bool isBreak;
    int breakCombo;
    void Update()
    {
        if (comboChange && !isBreak)
        {
            isDim = true;
            comboChange = false;
        }
        // Redraws every digit and restores white once dimCount has dropped below zero.
        if (isDim)
        {
            dimCount--;
            if (dimCount < 0)
            {
                for (int i = 0; i < figure; i++)
                {
                    comboNumberRens[i].color = Color.white;
                    comboNumberRens[i].sprite = numberSprites[combos[i]];
                }
                comboRenderer.color = Color.white;
                isDim = false;
            }
        }
    }

    public void AddOne()
    {
        // While broken, hits only count up breakCombo. The fifth hit seeds the digits with 05 and
        // returns without incrementing, so the sixth hit shows 6 and is the first to set
        // comboChange.
        if (isBreak && breakCombo < 5)
        {
            breakCombo++;
            // 之前一直+1所以顺序为反序
            if (breakCombo >= 5)
            {
                combos[1] = breakCombo % 100 / 10;
                combos[0] = breakCombo % 10;
            }
            return;
        }
        else
        {
            isBreak = false;
        }
        
        
        comboChange = true;
        bool shouldRun = true;
        // Ripple carry: digits [9,9,0,0] (99) become [0,0,1,0] (100), and the loop stops at the
        // first digit that does not overflow.
        for (int i = 0; shouldRun && i < figure; i++)
        {
            combos[i]++;
            if (combos[i] > 9)
            {
                combos[i] = combos[i] % 10;
            }
            else
            {
                shouldRun = false;
            }
        }

        if(metronomePeopleScript)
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
        int max = 0;
        int pow = 1;
        // Weights each digit by its power of ten, e.g. [3,2,1,0] gives 3 + 20 + 100 = 123.
        for (int i = 0; i < combos.Length; i++)
        {
            max += combos[i] * pow;
            combos[i] = 0;
            // Sprites are reset here directly, because Update redraws only after an increment.
            comboNumberRens[i].sprite = numberSprites[combos[i]];
            pow *= 10;
        }
        maxCombo = max > maxCombo ? max : maxCombo;

        if (metronomePeopleScript)
        {
            metronomePeopleScript.Break();
        }
    }

    internal int GetMaxCombo()
    {
        int max = 0;
        int pow = 1;
        for (int i = 0; i < combos.Length; i++)
        {
            max += combos[i] * pow;
            // This also zeroes the live digits, so calling it mid-song resets the current combo.
            combos[i] = 0;
            pow *= 10;
        }
        maxCombo = max > maxCombo ? max : maxCombo;

        return maxCombo;
    }
}
