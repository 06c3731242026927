/*
 * Shows the running combo as per-digit sprites, holding the count in combos with the ones digit at
 * index 0 and carrying upward on each hit. After a break, the first five hits are counted
 * silently, and the display then resumes from 5. Each visible change dims the digits for one frame
 * to flash them. BreakCombo and GetMaxCombo fold the digits into a number to keep the best combo,
 * and an optional metronome script is told of every count and break.
 */
using UnityEngine;

public class UIA_ComboScript : MonoBehaviour
{
    public SpriteRenderer comboRenderer;
    public SpriteRenderer comboRendererInv;
    public SpriteRenderer[] comboNumberRens;
    public SpriteRenderer[] comboNumberRensInv;
    public Sprite[] numberSprites;
    public int figure = 4;
    internal MetronomePeopleScript metronomePeopleScript;
    
    private int[] combos = new int[4] { 0, 0, 0, 0 };
    private int maxCombo;
    private bool comboChange;
    private bool isDim;
    private int dimCount;
    private bool isBreak;
    private int breakCombo;

    void Start()
    {
        // The digit count follows figure, which the renderer arrays must be at least as long as.
        combos = new int[figure];
        isBreak = true;
        Dim();
    }
    
    void Update()
    {
        if (comboChange && !isBreak)
        {
            Dim();
            isDim = true;
            comboChange = false;
            // The dim is undone on the next frame: this frame takes dimCount to 0, and the next
            // takes it to -1.
            dimCount = 1;
        }

        if (isDim)
        {
            dimCount--;
            if (dimCount < 0)
            {
                for (int i = 0; i < figure; i++)
                {
                    comboNumberRens[i].color = Color.white;
                    comboNumberRens[i].sprite = numberSprites[combos[i]];
                    comboNumberRensInv[i].color = new Color(1f, 1f, 1f, 0.15f);
                    comboNumberRensInv[i].sprite = numberSprites[combos[i]];
                }
                comboRenderer.color = Color.white;
                comboRendererInv.color = new Color(1f, 1f, 1f, 0.07f);
                isDim = false;
            }
        }
    }

    public void AddOne()
    {
        if (isBreak && breakCombo < 5)
        {
            breakCombo++;
            // On the fifth silent hit the digits become 05, and the sixth hit then shows 6.
            if (breakCombo >= 5)
            {
                combos[1] = breakCombo % 100 / 10;
                combos[0] = breakCombo % 10;
            }
            return;
        }
        isBreak = false;
        comboChange = true;
        bool addNext = true;
        // Ripple carry: [9,9,0,0] (99) becomes [0,0,1,0] (100), and past 9999 all digits wrap to
        // 0.
        for (int i = 0; addNext && i < figure; i++)
        {
            combos[i]++;
            if (combos[i] > 9)
            {
                combos[i] = combos[i] % 10;
            }
            else
            {
                addNext = false;
            }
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

    public void BreakCombo()
    {
        isBreak = true;
        breakCombo = 0;

        int value = 0, mu = 1;
        for (int i = 0; i < combos.Length; i++)
        {
            // Digits are weighted 1, 10, 100 and so on, so [3,2,1,0] gives 123.
            value += combos[i] * mu;
            combos[i] = 0;
            comboNumberRens[i].sprite = numberSprites[combos[i]];
            comboNumberRensInv[i].sprite = numberSprites[combos[i]];
            mu *= 10;
        }
        maxCombo = value > maxCombo ? value : maxCombo;
        Dim();

        if (metronomePeopleScript)
        {
            metronomePeopleScript.Break();
        }
    }

    private void Dim()
    {
        for (int i = 0; i < figure; i++)
        {
            comboNumberRens[i].color = new Color(1f, 1f, 1f, 0.2f);
            comboNumberRensInv[i].color = new Color(1f, 1f, 1f, 0.05f);
        }
        comboRenderer.color = new Color(1f, 1f, 1f, 0.2f);
        comboRendererInv.color = new Color(1f, 1f, 1f, 0.05f);
    }

    internal int GetMaxCombo()
    {
        int value = 0, mu = 1;
        for (int i = 0; i < combos.Length; i++)
        {
            value += combos[i] * mu;
            // The digits are zeroed here too, as in BreakCombo but without redrawing the sprites.
            combos[i] = 0;
            mu *= 10;
        }
        maxCombo = value > maxCombo ? value : maxCombo;
        return maxCombo;
    }
}
