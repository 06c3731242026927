/*
 * Shows the combo counter as up to four digit sprites, with a label and a light bar sized to the
 * visible digits. The count is kept as decimal digits in combos, least significant first, and
 * AddOne increments it with carry. After BreakCombo zeroes the count, the first hits only count up
 * silently until five, and the number reappears at 5. Each Update rebuilds the layout from the
 * digits: it picks sprites, enlarges the leading digit when it is a one, and centres the digits
 * and label around zero. The highest combo reached is kept in maxCombo.
 */
using UnityEngine;

public class UII_ComboScript : MonoBehaviour
{
    public Transform comboLightTrans;
    public SpriteRenderer comboRenderer;
    public SpriteRenderer[] comboNumberRens;
    public SpriteRenderer[] numberGradeRens;
    public SpriteRenderer[] numberLineTrans;
    public Sprite[] numberSprites;
    public Sprite[] numberGradeSprites;
    private Transform[][] numberGradeTranss;
    private bool[][] numberGradeDisplays;
    internal MetronomePeopleScript metronomePeopleScript;

    /// <summary>
    /// Number of digit slots. The arrays of renderers and transforms must have at least this many
    /// entries, and numberGradeRens at least figure - 1.
    /// </summary>
    private int figure = 4;
    private int[] combos;
    private int maxCombo;
    private bool comboChange = false;
    private int dimCount = 0;

    private float comboMessageWidth = 1.2f;
    private float comboNumberWidth = 1.4f;

    private bool isBreak;
    private int breakCombo;

    /// <summary>
    /// Only two screen ratio types get a custom placement; every other ratio keeps the placement
    /// set in the scene.
    /// </summary>
    private void Start()
    {
        switch ( CameraAdapter.GetRatioTypeWithRegular())
        {
            case CameraAdapter.ScreenRatioType.IPad_43:
                transform.localPosition = new Vector3(0f, 1000f, -435f);
                transform.localScale = new Vector3(120f, 120f, 1f);
                break;

            case CameraAdapter.ScreenRatioType.IPhone4_32:
                transform.localPosition = new Vector3(0f, 1000f, -380f);
                break;
        }
        
        numberGradeTranss = new Transform[figure][];
        numberGradeDisplays = new bool[figure][];

        for (int i = 0; i < figure; i++)
        {
            numberGradeDisplays[i] = new bool[2];
            // Slot 0 is the digit, slot 1 the digit's grade mark (units have none, so it is null
            // for i == 0 and is only read when i > 0), and slot 2 the line object after the digit.
            numberGradeTranss[i] = new Transform[3];
            numberGradeTranss[i][0] = comboNumberRens[i].transform;
            numberGradeTranss[i][1] = (i == 0) ? null : numberGradeRens[i - 1].transform;
            numberGradeTranss[i][2] = numberLineTrans[i].transform;
        }

        combos = new int[figure];
        // Starting at -1 makes the AddOne below land on exactly 0. BreakCombo then leaves the
        // counter in the break state with all digits zero.
        combos[0] = -1;
        AddOne();
        BreakCombo();
    }

    private void Update()
    {
        if (comboChange && !isBreak)
        {//活了
            comboChange = false;
        }

        //数位
        for (int i = 0; i < figure; i++)
        {
            comboNumberRens[i].color = Color.white;
            // The digit value is used directly as the index into numberSprites, so it needs at
            // least ten entries.
            comboNumberRens[i].sprite = numberSprites[combos[i]];
            numberGradeTranss[i][2].gameObject.SetActive(false);
        }

        //质量一般的位数分布
        for (int i = 0; i < comboNumberRens.Length; i++)
        {
            if (comboNumberRens[i].sprite == null)
            {
                numberGradeDisplays[i][0] = false;
                if (i > 0)
                {
                    numberGradeRens[i - 1].sprite = null;
                }
            }
            else
            {
                numberGradeDisplays[i][0] = true;
                if (i > 0)
                {
                    numberGradeRens[i - 1].sprite = numberGradeSprites[i-1];
                }
            }
            numberGradeDisplays[i][1] = false;
        }

        //质量更高的位数分布
        for (int i = 3; i > 0; i--)
        {
            if (comboNumberRens[i].sprite == null)
            {
                continue;
            }
            if (comboNumberRens[i].sprite == numberSprites[1])
            {
                comboNumberRens[i].sprite = null;
                numberGradeDisplays[i][1] = true;
            }
            break;
        }

        //位数总宽度
        float numberLength = 0f;
        // numberLength becomes the position of the highest nonzero digit plus one. For example, 25
        // gives 2, and 0 gives 0, so only the label is laid out.
        for (int i = combos.Length - 1; i >= 0; i--)
        {
            if (combos[i] > 0)
            {
                numberLength = i + 1;
                if (numberGradeDisplays[i][1])
                {
                    numberLength += 0.5f;
                }
                break;
            }
        }

        //最终宽度
        float totalLength = comboMessageWidth + numberLength * comboNumberWidth;
        // Worked example for 25: 1.2 + 2 * 1.4 - 0.5 = 3.5. Placement starts at 1.75, the digits
        // centre at 1.05 and -0.35, and the label ends up at -1.05 - 0.6 = -1.65.
        totalLength += ((int)numberLength) > 0 ? -0.5f : 0f;

        //放置位置
        float position = totalLength / 2f;
        for (int i = 0; i < (int)numberLength; i++)
        {
            float numberWidth = comboNumberWidth;
            if (numberGradeDisplays[i][1])
            {
                numberWidth = comboNumberWidth * 1.5f;
            }

            numberGradeTranss[i][2].gameObject.SetActive(true);

            float numberTrans = position - numberWidth / 2f;
            // Digits above the units are raised by 0.6 so that their grade mark fits under them at
            // -0.6.
            numberGradeTranss[i][0].localPosition = new Vector3(numberTrans, i > 0 ? 0.6f : 0f, numberGradeTranss[i][0].localPosition.z);

            if (i > 0)
            {
                if (numberGradeDisplays[i][1])
                {
                    numberGradeTranss[i][1].localPosition = new Vector3(numberTrans, 0f, numberGradeTranss[i][1].localPosition.z);
                    // A leading one is hidden above, so its grade mark moves up to the digit's own
                    // height and grows 1.5 times into the wider slot.
                    numberGradeTranss[i][1].localScale = new Vector3(0.28f, 0.28f, 1f) * 1.5f;
                }
                else
                {
                    numberGradeTranss[i][1].localPosition = new Vector3(numberTrans, -0.6f, numberGradeTranss[i][1].localPosition.z);
                    numberGradeTranss[i][1].localScale = new Vector3(0.28f, 0.28f, 1f);
                }
            }

            position -= numberWidth;
            numberGradeTranss[i][2].localPosition = new Vector3(position, 0f, numberGradeTranss[i][2].localPosition.z);
        }

        comboRenderer.transform.localPosition = new Vector3(position - comboMessageWidth / 2f, 0f, 0f);

        // The half unit taken off above is added back for the light, so 25 gives a scale of 0.24 *
        // 4 = 0.96.
        comboLightTrans.localScale = new Vector3(0.24f * (totalLength + (((int)numberLength) > 0 ? 0.5f : 0f)), 1f, 1f);
    }

    public void AddOne()
    {
        // Break state: the first five hits are only counted. On the fifth, the digits are set to
        // 05 and the method returns; the next hit leaves the break state and carries on from 5 to
        // 6.
        if (isBreak && breakCombo < 5)
        {
            breakCombo++;
            if (breakCombo >= 5)
            {
                combos[1] = (breakCombo % 100) / 10;
                combos[0] = breakCombo % 10;
            }
            return;
        }

        isBreak = false;
        comboChange = true;

        bool over = true;
        // Decimal carry: a digit past 9 wraps to 0 and the next digit is incremented. After 9999
        // every digit wraps, and the count shows 0000.
        for (int i = 0; over && i < figure; i++)
        {
            combos[i]++;
            if (combos[i] > 9)
            {
                combos[i] = combos[i] % 10;
            }
            else
            {
                over = false;
            }
        }
        
        if (metronomePeopleScript)
        {
            metronomePeopleScript.CurrentCombo(combos);
        }
    }

    /// <summary>
    /// Adds combo hits one at a time through AddOne, so the break-state counting applies; zero or a
    /// negative count does nothing.
    /// </summary>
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

        int total = 0;
        int ten = 1;
        // Rebuilds the integer from the little-endian digits (units times 1, tens times 10, and so
        // on) before zeroing them, so the run can be compared with maxCombo.
        for (int i = 0; i < combos.Length; i++)
        {
            total += combos[i] * ten;
            combos[i] = 0;
            comboNumberRens[i].sprite = numberSprites[combos[i]];
            ten *= 10;
        }
        maxCombo = total > maxCombo ? total : maxCombo;

        if (metronomePeopleScript)
        {
            metronomePeopleScript.Break();
        }
    }

    /// <summary>
    /// Folds the current run into maxCombo the same way BreakCombo does. It also zeroes the digits,
    /// but leaves the renderers and the break state as they are.
    /// </summary>
    internal int GetMaxCombo()
    {
        int total = 0;
        int ten = 1;
        for (int i = 0; i < combos.Length; i++)
        {
            total += combos[i] * ten;
            combos[i] = 0;
            ten *= 10;
        }
        maxCombo = total > maxCombo ? total : maxCombo;

        return maxCombo;
    }
}
