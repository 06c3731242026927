/*
 * Shows the running combo as decimal digits on paired sprite renderers, with index 0 holding the
 * ones digit. At start and after a break, the first five hits are only counted and the digits stay
 * dimmed; the next hit shows the combo counted from there. BreakCombo folds the shown value into
 * maxCombo before zeroing, and GetMaxCombo does the same for the final count.
 */
using UnityEngine;

public class UIH_ComboScript : MonoBehaviour
{
    public SpriteRenderer[] comboNumberRens;
    public SpriteRenderer[] comboNumberCodeRens;
    public Sprite[] numberSprites;
    public Sprite[] numberCodeSprites;
    internal MetronomePeopleScript metronomePeopleScript;
    int[] combos;
    int maxCombo;
    bool isBreak;
    int breakCombo;
    public int figure=4;
    // Use this for initialization
    void Start()
    {
        combos = new int[figure];
        isBreak = true;
        int numbela = 1;
        for (int i = 0; i < combos.Length; i++)
        {
            combos[i] = 0;
            comboNumberRens[i].sprite = numberSprites[combos[i]];
            comboNumberCodeRens[i].sprite = numberCodeSprites[combos[i]];
            numbela *= 10;
        }
        Dim();
    }
    internal void AddOne()
    {
        // Traced: hits one to four raise breakCombo; the fifth also writes 5 into the digits but
        // returns without redrawing; the sixth skips this branch, and the increment below shows 6.
        if (isBreak && breakCombo < 5)
        {
            breakCombo++;
            if (breakCombo >= 5)
            {
                combos[1] = breakCombo % 100 / 10;
                combos[0] = breakCombo % 10;
            }
            return;
        }
        isBreak = false;
        bool next = true;
        // Ripple increment: a digit passing 9 wraps to 0 and carries into the next; a carry out of
        // the top digit is dropped, so 9999 becomes 0000.
        for (int i = 0; next && i < figure; i++)
        {
            combos[i]++;
            if (combos[i] > 9)
            {
                combos[i] = combos[i] % 10;
            }
            else
            {
                next = false;
            }
        }
        for (int i = 0; i < figure; i++)
        {
            comboNumberRens[i].color = Color.white;
            comboNumberRens[i].sprite = numberSprites[combos[i]];
            comboNumberCodeRens[i].sprite = numberCodeSprites[combos[i]];
        }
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
        int maxCo = 0;
        int numbela = 1;
        for (int i = 0; i < combos.Length; i++)
        {
            // Rebuilds the number from its digits, e.g. digits {3,2,1,0} give 3 + 20 + 100 = 123.
            maxCo += combos[i] * numbela;
            combos[i] = 0;
            comboNumberRens[i].sprite = numberSprites[combos[i]];
            comboNumberCodeRens[i].sprite = numberCodeSprites[combos[i]];
            numbela *= 10;
        }
        maxCombo = maxCo > maxCombo ? maxCo : maxCombo;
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
            comboNumberRens[i].color = new Color(1, 1, 1, .2f);
        }
    }
    internal int GetMaxCombo()
    {
        int maxCo = 0;
        int numbela = 1;
        for (int i = 0; i < combos.Length; i++)
        {
            maxCo += combos[i] * numbela;
            // This also zeroes the digits, so a second call finds only the stored maxCombo.
            combos[i] = 0;
            numbela *= 10;
        }
        maxCombo = maxCo > maxCombo ? maxCo : maxCombo;
        return maxCombo;
    }
}
