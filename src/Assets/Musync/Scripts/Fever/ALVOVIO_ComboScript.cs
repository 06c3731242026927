/*
 * Counts and shows the combo as four decimal digits, stored least significant first in combos.
 * After a break, the first five hits are counted silently. The display resumes at 6, and each hit
 * ripples a carry up through the digits. BreakCombo and GetMaxCombo fold the current digits into
 * maxCombo and zero them.
 */
using UnityEngine;

public class ALVOVIO_ComboScript:MonoBehaviour{

	public SpriteRenderer comboRenderer;

	public SpriteRenderer[] comboNumberRens;

	int[] combos;

	int maxCombo;

	bool comboChange;

	bool isDim;
	int dimCount;

	bool isBreak;

	int breakCombo;

	public Sprite[] numberSprites;

	private int figure = 4;

	internal MetronomePeopleScript metronomePeopleScript;

	// Use this for initialization
	void Start(){
		combos = new int[figure];
		isBreak = true;
		Dim();
	}

	void Update(){
		if(comboChange && !isBreak){
			Dim();
			isDim = true;
			comboChange = false;
		}
		// dimCount is only ever decremented, so this check passes on the first pass and the digits
		// are shown again in the same Update that dimmed them.
		if(isDim){
			dimCount--;
			if(dimCount < 0){
				for(int i = 0; i < figure; i++){
					comboNumberRens[i].color = Color.white;
					comboNumberRens[i].sprite = numberSprites[combos[i]];
				}
				comboRenderer.color = Color.white;
				isDim = false;
			}
		}

	}

	public void AddOne(){
		// Hits 1 to 4 after a break return early. On hit 5 the digits are set to 0 and 5, and hit
		// 6 then counts normally.
		if(isBreak && breakCombo < 5){
			breakCombo++;
			if(breakCombo >= 5){
				combos[1] = (breakCombo % 100) / 10;
				combos[0] = breakCombo % 10;
			}
			return;
		}

		isBreak = false;

		comboChange = true;
		
		bool needAddOne = true;
		// Carry chain: 0199 plus one gives 0200. A 9999 wraps to 0000.
		for(int i = 0; needAddOne && i < figure; i++){
			combos[i]++;
			if(combos[i] > 9){
				combos[i] = combos[i] % 10;
			}else{
				needAddOne = false;
			}
		}
		if(metronomePeopleScript)
			metronomePeopleScript.CurrentCombo(combos);
	}

	internal void ComboCombo(int combo){
		for(int i = 0; i < combo; i++){
			AddOne();
		}
	}

	public void BreakCombo(){
		isBreak = true;
		breakCombo = 0;
		int tempCombo = 0;
		int shift = 1;
		// Rebuilds the value from the digits. Digits 3, 2, 0, 0 (least significant first) give 3 +
		// 20 = 23.
		for(int i = 0; i < combos.Length; i++){
			tempCombo += combos[i] * shift;
			combos[i] = 0;
			comboNumberRens[i].sprite = numberSprites[combos[i]];
			shift *= 10;
		}
		maxCombo = tempCombo > maxCombo ? tempCombo : maxCombo;
		Dim();
		if(metronomePeopleScript)
			metronomePeopleScript.Break();
	}

	void Dim(){
		for(int i = 0; i < figure; i++){
			comboNumberRens[i].color = new Color(1, 1, 1, 0.2f);
		}
		comboRenderer.color = new Color(1, 1, 1, 0.2f);
	}

	/// <summary>
	/// Like BreakCombo, this zeroes the digits while folding them into maxCombo, so the live combo
	/// is consumed.
	/// </summary>
	internal int GetMaxCombo(){
		int tempCombo = 0;
		int shift = 1;
		for(int i = 0; i < combos.Length; i++){
			tempCombo += combos[i] * shift;
			combos[i] = 0;
			shift *= 10;
		}
		maxCombo = tempCombo > maxCombo ? tempCombo : maxCombo;
		return maxCombo;
	}
}
