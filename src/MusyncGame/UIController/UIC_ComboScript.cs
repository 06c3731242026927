/*
 * Keeps the combo count as one digit sprite per place. Digits are stored least significant first
 * in combos. After a break, the first five hits only raise breakCombo while the digits stay
 * dimmed. The fifth hit loads 05, and the sixth shows 6 and lights the display. BreakCombo and
 * GetMaxCombo rebuild the number from the digits, fold it into maxCombo and zero the digits.
 */
using UnityEngine;

public class UIC_ComboScript : MonoBehaviour
{
    public SpriteRenderer comboRenderer;
    public SpriteRenderer comboBgRenderer;
    public SpriteRenderer[] comboNumberRens;
    public Sprite[] numberSprites;
    public int figure = 4;

    internal MetronomePeopleScript metronomePeopleScript;
    private int[] combos;
    private int maxCombo;

    private bool isBreak;
    private int breakCombo;

    void Start ()
    {
        // comboNumberRens must have at least figure entries, and figure must be at least 2, since
        // combos[1] is written when the count resumes.
        combos = new int[figure];
        isBreak = true;
        Dim();
    }

	public void AddOne()
    {
        // For example, after a break, calls 1 to 4 only count. Call 5 sets the digits to 0 and 5
        // and returns. Call 6 fails this test and increments to 6.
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
        bool running = true;
        // Ripple carry: digits [9,9,0,0] (99) become [0,0,1,0] (100). If every digit is 9, all of
        // them wrap to 0.
        for (int i = 0; running && i < figure; i++)
        {
            combos[i]++;
            if (combos[i] > 9)
            {
                combos[i] = combos[i] % 10;
            }
            else
            {
                running = false;
            }
        }
        for (int i = 0; i < figure; i++)
        {
            comboNumberRens[i].color = Color.white;
            comboNumberRens[i].sprite = numberSprites[combos[i]];
        }
        comboRenderer.color = Color.white;
        comboBgRenderer.color = Color.white;

        if (metronomePeopleScript)
            metronomePeopleScript.CurrentCombo(combos);
    }

    internal void ComboCombo(int combo)
    {
        for (int i = 0; i < combo; i++)
            AddOne();
    }

    public void BreakCombo()
    {
        isBreak = true;
        breakCombo = 0;
        int combo = 0;
        int beatCount = 1;
        // Rebuilds the value: digits [3,2,0,0] give 3 + 2*10 = 23.
        for (int i = 0; i < combos.Length; i++)
        {
            combo += combos[i] * beatCount;
            combos[i] = 0;
            comboNumberRens[i].sprite = numberSprites[combos[i]];
            beatCount *= 10;
        }
        maxCombo = combo > maxCombo ? combo : maxCombo;
        Dim();
        if (metronomePeopleScript)
            metronomePeopleScript.Break();
    }

    private void Dim()
    {
        for (int i = 0; i < figure; i++)
        {
            comboNumberRens[i].color = new Color(1, 1, 1, 0.2f);
        }
        comboRenderer.color = new Color(1, 1, 1, 0.2f);
        comboBgRenderer.color = new Color(1, 1, 1, 0.05f);
    }

    /// <summary>
    /// This also zeroes the digits, so the current run is folded into maxCombo and then dropped
    /// from the count.
    /// </summary>
    internal int GetMaxCombo()
    {
        int combo = 0;
        int beatCount = 1;
        for (int i = 0; i < combos.Length; i++)
        {
            combo += combos[i] * beatCount;
            combos[i] = 0;
            beatCount *= 10;
        }
        maxCombo = combo > maxCombo ? combo : maxCombo;
        return maxCombo;
    }
}
