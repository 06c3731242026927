/*
 * Counts the combo and shows it as per-digit sprites, dimming the display while the combo is
 * broken. After a break, the first five hits only fill breakCombo and preset the digits to 05
 * without lighting the display. From the sixth hit, AddOne increments the digits with carry and
 * flags a redraw. BreakCombo and GetMaxCombo fold the digits back into an integer to track the
 * best combo.
 */
using UnityEngine;

public class UIE_ComboScript : MonoBehaviour {
	public new SpriteRenderer comboRenderer;
	public SpriteRenderer[] comboNumberRens;
	public Sprite[] numberSprites;

	internal MetronomePeopleScript metronomePeopleScript;
	public int figure = 4;
	/// <summary>
	/// Digits are stored least significant first, so combos[0] is the units digit. A carry out of
	/// the last digit is dropped, so with figure 4 the count wraps from 9999 to 0.
	/// </summary>
	private int[] combos;
	private int maxCombo;
	private bool comboChange;

	private bool isDim;
	private int dimCount;

	private bool isBreak;
	private int breakCombo;

	// Use this for initialization
	private void Start () {
		combos = new int[figure];
		isBreak = true;
		Dim();
	}
	
	// Update is called once per frame
	private void Update () {
		if (comboChange && !isBreak) {
			Dim();
			isDim = true;
			comboChange = false;
		}

		if (isDim) {
			dimCount--;
			// Once the counter is below zero, every digit is redrawn in full white from combos.
			if (dimCount < 0) {
				for (int i = 0; i < figure; i++) {
					comboNumberRens[i].color = Color.white;
					comboNumberRens[i].sprite = numberSprites[combos[i]];
				}
				comboRenderer.color = Color.white;
				isDim = false;
			}
		}
	}

	public void AddOne() {
		if (isBreak && breakCombo < 5) {
			breakCombo++;
			if (breakCombo >= 5) {
				// Writes two digits, so figure must be at least 2.
				combos[1] = breakCombo % 100 / 10;
				combos[0] = breakCombo % 10;
			}
			return;
		}

		isBreak = false;

		comboChange = true;
		bool addNext = true;
		for (int i = 0; addNext && i < figure; i++) {
			combos[i]++;

			if (combos[i] > 9) {
				combos[i] = combos[i] % 10;
			} else {
				addNext = false;
			}
		}

		if (metronomePeopleScript) {
			metronomePeopleScript.CurrentCombo(combos);
		}
	}

	internal void ComboCombo(int combo) {
		for (int i = 0; i < combo; ++i) {
			AddOne();
		}
	}

	public void BreakCombo() {
		isBreak = true;
		breakCombo = 0;

		int cmb = 0;
		int fig = 1;
		for (int i = 0; i < combos.Length; i++) {
			// Rebuilds the number from the digits, e.g. {3, 2, 1, 0} gives 3 + 20 + 100 = 123.
			cmb += combos[i] * fig;
			combos[i] = 0;
			comboNumberRens[i].sprite = numberSprites[combos[i]];
			fig = fig * 10;
		}
		maxCombo = cmb > maxCombo ? cmb : maxCombo;

		Dim();

		if (metronomePeopleScript) {
			metronomePeopleScript.Break();
		}
	}

	private void Dim() {
		for (int i = 0; i < figure; i++) {
			comboNumberRens[i].color = new Color(1, 1, 1, 0.2f);
		}
		comboRenderer.color = new Color(1, 1, 1, 0.2f);
	}

	internal int GetMaxCombo() {
		int cmb = 0;
		int fig = 1;
		for (int i = 0; i < combos.Length; i++) {
			cmb += combos[i] * fig;
			// Also zeroes the digits, so the current streak counts toward maxCombo once and is
			// then gone.
			combos[i] = 0;
			fig = fig * 10;
		}
		maxCombo = cmb > maxCombo ? cmb : maxCombo;

		return maxCombo;
	}
}
