/*
 * Keeps the running combo as four decimal digits, lowest first, and mirrors them onto left and
 * right digit sprites and their light overlays. AddOne increments with carry and lights the
 * display. BreakCombo folds the digits into maxCombo, zeroes them and dims the display. ComboCombo
 * repeats AddOne. After a break, the first five hits only count toward breakCombo before normal
 * counting resumes. If a metronome script is set, it is told the new digits or the break.
 */
using UnityEngine;
using BMSLib;

public class UIJ_ComboScript : MonoBehaviour
{
    public static UIJ_ComboScript Instance;

    public SpriteRenderer[] Cmop;

    public SpriteRenderer comboRenderer;
    public SpriteRenderer comboRenderer_right;
    public SpriteRenderer[] comboNumberRens;
    public SpriteRenderer[] comboNumberLeftLightRens;
    public SpriteRenderer[] comboNumberRightLightRens;
    public SpriteRenderer[] comboNumberRens_right;
    /// <summary>
    /// Both sprite arrays are indexed by digit value, so each needs entries for 0 through 9.
    /// </summary>
    public Sprite[] numberSprites;
    public Sprite[] numberLightSprites;

    internal MetronomePeopleScript metronomePeopleScript;

    //数字的组数
    private int figure = 4;

    //当前的连击
    private int[] combos;

    //最大的连击
    private int maxCombo;

    //是不是长时间断连；
    private bool isBreak;

    //如果断连是否累积“断连数”
    private int breakCombo;

    //是，些个随机数
    private float randomNum;

    //唯一对计时╭(╯^╰)╮
    private float time;

    //Unity生命周期唯一入口
    private void Awake()
    {
        Instance = this;
    }

    //Unity生命周期同上
    private void Start()
    {
        // combos[0] is the ones digit; with four digits the count wraps from 9999 back to 0000,
        // because the final carry is dropped.
        combos = new int[figure];

        // Starting in the break state means the first five hits of the song only build breakCombo.
        isBreak = true;

        //让数字变灰
        Dim();
    }

    private void Update()
    {
        time += Time.deltaTime;
    }

    private void RandomColoe(int i)
    {
        randomNum = Random.Range(0f, 0.4f);

        Cmop[i].color = new Color(1f, 1f, 1f, randomNum);
    }

    //见名知意，简单的加一
    public void AddOne()
    {
        // After a break, hits one to four only raise breakCombo. The fifth sets the digits to 0
        // and 5 (5 % 100 / 10 = 0, 5 % 10 = 5) and returns without redrawing, so the display stays
        // dim. The sixth hit is the first to reach the increment below, and it shows 6.
        if (isBreak && breakCombo < 5)
        {
            ++breakCombo;
            if (breakCombo >= 5)
            {
                combos[1] = breakCombo % 100 / 10;
                combos[0] = breakCombo % 10;
            }

            return;
        }

        isBreak = false;
        bool carry = true;
        // Carry moves upward: 199 stored as {9,9,1,0} becomes {0,0,2,0}.
        for (int i = 0; carry && i < figure; i++)
        {
            ++combos[i];
            if (combos[i] > 9)
            {
                combos[i] %= 10;
            }
            else
            {
                carry = false;
            }
        }

        for (int i = 0; i < figure; ++i)
        {
            comboNumberRens[i].color = new Color(1f, 1f, 1f, 0.5f);
            comboNumberRens_right[i].color= new Color(1f, 1f, 1f, 0.5f);
            comboNumberLeftLightRens[i].color = new Color(1f,1f,1f,1f);
            comboNumberRightLightRens[i].color = new Color(1f,1f,1f,1f);
            comboNumberRens[i].sprite = numberSprites[combos[i]];
            comboNumberLeftLightRens[i].sprite = numberLightSprites[combos[i]];
            comboNumberRightLightRens[i].sprite = numberLightSprites[combos[i]];
            comboNumberRens_right[i].sprite = numberSprites[combos[i]];
        }

        comboRenderer.color = new Color(1f, 1f, 1f, 0.5f);
        comboRenderer_right.color = new Color(1f, 1f, 1f, 0.5f);
        if (metronomePeopleScript)
        {
            metronomePeopleScript.CurrentCombo(combos);
        }
    }

    /// <summary>
    /// Adds hits one at a time so break counting and carries behave as they do for single hits;
    /// zero or a negative count adds nothing.
    /// </summary>
    internal void ComboCombo(int combo)
    {
        for (int i = 0; i < combo; i++)
        {
            AddOne();
        }
    }

    //断连的函数，将combo清零，且计算最大combo
    public void BreakCombo()
    {
        isBreak = true;
        breakCombo = 0;
        int c = 0;
        // k steps through the place values 1, 10, 100 and 1000, so digits {3,2,0,0} give c = 23.
        for (int i = 0, k = 1; i < combos.Length; i++)
        {
            c += combos[i] * k;
            combos[i] = 0;
            comboNumberRens[i].sprite = numberSprites[combos[i]];
            comboNumberLeftLightRens[i].sprite = numberLightSprites[combos[i]];
            comboNumberRightLightRens[i].sprite = numberLightSprites[combos[i]];
            comboNumberRens_right[i].sprite = numberSprites[combos[i]];
            k *= 10;
        }

        // maxCombo only grows, so a short run after a long one leaves it unchanged.
        maxCombo = c > maxCombo ? c : maxCombo;
        Dim();
        if (metronomePeopleScript)
        {
            metronomePeopleScript.Break();
        }
    }

    //让combo变灰的函数
    void Dim()
    {
        for (int i = 0; i < figure; ++i)
        {
            comboNumberRens[i].color = new Color(1f, 1f, 1f, 0.5f);
            comboNumberRens_right[i].color = new Color(1f, 1f, 1f, 0.5f);
            comboNumberLeftLightRens[i].color = new Color(1f,1f,1f,0.5f);
            comboNumberRightLightRens[i].color = new Color(1f,1f,1f,0.5f);
        }

        comboRenderer.color = new Color(1f, 1f, 1f, 0.5f);
        comboRenderer_right.color = new Color(1f, 1f, 1f, 0.5f);
    }


    public void ChangeComboColor(Sprite[] comboLight)
    {
        // Iterates over numberLightSprites.Length, so comboLight must be at least that long.
        // Renderers pick up the new sprites only on the next AddOne or BreakCombo.
        for (int i = 0; i < numberLightSprites.Length; i++)
        {
            numberLightSprites[i] = comboLight[i];
        }
    }

    //获取当前的maxCombo
    internal int GetMaxCombo()
    {
        // Uses the same fold as BreakCombo, so an unbroken final run still counts. It also zeroes
        // the digits without redrawing them, which means a call mid-song restarts the count.
        int c = 0;
        for (int i = 0, k = 1; i < combos.Length; i++)
        {
            c += combos[i] * k;
            combos[i] = 0;
            k *= 10;
        }

        maxCombo = c > maxCombo ? c : maxCombo;
        return maxCombo;
    }
}
