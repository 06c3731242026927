/*
 * Drives a song's pre-play settings panel, where the player steps a sound-helper mode and a scroll
 * speed before a song, and opens help overlays. EnterSpeedUI loads the chosen song's saved speed,
 * clamps both settings through ChangeSpeed and ChangeSoundHelper, then fades the panel in.
 * ExitSpeedUI saves the helper mode and speed and fades the panel out. Each fade disables the
 * shared EventSystem and re-enables it when done, so input is locked during transitions. The
 * enter, exit and next-issue transitions first call StopAllCoroutines, so a new transition cancels
 * a running one.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;

public class SelectSpeedScript : MonoBehaviour {
	public Canvas selectSpeedCanvas;
	public Canvas nextIssusCanvas;
	public Image[] images;
	public Button[] buttons;
	public Text[] texts;

	/// <summary>
	/// Images faded as a group on entry and exit, with the resting alpha of each recorded in the
	/// parallel array below so fades scale toward it rather than toward 1.
	/// </summary>
	Image[] enterShowImages;
	float[] enterShowImageAlphas;
	Image soundHelpImage;
	Image unlockThemeImage;
	Button[] soundHelperChangeButtons;
	public Sprite[] soundHelpSprites;
	Image[] speedNumberImages;
	Button[] speedChangeButtons;
	public Sprite[] numberSprites;
	public Text[] showTexts;
	public GameObject[] helpLables;
	internal Image helpeBgImage;
	public Text[] helpTitleTexts;
	public Text[] helperHelpTexts;
	public Text[] speedHelpTexts;
	public Text[] displayHelpTexts;
	public Text[] judgeHelpTexts;
	Text[] helpTexts;
	public EventSystem eventSystemUI;

	/// <summary>
	/// Index into soundHelpSprites, kept within 0 to Length-1 by ChangeSoundHelper and persisted
	/// under the "SoundHelper" PlayerPrefs key.
	/// </summary>
	int playMode = 2;
	/// <summary>
	/// Set only to true, and only by ExitSpeedUI when the song's stored speed step actually
	/// changed, so other code can tell whether a reload is needed.
	/// </summary>
	internal bool UpdateSpeed {
		get; private set;
	}
	bool endToDestory;
	public AdvSettingScript advSettingScript;
	SongInfoCore selectedSongInfoCore;
	/// <summary>
	/// Speed in half-step units: the song stores SpeedStall as an int equal to speed times two.
	/// </summary>
	float speed;

	/// <summary>
	/// The canvas object is activated but the Canvas component disabled, so children exist and can
	/// be wired up here while nothing is drawn.
	/// </summary>
	void Start () {
		selectSpeedCanvas.gameObject.SetActive(true);
		selectSpeedCanvas.enabled = false;
		soundHelperChangeButtons = new Button[2];
		soundHelperChangeButtons[0] = buttons[0];
		soundHelperChangeButtons[1] = buttons[1];
		speedChangeButtons = new Button[2];
		speedChangeButtons[0] = buttons[2];
		speedChangeButtons[1] = buttons[3];

		bool showCn = MultilingualText.gL() == "cnExamine";

		// The first 34 images are the fade group; images must hold at least 35 entries because
		// index 34 is read below as the help background.
		enterShowImages = new Image[34];
		enterShowImageAlphas = new float[enterShowImages.Length];
		for (int i=0;i<enterShowImages.Length;i++){
			enterShowImages[i] = images[i];
			if(showCn && enterShowImages[i].name == "HelpButton"){
				images[i].rectTransform.localPosition = new Vector3 (104f,97f,0f);
			}
		}
		soundHelpImage = images[3];
		speedNumberImages = new Image[2];
		speedNumberImages[0] = images[6];
		speedNumberImages[1] = images[7];
		unlockThemeImage = images[33];
		helpeBgImage = images[34];

		// Restores the last saved helper mode, defaulting to 2; it is clamped only once
		// ChangeSoundHelper runs on entry.
		playMode = PlayerPrefs.GetInt("SoundHelper",2);

		helpTitleTexts[0].text = MultilingualText.lt("soundHelperTitle1");
		helpTitleTexts[1].text = MultilingualText.lt("soundHelperTitle2");
		helpTitleTexts[2].text = MultilingualText.lt("speedHelperTitle1");
		helpTitleTexts[3].text = MultilingualText.lt("speedHelperTitle2");
		helpTitleTexts[4].text = MultilingualText.lt("displayHelperTitle1");
		helpTitleTexts[5].text = MultilingualText.lt("displayHelperTitle2");
		helpTitleTexts[6].text = MultilingualText.lt("judgeHelperTitle1");
		helpTitleTexts[7].text = MultilingualText.lt("judgeHelperTitle2");

		helperHelpTexts[0].text = MultilingualText.lt("soundHelperTitle");
		helperHelpTexts[1].text = MultilingualText.lt("soundHelperTitleSummary");
		helperHelpTexts[2].text = MultilingualText.lt("soundHelperAuto");
		helperHelpTexts[3].text = MultilingualText.lt("soundHelperP1");
		helperHelpTexts[4].text = MultilingualText.lt("soundHelperStrong");
		helperHelpTexts[5].text = MultilingualText.lt("soundHelperP2");
		helperHelpTexts[6].text = MultilingualText.lt("soundHelperWeak");
		helperHelpTexts[7].text = MultilingualText.lt("soundHelperP3");
		helperHelpTexts[8].text = MultilingualText.lt("soundHelperOff");
		helperHelpTexts[9].text = MultilingualText.lt("soundHelperP4");
		helperHelpTexts[10].text = MultilingualText.lt("soundHelperPs");

		speedHelpTexts[0].text = MultilingualText.lt("speedHelperTitle");
		speedHelpTexts[1].text = MultilingualText.lt("speedHelperTitleSummary");
		speedHelpTexts[2].text = MultilingualText.lt("speedHelperP1");
		speedHelpTexts[3].text = MultilingualText.lt("speedHelperP2");

		displayHelpTexts[0].text = MultilingualText.lt("displayHelperTitle");
		displayHelpTexts[1].text = MultilingualText.lt("displayHelperP1");
		displayHelpTexts[2].text = MultilingualText.lt("displayHelperP2");
		displayHelpTexts[3].text = MultilingualText.lt("displayHelperP3");

		judgeHelpTexts[0].text = MultilingualText.lt("judgeHelperTitle");
		judgeHelpTexts[1].text = MultilingualText.lt("judgeHelperP1");
		judgeHelpTexts[2].text = MultilingualText.lt("judgeHelperP2");
		judgeHelpTexts[3].text = MultilingualText.lt("judgeHelperP3");
	}

	/// <summary>
	/// Steps the mode by offsetMode, then clamps it to the sprite range, dimming (alpha 0.28) and
	/// disabling whichever arrow has reached its end. With 4 sprites, mode 2 plus 1 gives 3, which
	/// equals Length-1, so the right arrow is dimmed.
	/// </summary>
	public void ChangeSoundHelper(int offsetMode)
	{
		playMode += offsetMode;
		if(playMode <= 0)
		{
			playMode = 0;
			soundHelperChangeButtons[0].image.color = new Color(1f,1f,1f,0.28f);
			soundHelperChangeButtons[0].enabled = false;
		}
		else
		{
			soundHelperChangeButtons[0].image.color = Color.white;
			soundHelperChangeButtons[0].enabled = true;
		}

		if(playMode >= soundHelpSprites.Length - 1)
		{
			playMode = soundHelpSprites.Length - 1;
			soundHelperChangeButtons[1].image.color = new Color(1f,1f,1f,0.28f);
			soundHelperChangeButtons[1].enabled = false;
		}
		else
		{
			soundHelperChangeButtons[1].image.color = Color.white;
			soundHelperChangeButtons[1].enabled = true;
		}

		soundHelpImage.sprite = soundHelpSprites[playMode];
		soundHelpImage.SetNativeSize();
	}

	/// <summary>
	/// Steps speed and clamps it between speedStallLimit[0] and speedStallLimit[2], dimming the
	/// arrow at each bound the same way as the helper arrows. Calling with 0 just clamps and
	/// refreshes the display.
	/// </summary>
	public void ChangeSpeed(float addSpeed)
	{
		speed += addSpeed;
		if(speed <= selectedSongInfoCore.speedStallLimit[0])
		{
			speed = selectedSongInfoCore.speedStallLimit[0];
			speedChangeButtons[0].image.color = new Color(1f,1f,1f,0.28f);
			speedChangeButtons[0].enabled = false;
		}
		else
		{
			speedChangeButtons[0].image.color = Color.white;
			speedChangeButtons[0].enabled = true;
		}

		if(speed >= selectedSongInfoCore.speedStallLimit[2])
		{
			speed = selectedSongInfoCore.speedStallLimit[2];
			speedChangeButtons[1].image.color = new Color(1f,1f,1f,0.28f);
			speedChangeButtons[1].enabled = false;
		}
		else
		{
			speedChangeButtons[1].image.color = Color.white;
			speedChangeButtons[1].enabled = true;
		}

		// Shows only the units digit and first decimal: speed 3.5 gives numberSprites[3] and
		// numberSprites[35 % 10] = numberSprites[5]. Anything finer than a tenth is not shown.
		speedNumberImages[0].sprite = numberSprites[(int)speed % 10];
		speedNumberImages[1].sprite = numberSprites[(int)(speed * 10) % 10];
	}

	public void EnterSpeedUI(SongInfoCore selectedSongInfoCore,float time)
	{
		this.selectedSongInfoCore = selectedSongInfoCore;
		// SpeedStall 7 becomes speed 3.5; ChangeSpeed(0) then pulls an out-of-range saved value
		// back inside the limits.
		speed = selectedSongInfoCore.SpeedStall / 2f;
		ChangeSpeed(0);

		// For songs that must play in auto, both arrows are locked and sprite 0 is shown dimmed,
		// but playMode itself is left unchanged, so the player's saved mode survives.
		if(selectedSongInfoCore.mustAuto)
		{
			soundHelperChangeButtons[0].image.color = new Color(1f,1f,1f,0.28f);
			soundHelperChangeButtons[0].enabled = false;
			soundHelperChangeButtons[1].image.color = new Color(1f,1f,1f,0.28f);
			soundHelperChangeButtons[1].enabled = false;
			soundHelpImage.sprite = soundHelpSprites[0];
			soundHelpImage.color = new Color(1f,1f,1f,0.28f);
			soundHelpImage.SetNativeSize();
		}
		else
		{
			soundHelpImage.color = Color.white;
			ChangeSoundHelper(0);
		}

		// Resting alphas are captured after the dimming above, so dimmed images fade in only to
		// their dimmed alpha.
		for(int i=0;i<enterShowImages.Length;i++)
			enterShowImageAlphas[i] = enterShowImages[i].color.a;

		// A theme-unlock image appears when the song's playing scene is one of four scenes whose
		// matching purchase id the user does not hold.
		if((selectedSongInfoCore.playingSceneName == "UIG_PlayingScene" && !UserMemory.HasPurchaseId("HOUSE01",false)) ||
			(selectedSongInfoCore.playingSceneName == "UIH_PlayingScene" && !UserMemory.HasPurchaseId("UNIVERSE01",false)) ||
			(selectedSongInfoCore.playingSceneName == "UII_PlayingScene" && !UserMemory.HasPurchaseId("JAPAN01",false)) ||
			(selectedSongInfoCore.playingSceneName == "UIJ_PlayingScene" && !UserMemory.HasPurchaseId("STAGE01",false)))
		{
			unlockThemeImage.gameObject.SetActive(true);
		}
		else
		{
			unlockThemeImage.gameObject.SetActive(false);
		}
		advSettingScript.advPanel.anchoredPosition = Vector2.zero;
		StopAllCoroutines ();
		StartCoroutine (EnteringSpeedUI (time));
	}

	/// <summary>
	/// The arrows' enabled states are saved and cleared for the fade and restored afterwards, so
	/// any arrow disabled by clamping stays disabled.
	/// </summary>
	IEnumerator EnteringSpeedUI (float selectingTime)
	{
		selectSpeedCanvas.enabled = true;
		float[] speedAlphas = enterShowImageAlphas;

		bool[] soundHelperChangeButtonEnables = new bool[4];
		for(int i=0;i<2;i++)
		{
			soundHelperChangeButtonEnables[i] = soundHelperChangeButtons[i].enabled;
			soundHelperChangeButtons[i].enabled = false;
			soundHelperChangeButtonEnables[2+i] = speedChangeButtons[i].enabled;
			speedChangeButtons[i].enabled = false;
		}

		float selectShift = 0f;
		// Alpha rises linearly with elapsed time: after 0.15 s of a 0.3 s fade, an image resting
		// at 0.8 sits at 0.4. The final values are set after the loop because the last frame stops
		// short of progress 1.
		while(selectShift < selectingTime)
		{
			float progress = selectShift / selectingTime;
			for(int i=0;i<enterShowImages.Length;i++)
			{
				enterShowImages[i].color = new Color(1f,1f,1f,progress * speedAlphas[i]);
			}
			for(int i=0;i<showTexts.Length;i++)
			{
				showTexts[i].color = new Color(showTexts[i].color.r,showTexts[i].color.g,showTexts[i].color.b,progress);
			}
			yield return 0;
			selectShift += Time.deltaTime;
		}

		for(int i=0;i<enterShowImages.Length;i++)
		{
			enterShowImages[i].color = new Color(1f,1f,1f,speedAlphas[i]);
		}
		for(int i=0;i<showTexts.Length;i++)
		{
			showTexts[i].color = new Color(showTexts[i].color.r,showTexts[i].color.g,showTexts[i].color.b,1f);
		}
		soundHelperChangeButtons[0].enabled = soundHelperChangeButtonEnables[0];
		soundHelperChangeButtons[1].enabled = soundHelperChangeButtonEnables[1];
		speedChangeButtons[0].enabled = soundHelperChangeButtonEnables[2];
		speedChangeButtons[1].enabled = soundHelperChangeButtonEnables[3];
		eventSystemUI.enabled = true;
	}

	/// <summary>
	/// Input is locked at once; the mode and advanced settings are saved before the fade starts.
	/// </summary>
	public void ExitSpeedUI(float time,bool endToDestory)
	{
		this.endToDestory = endToDestory;
		eventSystemUI.enabled = false;
		PlayerPrefs.SetInt("SoundHelper",playMode);
		advSettingScript.SaveAdvSetting();
		// Speed 4.0 stores 8; the user record is written only when this differs from the current
		// SpeedStall.
		if(selectedSongInfoCore != null && selectedSongInfoCore.SpeedStall != (int)(speed * 2))
		{
			selectedSongInfoCore.SpeedStall = (int)(speed * 2);
			UserMemory.UpdateSpeedStall(selectedSongInfoCore.SongId,selectedSongInfoCore.SpeedStall);
			UpdateSpeed = true;
		}
		StopAllCoroutines ();
		StartCoroutine (ExitingSpeedUI (time));
	}

	IEnumerator ExitingSpeedUI (float time)
	{
		// Fades from the alphas actually on screen, so an exit that interrupts an entry fade does
		// not jump to full opacity first.
		float[] speedAlphas = new float[enterShowImages.Length];
		for(int i=0;i<enterShowImages.Length;i++)
		{
			speedAlphas[i] = enterShowImages[i].color.a;
		}
		float timeShift = 0f;
		while(timeShift < time)
		{
			float progress = timeShift / time;
			for(int i=0;i<enterShowImages.Length;i++)
			{
				enterShowImages[i].color = new Color(1f,1f,1f,speedAlphas[i] * (1f - progress));
			}
			for(int i=0;i<showTexts.Length;i++)
			{
				showTexts[i].color = new Color(showTexts[i].color.r,showTexts[i].color.g,showTexts[i].color.b,1f - progress);
			}
			yield return 0;
			timeShift += Time.deltaTime;
		}

		eventSystemUI.enabled = true;

		selectSpeedCanvas.enabled = false;
		for(int i=0;i<enterShowImages.Length;i++)
		{
			// Alphas are reset to their resting values while the canvas is disabled, leaving the
			// group ready for the next entry fade.
			enterShowImages[i].color = new Color(1f,1f,1f,enterShowImageAlphas[i]);
		}
		for(int i=0;i<showTexts.Length;i++)
		{
			showTexts[i].color = new Color(showTexts[i].color.r,showTexts[i].color.g,showTexts[i].color.b,0f);
		}

		// When asked to end by destroying, both canvases are destroyed only after the fade has
		// finished.
		if(endToDestory)
		{
			Destroy (selectSpeedCanvas.gameObject);
			Destroy (nextIssusCanvas.gameObject);
		}
	}

	internal void EnterNextIssusUI(float time)
	{
		StopAllCoroutines ();
		StartCoroutine (EnteringNextIssueUI (time));
	}

	/// <summary>
	/// Waits the given time before showing the next-issue canvas and unlocking input.
	/// </summary>
	IEnumerator EnteringNextIssueUI (float time)
	{
		yield return new WaitForSeconds (time);
		nextIssusCanvas.enabled = true;
		eventSystemUI.enabled = true;
	}

	internal void ExitNextIssusUI()
	{
		nextIssusCanvas.enabled = false;
	}

	/// <summary>
	/// Each help button activates its own label and picks the text set to fade. These calls do not
	/// stop running coroutines.
	/// </summary>
	public void ShowHelperHelp()
	{
		helpLables[0].SetActive(true);
		helpTexts = helperHelpTexts;
		StartCoroutine (ShowingHelp (0.3f));
	}

	public void ShowSpeedHelp()
	{
		helpLables[1].SetActive(true);
		helpTexts = speedHelpTexts;
		StartCoroutine (ShowingHelp (0.3f));
	}

	public void ShowDisplayHelp()
	{
		helpLables[2].SetActive(true);
		helpTexts = displayHelpTexts;
		StartCoroutine (ShowingHelp (0.3f));
	}

	public void ShowJudgeHelp()
	{
		helpLables[3].SetActive(true);
		helpTexts = judgeHelpTexts;
		StartCoroutine (ShowingHelp (0.3f));
	}

	public void ShowMissVibrationModeHelp()
	{
		helpLables[4].SetActive(true);
		helpTexts = judgeHelpTexts;
		StartCoroutine (ShowingHelp (0.3f));
	}

	public void ShowSceneSetingHelp()
	{
		helpLables[5].SetActive(true);
		helpTexts = judgeHelpTexts;
		StartCoroutine (ShowingHelp (0.3f));
	}

	/// <summary>
	/// Blocks song-list buttons and input while a black background fades to opaque and the chosen
	/// texts fade from 0 to their captured alpha, keeping each text's RGB.
	/// </summary>
	IEnumerator ShowingHelp(float time)
	{
		advSettingScript.selectSongController.moveSongScript.ButtonCanUsing = false;
		eventSystemUI.enabled = false;
		helpeBgImage.enabled = true;
		Color[] colors = new Color[helpTexts.Length];
		for (int i = 0; i < helpTexts.Length; i++) {
			colors [i] = helpTexts [i].color;
		}
		float timeShift = 0f;
		while(timeShift < time)
		{
			float progress = timeShift / time;
			helpeBgImage.color = new Color (0f, 0f, 0f, progress);
			for(int i=0;i<helpTexts.Length;i++)
			{
				helpTexts[i].color = new Color(colors[i].r,colors[i].g,colors[i].b,progress);
			}
			yield return 0;
			timeShift += Time.deltaTime;
		}
		helpeBgImage.color = new Color (0f, 0f, 0f, 1f);
		for(int i=0;i<helpTexts.Length;i++)
		{	
			helpTexts[i].color = colors[i];
		}

		eventSystemUI.enabled = true;
	}

	public void CancleHelp()
	{
		advSettingScript.selectSongController.songPreviewScript.PlaySwitchBack ();
		StartCoroutine (CancleingHelp (0.3f));
	}

	/// <summary>
	/// Captures the texts' current colours, fades them and the background out, then hides all six
	/// labels and restores the captured colours so the next ShowingHelp starts from full colour.
	/// </summary>
	IEnumerator CancleingHelp(float time)
	{
		eventSystemUI.enabled = false;
		Color[] colors = new Color[helpTexts.Length];
		for (int i = 0; i < helpTexts.Length; i++) {
			colors [i] = helpTexts [i].color;
		}
		float timeShift = 0f;
		while(timeShift < time)
		{
			float progress = timeShift / time;
			helpeBgImage.color = new Color (0f, 0f, 0f, 1f - progress);
			for(int i=0;i<helpTexts.Length;i++)
			{
				helpTexts[i].color = new Color(colors[i].r,colors[i].g,colors[i].b,1f - progress);
			}
			yield return 0;
			timeShift += Time.deltaTime;
		}

		helpeBgImage.enabled = false;
		helpLables[0].SetActive(false);
		helpLables[1].SetActive(false);
		helpLables[2].SetActive(false);
		helpLables[3].SetActive(false);
		helpLables[4].SetActive(false);
		helpLables[5].SetActive(false);
		for(int i=0;i<helpTexts.Length;i++)
		{	
			helpTexts[i].color = colors[i];
		}
		eventSystemUI.enabled = true;
		// Song-list buttons are re-enabled only after the overlay is fully hidden, pairing with
		// the lock taken in ShowingHelp.
		advSettingScript.selectSongController.moveSongScript.ButtonCanUsing = true;
	}
}
