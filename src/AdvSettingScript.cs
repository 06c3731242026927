/*
 * Drives an in-game advanced settings menu: two numeric timing offsets, a miss-vibration toggle,
 * and a group of per-scene option steppers, all stored in PlayerPrefs. Start binds the inspector
 * arrays to their roles by fixed index, loads the saved values and redraws every control. Button
 * handlers then change values and redraw through the Change* and SceneLittleSetting methods, while
 * coroutines slide or fade panels with the EventSystem turned off. SaveAdvSetting writes
 * everything back in the same formats Start reads. The static ChooseSceneInt chosen here is later
 * read by GetPlaySceneName when a song's playing scene is picked.
 */
using Musync;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;


public class AdvSettingScript : MonoBehaviour
{
    public SelectSongController selectSongController;
    public Button[] buttons;
    public Image[] images;
    public RectTransform[] panels;
    internal RectTransform advPanel;
    public Sprite[] numberSprites;
    public Sprite[] vibrationModeSprites;
    /// <summary>
    /// Index into UseSceneNameRange picked by the scene stepper; static so GetPlaySceneName and
    /// UseSceneSettingOnPlaying can read it without an instance.
    /// </summary>
    internal static int ChooseSceneInt = 0;
    private Button[] displayAdjustmentButtons;
    private Image[] displayAdjustmentNumberImages;
    /// <summary>
    /// Inclusive limits used by ChangeDisplayAdjustment; index 0 is the minimum and index 1 the
    /// maximum.
    /// </summary>
    private int[] DisplayAdjustmentIntRange = new int[] { -999, 999 };//微妙调节范围
    private Button[] judgeCompensateButtons;
    private Image[] judgeCompensateNumberImages;
    private int[] JudgeCompensateIntRange = new int[] { -500, 500 };//微妙调节范围
    private int displayAdjustmentInt, judgeCompensateInt;
    private Button[] missVibrationModeButtons;
    private Image missVibrationModeImage;
    private int missVibrationModeInt;
    private RectTransform sceneSettingPanel;
    private RectTransform sceneSettingLockPanel;
    private RectTransform[] detailByScenePanels;//场景各异面板
    public SceneLittleSettingScript[] littleSettings;
    /// <summary>
    /// Maps each setting's settingName to its localized option labels, filled in Start and read
    /// when a stepper's label is redrawn.
    /// </summary>
    private Dictionary<string, string[]> advSettingNames = new Dictionary<string, string[]>();
    private SceneLittleSettingScript randomSetting;

    private Button[] sceneSettingUseButtons;
    private Image enterBlack;
    private Image sceneSettingPanelBlack;
    /// <summary>
    /// Twelve entries: index 0 means no override, the last means a random pick, and the ones in
    /// between are concrete scene names. The length also sizes detailByScenePanels and bounds the
    /// scene stepper.
    /// </summary>
    private static string[] UseSceneNameRange = new string[] { "NoUse", "UIA_PlayingScene", "UIB_PlayingScene", "UIC_PlayingScene"
        , "UID_PlayingScene", "UIE_PlayingScene", "ALVOVIO_PlayingScene", "UIG_PlayingScene", "UIH_PlayingScene", "UII_PlayingScene"
        , "UIJ_PlayingScene", "Random" };
    public EventSystem eventSystemUI;

    // Start is called before the first frame update
    void Start()
    {
        // Roles come from fixed positions in the inspector arrays, so reordering panels, buttons
        // or images in the inspector changes which control each field drives.
        advPanel = panels[0];
        sceneSettingLockPanel = panels[1];
        sceneSettingPanel = panels[2];

        displayAdjustmentButtons = new Button[2];
        displayAdjustmentButtons[0] = buttons[0];
        displayAdjustmentButtons[1] = buttons[1];

        judgeCompensateButtons = new Button[2];
        judgeCompensateButtons[0] = buttons[2];
        judgeCompensateButtons[1] = buttons[3];

        missVibrationModeButtons = new Button[2];
        missVibrationModeButtons[0] = buttons[4];
        missVibrationModeButtons[1] = buttons[5];

        sceneSettingUseButtons = new Button[2];
        sceneSettingUseButtons[0] = buttons[6];
        sceneSettingUseButtons[1] = buttons[7];

        detailByScenePanels = new RectTransform[UseSceneNameRange.Length];
        for (int i = 0; i < detailByScenePanels.Length; i++)
        {
            // One detail panel per entry of UseSceneNameRange, taken from panels[4] onward, so
            // panels needs at least 4 + 12 elements.
            detailByScenePanels[i] = panels[4 + i];
        }

        displayAdjustmentNumberImages = new Image[6];
        displayAdjustmentNumberImages[0] = images[0];
        displayAdjustmentNumberImages[1] = images[1];
        displayAdjustmentNumberImages[2] = images[2];
        displayAdjustmentNumberImages[3] = images[3];
        displayAdjustmentNumberImages[4] = images[4];
        displayAdjustmentNumberImages[5] = images[5];

        judgeCompensateNumberImages = new Image[5];
        judgeCompensateNumberImages[0] = images[6];
        judgeCompensateNumberImages[1] = images[7];
        judgeCompensateNumberImages[2] = images[8];
        judgeCompensateNumberImages[3] = images[9];
        judgeCompensateNumberImages[4] = images[10];

        missVibrationModeImage = images[11];
        enterBlack = images[12];
        sceneSettingPanelBlack = images[13];

        displayAdjustmentInt = PlayerPrefs.GetInt("DisplayAdjustment", 0);
        judgeCompensateInt = PlayerPrefs.GetInt("JudgeCompensate", 0);
        missVibrationModeInt = PlayerPrefs.GetInt("MissVibrate", 0);
        // Passing 0 changes nothing but clamps the loaded value into range and redraws its digits
        // and arrow states.
        ChangeDisplayAdjustment(0);
        ChangeJudgeCompensate(0);

        // Saved format is one "name\tindex" pair per line, as written by SaveAdvSetting; the
        // default yields no pairs, so every setting keeps its current index.
        string advStringset = PlayerPrefs.GetString("AdvSceneSettingString", "\n");
        string[] advStrings = advStringset.Split('\n');
        //switch Language
        for (int i = 0; i < littleSettings.Length; i++)
        {
            // Dictionary.Add throws on a duplicate key, so every settingName in littleSettings
            // must be unique.
            advSettingNames.Add(littleSettings[i].settingName, new string[littleSettings[i].settingDetails.Length]);
            for (int j = 0; j < littleSettings[i].settingDetails.Length; j++)
            {
                // Option labels are looked up under keys of the form settingName + "_" + option
                // number, e.g. "ChooseSceneSetting_3".
                advSettingNames[littleSettings[i].settingName][j] = MultilingualText.lt(littleSettings[i].settingName + "_" + j);
            }
            //設定名
            littleSettings[i].texts[1].text = MultilingualText.lt(littleSettings[i].settingName + "_SettingName");
            //設定各異
            for (int j = 0; littleSettings[i] != null && j < advStrings.Length; j++)
            {
                // The first saved line starting with this setting's name supplies its index; the
                // text after the tab must parse as an int or int.Parse throws.
                if (advStrings[j].StartsWith(littleSettings[i].settingName))
                {
                    littleSettings[i].SettingIndex = int.Parse(advStrings[j].Split('\t')[1]);
                    break;
                }
            }
        }

        // The scene stepper reads and writes this entry, so littleSettings must have at least 16
        // elements and this one must be the random flag.
        randomSetting = littleSettings[15];
        for (int i = 0; i < littleSettings.Length; i++)
        {
            if (littleSettings[i] != null)
            {
                // Applies each setting's ChangeInt and then clamps, disables arrows and fills its
                // label, so all steppers are drawn consistently after loading.
                SceneLittleSetting(littleSettings[i]);
            }
        }
    }
    //开始设定
    public void EnterAdvSetting(int settingGread)
    {
        selectSongController.songPreviewScript.PlaySwitchDifficultly();
        StartCoroutine(EnteringAdvSetting(settingGread));
    }
    IEnumerator EnteringAdvSetting(int settingGread)
    {
        // Input stays off while the panel moves so another press cannot start a second slide
        // part-way through.
        eventSystemUI.enabled = false;
        float time = 0.7f;
        float targetY = 0;
        switch (settingGread)
        {
            case 0:
                time = 0.5f;
                targetY = 0;
                break;
            // Sections are 289 units apart: 0 gives y 0, 1 gives -289, 2 gives -578; any other
            // value slides to 0 over 0.7 seconds.
            case 1:
                time = 0.5f;
                targetY = -289;
                break;
            case 2:
                time = 0.5f;
                targetY = -578;
                break;
            default:
                break;
        }
        float startY = advPanel.anchoredPosition.y;
        for (float timeShift = 0; timeShift < time; timeShift += Time.deltaTime)
        {
            float progress = timeShift / time;
            advPanel.anchoredPosition = new Vector2(0, Mathf.Lerp(startY, targetY, SimpleTween.PowFastInSlowOut(3, progress)));
            yield return 0;
        }
        // The loop stops before progress reaches 1, so the exact target is set here.
        advPanel.anchoredPosition = new Vector2(0, targetY);
        eventSystemUI.enabled = true;
    }
    //微妙調節
    public void ChangeDisplayAdjustment(int changed)
    {
        displayAdjustmentInt += changed;
        if (displayAdjustmentInt <= DisplayAdjustmentIntRange[0])
        {
            displayAdjustmentInt = DisplayAdjustmentIntRange[0];
            displayAdjustmentButtons[0].image.color = new Color(1, 1, 1, 0.28f);
            displayAdjustmentButtons[0].enabled = false;
        }
        else
        {
            displayAdjustmentButtons[0].image.color = new Color(1, 1, 1, 1);
            displayAdjustmentButtons[0].enabled = true;
        }
        if (displayAdjustmentInt >= DisplayAdjustmentIntRange[1])
        {
            displayAdjustmentInt = DisplayAdjustmentIntRange[1];
            displayAdjustmentButtons[1].image.color = new Color(1, 1, 1, 0.28f);
            displayAdjustmentButtons[1].enabled = false;
        }
        else
        {
            displayAdjustmentButtons[1].image.color = new Color(1, 1, 1, 1);
            displayAdjustmentButtons[1].enabled = true;
        }
        int plus_int = Mathf.Abs(displayAdjustmentInt);
        displayAdjustmentNumberImages[0].enabled = (displayAdjustmentInt != 0);
        displayAdjustmentNumberImages[5].enabled = (displayAdjustmentInt > 0);
        displayAdjustmentNumberImages[1].sprite = numberSprites[(plus_int / 1000) % 10];
        displayAdjustmentNumberImages[2].sprite = numberSprites[(plus_int / 100) % 10];
        displayAdjustmentNumberImages[3].sprite = numberSprites[(plus_int / 10) % 10];
        displayAdjustmentNumberImages[4].sprite = numberSprites[plus_int % 10];
    }
    //判定誤差修正
    public void ChangeJudgeCompensate(int changed)
    {
        judgeCompensateInt += changed;
        if (judgeCompensateInt <= JudgeCompensateIntRange[0])
        {
            judgeCompensateInt = JudgeCompensateIntRange[0];
            judgeCompensateButtons[0].image.color = new Color(1, 1, 1, 0.28f);
            judgeCompensateButtons[0].enabled = false;
        }
        else
        {
            judgeCompensateButtons[0].image.color = new Color(1, 1, 1, 1);
            judgeCompensateButtons[0].enabled = true;
        }
        if (judgeCompensateInt >= JudgeCompensateIntRange[1])
        {
            judgeCompensateInt = JudgeCompensateIntRange[1];
            judgeCompensateButtons[1].image.color = new Color(1, 1, 1, 0.28f);
            judgeCompensateButtons[1].enabled = false;
        }
        else
        {
            judgeCompensateButtons[1].image.color = new Color(1, 1, 1, 1);
            judgeCompensateButtons[1].enabled = true;
        }
        int plus_int = Mathf.Abs(judgeCompensateInt);
        judgeCompensateNumberImages[0].enabled = (judgeCompensateInt != 0);
        judgeCompensateNumberImages[4].enabled = (judgeCompensateInt > 0);
        judgeCompensateNumberImages[1].sprite = numberSprites[(plus_int / 100) % 10];
        judgeCompensateNumberImages[2].sprite = numberSprites[(plus_int / 10) % 10];
        judgeCompensateNumberImages[3].sprite = numberSprites[plus_int % 10];
    }

    //ミス時の振動
    public void ChangeMissVibrationMode(int changed)
    {
        if (SystemInfo.supportsVibration == false)
        {
            missVibrationModeInt = 0;
            missVibrationModeButtons[0].image.color = new Color(1, 1, 1, 0.28f);
            missVibrationModeButtons[0].enabled = false;
            missVibrationModeButtons[1].image.color = new Color(1, 1, 1, 0.28f);
            missVibrationModeButtons[1].enabled = false;
            missVibrationModeImage.sprite = vibrationModeSprites[missVibrationModeInt];
            missVibrationModeImage.color = new Color(1, 1, 1, 0.28f);
        }
        else
        {
            missVibrationModeInt += changed;
            if (missVibrationModeInt <= 0)
            {
                missVibrationModeInt = 0;
                missVibrationModeButtons[0].image.color = new Color(1, 1, 1, 0.28f);
                missVibrationModeButtons[0].enabled = false;
            }
            else
            {
                missVibrationModeButtons[0].image.color = new Color(1, 1, 1, 1);
                missVibrationModeButtons[0].enabled = true;
            }

            if (missVibrationModeInt >= 1)
            {
                missVibrationModeInt = 1;
                missVibrationModeButtons[1].image.color = new Color(1, 1, 1, 0.28f);
                missVibrationModeButtons[1].enabled = false;
            }
            else
            {
                missVibrationModeButtons[1].image.color = new Color(1, 1, 1, 1);
                missVibrationModeButtons[1].enabled = true;
            }
            missVibrationModeImage.sprite = vibrationModeSprites[missVibrationModeInt];
        }
    }
    //關卡設定
    public void EnterSceneSetting()
    {
        selectSongController.songPreviewScript.PlaySwitchDifficultly();
        sceneSettingPanel.parent.gameObject.SetActive(true);
        StartCoroutine(ShowingSceneSetting());
    }
    //次級設定
    public void SceneLittleSetting(SceneLittleSettingScript sceneLittleSetting)
    {
        sceneLittleSetting.SettingIndex += sceneLittleSetting.ChangeInt;
        sceneLittleSetting.images[0].color = new Color(1, 1, 1, 1);
        sceneLittleSetting.images[1].color = new Color(1, 1, 1, 1);
        sceneLittleSetting.buttons[0].enabled = true;
        sceneLittleSetting.buttons[1].enabled = true;
        if (sceneLittleSetting.settingName == "ChooseSceneSetting")
        {
            //ランダムを選んだ時にランダム要素を2つにしない。
            if (randomSetting.SettingIndex == 1 && sceneLittleSetting.ChangeInt == 0)
            {
                sceneLittleSetting.SettingIndex = UseSceneNameRange.Length - 1;
            }
            // Keeps stepping in the ChangeInt direction past scenes whose theme is not bought:
            // with ChangeInt +1, landing on an entry of "UIG_PlayingScene" without HOUSE01 moves
            // one further and checks again.
            while (UserMemory.HasPurchaseId("HOUSE01", false) == false && sceneLittleSetting.settingDetails[sceneLittleSetting.SettingIndex] == "UIG_PlayingScene"
                || UserMemory.HasPurchaseId("UNIVERSE01", false) == false && sceneLittleSetting.settingDetails[sceneLittleSetting.SettingIndex] == "UIH_PlayingScene"
                || UserMemory.HasPurchaseId("JAPAN01", false) == false && sceneLittleSetting.settingDetails[sceneLittleSetting.SettingIndex] == "UII_PlayingScene"
                || UserMemory.HasPurchaseId("STAGE01", false) == false && sceneLittleSetting.settingDetails[sceneLittleSetting.SettingIndex] == "UIJ_PlayingScene")
            {
                sceneLittleSetting.SettingIndex += sceneLittleSetting.ChangeInt;
            }
            // The random flag is cleared here and set again below only when the index ends on the
            // last (random) entry.
            randomSetting.SettingIndex = 0;
            if (sceneLittleSetting.SettingIndex <= 0)
            {
                sceneLittleSetting.SettingIndex = 0;
                sceneLittleSetting.images[0].color = new Color(1, 1, 1, 0.28f);
                sceneLittleSetting.buttons[0].enabled = false;
            }
            else if (sceneLittleSetting.SettingIndex >= UseSceneNameRange.Length - 1)
            {
                sceneLittleSetting.SettingIndex = UseSceneNameRange.Length - 1;
                sceneLittleSetting.images[1].color = new Color(1, 1, 1, 0.28f);
                sceneLittleSetting.buttons[1].enabled = false;
                randomSetting.SettingIndex = 1;
            }
            ChooseSceneInt = sceneLittleSetting.SettingIndex;
            sceneLittleSetting.texts[0].text = advSettingNames[sceneLittleSetting.settingName][ChooseSceneInt];
            for (int i = 0; i < detailByScenePanels.Length; i++)
            {
                // Shows only the detail panel matching the chosen scene index and hides the rest.
                detailByScenePanels[i].gameObject.SetActive(i == ChooseSceneInt);
            }
        }
        else
        {//ChooseSceneIntの上下限と同じく
            if (sceneLittleSetting.SettingIndex <= 0)
            {
                sceneLittleSetting.SettingIndex = 0;
                sceneLittleSetting.images[0].color = new Color(1, 1, 1, 0.28f);
                sceneLittleSetting.buttons[0].enabled = false;
            }
            else if (sceneLittleSetting.SettingIndex >= sceneLittleSetting.settingDetails.Length - 1)
            {
                sceneLittleSetting.SettingIndex = sceneLittleSetting.settingDetails.Length - 1;
                sceneLittleSetting.images[1].color = new Color(1, 1, 1, 0.28f);
                sceneLittleSetting.buttons[1].enabled = false;
            }
            // Other settings are bounded by their own settingDetails length and label from the
            // same index.
            sceneLittleSetting.texts[0].text = advSettingNames[sceneLittleSetting.settingName][sceneLittleSetting.SettingIndex];
        }
    }
    /// <summary>
    /// Fades a black cover in over 0.2 seconds, then shows the scene panel if any theme is owned or
    /// the lock panel if not, and fades a second black layer out over the panel. Input stays
    /// disabled for the whole sequence.
    /// </summary>
    IEnumerator ShowingSceneSetting()
    {
        eventSystemUI.enabled = false;
        // Both panels are hidden first so neither shows through while the screen darkens.
        sceneSettingPanel.gameObject.SetActive(false);
        sceneSettingLockPanel.gameObject.SetActive(false);
        enterBlack.enabled = true;
        float time = 0.2f;
        for (float timeShift = 0; timeShift < time; timeShift += Time.deltaTime)
        {
            float progress = timeShift / time;
            enterBlack.color = new Color(0, 0, 0, progress);
            yield return 0;
        }
        enterBlack.enabled = false;
        if (UserMemory.HasPurchaseTheme())
        {
            sceneSettingPanel.gameObject.SetActive(true);
        }
        else
        {
            sceneSettingLockPanel.gameObject.SetActive(true);
        }
        sceneSettingPanelBlack.color = Color.black;
        for (float timeShift = 0; timeShift < time; timeShift += Time.deltaTime)
        {
            float progress = timeShift / time;
            sceneSettingPanelBlack.color = new Color(0, 0, 0, 1 - progress);
            yield return 0;
        }
        eventSystemUI.enabled = true;
    }
    /// <summary>
    /// Slides the detail panel for the current ChooseSceneInt horizontally over 0.5 seconds, to x 0
    /// when opening or x -500 when closing, keeping its y. The movement is linear, and the last
    /// line snaps to the exact target.
    /// </summary>
    IEnumerator OpeningOrClosingSenceSetting(bool isOpen)
    {
        eventSystemUI.enabled = false;
        RectTransform sceneSettingPanel = detailByScenePanels[ChooseSceneInt];
        float time = 0.5f;
        float targetX = isOpen ? 0 : -500;
        float startX = sceneSettingPanel.anchoredPosition.x;
        float positionY = sceneSettingPanel.anchoredPosition.y;
        for (float timeShift = 0; timeShift < time; timeShift += Time.deltaTime)
        {
            float progress = timeShift / time;
            sceneSettingPanel.anchoredPosition = new Vector2(Mathf.Lerp(startX, targetX, progress), positionY);
            yield return 0;
        }
        sceneSettingPanel.anchoredPosition = new Vector2(targetX, positionY);
        eventSystemUI.enabled = true;
    }

    /// <summary>
    /// Plays the back sound and fades the scene settings overlay out.
    /// </summary>
    public void BackToAdv()
    {
        selectSongController.songPreviewScript.PlaySwitchBack();
        StartCoroutine(ClosingSenceSetting());
    }
    /// <summary>
    /// Fades to black over 0.2 seconds, then deactivates the overlay's parent, so the covering
    /// image disappears together with the overlay.
    /// </summary>
    IEnumerator ClosingSenceSetting()
    {
        eventSystemUI.enabled = false;
        enterBlack.enabled = true;
        float time = 0.2f;
        for (float timeShift = 0; timeShift < time; timeShift += Time.deltaTime)
        {
            float progress = timeShift / time;
            enterBlack.color = new Color(0, 0, 0, progress);
            yield return 0;
        }
        enterBlack.enabled = false;
        sceneSettingPanel.parent.gameObject.SetActive(false);
        eventSystemUI.enabled = true;
    }

    internal void SaveAdvSetting()
    {
        // Re-clamping first makes sure only in-range values reach PlayerPrefs.
        ChangeDisplayAdjustment(0);
        ChangeJudgeCompensate(0);
        PlayerPrefs.SetInt("DisplayAdjustment", displayAdjustmentInt);
        PlayerPrefs.SetInt("JudgeCompensate", judgeCompensateInt);
        PlayerPrefs.SetInt("MissVibrate", missVibrationModeInt);

        string saveAdvString = string.Empty;
        // Builds lines like "ChooseSceneSetting\t3\n", the format Start parses; null entries and
        // entries without a name are skipped.
        for (int i = 0; i < littleSettings.Length; i++)
        {
            if (littleSettings[i] != null && !string.IsNullOrEmpty(littleSettings[i].settingName))
            {
                saveAdvString += littleSettings[i].settingName + "\t" + littleSettings[i].SettingIndex + "\n";
            }
        }

        PlayerPrefs.SetString("AdvSceneSettingString", saveAdvString);
    }

    /// <summary>
    /// True only for a concrete scene choice, index 1 through 10; false for no override (0) and for
    /// random (the last index).
    /// </summary>
    internal static bool UseSceneSettingOnPlaying
    {
        get
        {
            return 0 < ChooseSceneInt && ChooseSceneInt < UseSceneNameRange.Length - 1;
        }
    }
    /// <summary>
    /// When true, GetPlaySceneName ignores the player's scene choice and keeps the song's own
    /// scene.
    /// </summary>
    internal static bool unForcedUseScene = false;

    /// <summary>
    /// Starts from the song's own scene and replaces it with the player's choice when one is set, a
    /// theme is owned and unForcedUseScene is false. The random entry draws an index with
    /// Random.Range(1, 11), whose upper bound is exclusive, so indices 1 to 10 are possible.
    /// </summary>
    internal static string GetPlaySceneName(SongInfoCore songInfoCore)
    {
        string playScene = songInfoCore.playingSceneName;
        if (ChooseSceneInt > 0 && UserMemory.HasPurchaseTheme() && !unForcedUseScene)
        {
            playScene = UseSceneNameRange[ChooseSceneInt];
            if (ChooseSceneInt == UseSceneNameRange.Length - 1)
            {
                int rnd = Random.Range(1, UseSceneNameRange.Length - 1);
                playScene = UseSceneNameRange[rnd];
            }
        }

        // Whatever the source, a scene whose theme is not bought falls back to a base scene: UIG
        // and UII go to UIA, UIH to UIB and UIJ to UIC.
        if (playScene == "UIG_PlayingScene" && UserMemory.HasPurchaseId("HOUSE01", false) == false)
        {
            playScene = "UIA_PlayingScene";
        }
        else if (playScene == "UIH_PlayingScene" && UserMemory.HasPurchaseId("UNIVERSE01", false) == false)
        {
            playScene = "UIB_PlayingScene";
        }
        else if (playScene == "UII_PlayingScene" && UserMemory.HasPurchaseId("JAPAN01", false) == false)
        {
            playScene = "UIA_PlayingScene";
        }
        else if (playScene == "UIJ_PlayingScene" && UserMemory.HasPurchaseId("STAGE01", false) == false)
        {
            playScene = "UIC_PlayingScene";
        }

        return playScene;
    }
}

/// <summary>
/// Serializable holder for a single product identifier string.
/// </summary>
[System.Serializable]
public class data
{
    public string productId;    //製品ID
}
