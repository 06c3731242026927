/*
 * Drives one song card on the song-select screen. Reset fills it from a SongInfoCore: background,
 * frame, composer and title text, difficulty tag, lock labels, five sync-number digits and a
 * grade-based dye. SetIndex places the card in world space and gives it sorting orders by slot.
 * While idle, Update wobbles the parent transform toward random nearby poses. InFocus and OutFocus
 * fade the text panel; Selected flies the background to the camera and enlarges it, and DeSelected
 * plays that back to the pose SelectingBg saved. Most entry points stop all running coroutines
 * before starting their own, and CleanToPlay detaches the background to survive a scene load.
 */
using System.Collections;
using System.Collections.Generic;
using BMSLib;
using UnityEngine;
using UnityEngine.UI;

public class SongInfoPackageScript : MonoBehaviour
{
    public SpriteRenderer newSongTagRenderer;
    /// <summary>
    /// Awake reads these by position: 0 background, 1 frame, 2 frame backing, 3 download marker, 4
    /// download-marker frame, so at least five entries are needed.
    /// </summary>
    public SpriteRenderer[] bgFrameRenderers;
    internal SpriteRenderer bgRenderer;
    private Sprite songBgSprite;
    private SpriteRenderer frameRenderer;

    public Canvas infoPanelCanvas;
    public Image infoHardSpriteRenderer; // 隐藏式难度标识
    public Sprite[] infoHardSprites;
    public Font[] songNameFonts;
    /// <summary>
    /// Indices 0 and 1 take the composer text and 2 and 3 the song name; Awake splits even and odd
    /// indices into composersInfo1Texts (drawn white) and composersInfo2Texts (drawn black), and
    /// every fade works through those two arrays.
    /// </summary>
    public Text[] composersInfoTexts;
    private Text[] composersInfo1Texts;
    private Text[] composersInfo2Texts;

    public Sprite[] frameSprites;
    private SpriteRenderer frameBgRenderer;
    internal SpriteRenderer needDownloadRenderer;
    internal SpriteRenderer needDownloadFrameRenderer;

    public GameObject bestRecordGameObject;
    public SpriteRenderer bestRecordBg;
    public SpriteRenderer[] synNumbers;
    public Sprite[] numberSprites;
    public SpriteRenderer rankRenderer;
    public Sprite[] rankSprites;
    /// <summary>
    /// Awake appends synNumbers to this array, so every later loop over it also recolors and
    /// re-sorts the five sync digits.
    /// </summary>
    public SpriteRenderer[] dyeRenderers;

    public Canvas unlockThemeCanvas;
    public Text[] unlockThemeTexts;
    public Canvas unlockForeverFriendCanvas;
    public Text[] unlockForeverFriendTexts;
    internal int Index { get; private set; }

    private Transform trans;
    internal Transform bgTrans;
    private Transform parentTrans;
    /// <summary>
    /// Main camera position with z zeroed, captured once in Awake; SelectingBg flies the parent
    /// here and CleanToPlay places the background here.
    /// </summary>
    private Vector3 cameraAchP;
    /// <summary>
    /// Rest pose of the parent transform from Awake; every wobble target is picked around it.
    /// </summary>
    private Vector3 wobbleOrignPosition;
    private Quaternion wobbleOrignRotation;
    private bool needWobbleing;
    private Vector3 wobbleStartPosition;
    private Quaternion wobbleStartRotation;
    private Vector3 wobbleTargetPosition;
    private Quaternion wobbleTargetRotation;
    private float wobbleTime;
    internal SongInfoCore songInfoCore;
    private Vector3 bgSelectPosition;
    private Vector3 selectPosition;
    private Quaternion selectRotation;
    /// <summary>
    /// False only while DeSelectingBg is running; OutFocus checks it to finish an interrupted
    /// deselect.
    /// </summary>
    private bool deSelectedFinish;
    private Color dyeColor = Color.clear;
    /// <summary>
    /// Parent scale reached at the end of SelectingBg; DeSelectingBg tweens back to one.
    /// </summary>
    internal Vector3 selectedBgScale = new Vector3(1.805f, 1.805f, 1f);
    /// <summary>
    /// Per-axis half-range of the wobble offset: each target is the rest position plus up to ±5
    /// units on each axis.
    /// </summary>
    private Vector3 wobblePositionRange = new Vector3(5f, 5f, 5f);
    /// <summary>
    /// Degrees of wobble tilt: x is scaled by 0 to 2, so it only tilts one way, while y and z are
    /// scaled by -1 to 1.
    /// </summary>
    private Vector3 wobbleRotationRange = new Vector3(1f, 1f, 0.3f);
    /// <summary>
    /// Minimum and maximum seconds of one wobble leg.
    /// </summary>
    private Vector2 wobbleTimeRange = new Vector2(2f, 4f);
    /// <summary>
    /// Time into the current wobble leg; starting at 1 while wobbleTime is 0 makes the first Update
    /// pick a target at once.
    /// </summary>
    private float wobbleShift = 1f;
    /// <summary>
    /// Caches the transform lookup; CleanToPlay reads the trans field directly, which SetIndex
    /// fills by going through this getter.
    /// </summary>
    internal Transform Trans
    {
        get
        {
            if (trans == null)
            {
                trans = transform;
            }
            return trans;
        }
    }
    /// <summary>
    /// Wires the renderer and text arrays that Reset, SetIndex and all the animations rely on.
    /// </summary>
    private void Awake()
    {
        bgRenderer = bgFrameRenderers[0];
        frameRenderer = bgFrameRenderers[1];
        frameBgRenderer = bgFrameRenderers[2];
        needDownloadRenderer = bgFrameRenderers[3];
        needDownloadFrameRenderer = bgFrameRenderers[4];
        bgTrans = bgRenderer.transform;
        parentTrans = bgTrans.parent;
        cameraAchP = Camera.main.transform.position; cameraAchP.z = 0;
        // Builds one array holding the dye renderers followed by the sync digits, all starting
        // transparent, so one color tints both; with 3 dye renderers and 5 digits, the digits land
        // at 3 to 7.
        SpriteRenderer[] dyeRd = new SpriteRenderer[dyeRenderers.Length + synNumbers.Length];
        for (int i = 0; i < dyeRenderers.Length; i++)
        {
            dyeRd[i] = dyeRenderers[i];
            dyeRenderers[i].color = Color.clear;
        }
        for (int i = dyeRenderers.Length; i < dyeRd.Length; i++)
        {
            dyeRd[i] = synNumbers[i - dyeRenderers.Length];
            dyeRd[i].color = Color.clear;
        }
        dyeRenderers = dyeRd;

        // Even-indexed texts go to the first array and odd-indexed to the second; with four texts,
        // indices 0 and 2 form the first and 1 and 3 the second.
        composersInfo1Texts = new Text[composersInfoTexts.Length / 2];
        for (int i = 0; i * 2 < composersInfoTexts.Length; i++)
        {
            composersInfo1Texts[i] = composersInfoTexts[i * 2];
        }
        composersInfo2Texts = new Text[composersInfoTexts.Length / 2];
        for (int i = 0; i * 2 + 1 < composersInfoTexts.Length; i++)
        {
            composersInfo2Texts[i] = composersInfoTexts[i * 2 + 1];
        }

        for (int i = 0; i < unlockForeverFriendTexts.Length; i++)
        {
            unlockForeverFriendTexts[i].text = MultilingualText.lt("foreverFriendLimited");
        }

        wobbleOrignPosition = parentTrans.localPosition;
        wobbleOrignRotation = parentTrans.localRotation;

        // The card starts idle, wobbling, with no deselect pending.
        needWobbleing = true;
        deSelectedFinish = true;
    }
    private void Start()
    {

    }
    /// <summary>
    /// Repopulates the card for another song; the panel starts hidden so InFocus can fade it in.
    /// </summary>
    internal void Reset(SongInfoCore songInfoCore)
    {
        this.songInfoCore = songInfoCore;
        name = "songInfoPackage_" + songInfoCore.RealName;

        bgRenderer.sprite = songInfoCore.LoadSongBg();
        // Frame ids past the end clamp to the last sprite: with four frame sprites, frameId 6 uses
        // index 3.
        frameRenderer.sprite = frameSprites[songInfoCore.frameId < frameSprites.Length ? songInfoCore.frameId : frameSprites.Length - 1];
        infoPanelCanvas.enabled = false;
        newSongTagRenderer.enabled = false;
        needDownloadRenderer.enabled = songInfoCore.NeedDownloadAssetBundle;
        needDownloadFrameRenderer.enabled = songInfoCore.NeedDownloadAssetBundle;

        if (songInfoCore.songComposersInfo != null)
        {
            //set song author info
            composersInfoTexts[0].text = songInfoCore.songComposersInfo.composersInfo;
            composersInfoTexts[1].text = songInfoCore.songComposersInfo.composersInfo;

            // Font names not listed below keep the first font.
            Font currentFont = songNameFonts[0];//默认字体
            switch (songInfoCore.songComposersInfo.fontName)
            {
                case "font_cn":
                    currentFont = songNameFonts[0];
                    break;
                case "font_cnTr":
                    currentFont = songNameFonts[5];
                    break;
                case "font_cnExamine":
                    currentFont = songNameFonts[0];
                    break;
                case "font_enBold":
                    currentFont = songNameFonts[1];
                    break;
                case "font_cnSlim":
                    currentFont = songNameFonts[2];
                    break;
                case "font_cnInk":
                    currentFont = songNameFonts[3];
                    break;
                case "font_gr":
                    currentFont = songNameFonts[4];
                    break;
                case "font_jp":
                    currentFont = songNameFonts[6];
                    break;
            }
            composersInfoTexts[2].font = currentFont;
            composersInfoTexts[3].font = currentFont;
            composersInfoTexts[2].fontSize = songInfoCore.songComposersInfo.fontSize;
            composersInfoTexts[3].fontSize = songInfoCore.songComposersInfo.fontSize;
            composersInfoTexts[2].lineSpacing = songInfoCore.songComposersInfo.lineSpacing;
            composersInfoTexts[3].lineSpacing = songInfoCore.songComposersInfo.lineSpacing;

            composersInfoTexts[2].text = songInfoCore.songComposersInfo.songNameInfo;
            composersInfoTexts[3].text = songInfoCore.songComposersInfo.songNameInfo;
            //测试专用，用来标记 特效字体
            if (songInfoCore.songComposersInfo.fontName == "font_cnExamine")
            {
                string theStr = songInfoCore.songComposersInfo.songNameInfo;
                // Wraps the title in size-71 brackets; Replace only finds the newline-free string
                // when the title has no line break, so a multi-line title keeps its plain text.
                string noMatchStr = theStr.Replace("\n", string.Empty);
                theStr = theStr.Replace(noMatchStr, "<size=71>《</size>" + noMatchStr + "<size=71>》</size>");
                composersInfoTexts[2].supportRichText = true;
                composersInfoTexts[2].text = theStr;
                composersInfoTexts[3].supportRichText = true;
                composersInfoTexts[3].text = theStr;
            }

            // Any hardMode other than exactly "hard" uses sprite 0.
            infoHardSpriteRenderer.sprite = infoHardSprites[songInfoCore.hardMode == "hard" ? 1 : 0];
            // 不是新闻且不是welcome音乐则显示 hard标签
            infoHardSpriteRenderer.enabled = songInfoCore.songComposersInfo.newsAddressPath == null && !songInfoCore.songComposersInfo.infoAssetPath.Equals("SongInfo/songInfo_welcome");
        }
        else
        {
            // Without composer info, every text is emptied and the difficulty tag hidden.
            for (int i = 0; i < composersInfoTexts.Length; i++)
            {
                composersInfoTexts[i].text = null;
            }

            infoHardSpriteRenderer.enabled = false;
        }
        // 主题专用SCENE未购买
        if ((songInfoCore.playingSceneName == "UIG_PlayingScene" && !UserMemory.HasPurchaseId("HOUSE01", false)) ||
            (songInfoCore.playingSceneName == "UIH_PlayingScene" && !UserMemory.HasPurchaseId("UNIVERSE01", false)) ||
            (songInfoCore.playingSceneName == "UII_PlayingScene" && !UserMemory.HasPurchaseId("JAPAN01", false)) ||
            (songInfoCore.playingSceneName == "UIJ_PlayingScene" && !UserMemory.HasPurchaseId("STAGE01", false)))
        {
            // Each of four playing scenes is tied to one purchase id, and the lock label shows
            // when the song uses that scene and its id is not owned.
            unlockThemeCanvas.enabled = true;
            unlockThemeTexts[0].text = MultilingualText.lt("unPurchase") + " " + MultilingualText.lt("unPurchase") + "changjing";
            unlockThemeTexts[1].text = unlockThemeTexts[0].text;
        }
        else
        {
            // Hides the lock label for songs whose scene needs no purchase or whose purchase is
            // owned.
            unlockThemeCanvas.gameObject.SetActive(false);
            unlockThemeCanvas.enabled = false;
        }
        // The friend label shows only for product "00" while "00" is not owned, and never in the
        // shop or news scenes.
        unlockForeverFriendCanvas.gameObject.SetActive(
            !UserMemory.HasPurchaseId("00", true)
         && songInfoCore.ProductId == "00"
         && songInfoCore.playingSceneName != "ShopScene"
         && songInfoCore.playingSceneName != "NewsScene");//第一首与商店则不需要标签
        //set sync number
        for (int i = 0; i < 5; i++)
        {
            // Digit i is the 10^(4-i) place, most significant first: a sync number of 98765 gives
            // 9, 8, 7, 6, 5, and values of 100000 and above keep only their last five digits.
            int x = (int)(songInfoCore.SyncNumber / Mathf.Pow(10, 4 - i)) % 10;
            synNumbers[i].sprite = numberSprites[x];
        }

        // 4 means no grade; SongId 0 always stays ungraded.
        int gradeIndex = 4;
        if (songInfoCore.SongId != 0)
        {
            gradeIndex = JudgeGrade.GetRankGrade(songInfoCore.SyncNumber);
        }
        // Grades 0 to 3 show the best-record block tinted with that grade's dye color; grade 0
        // puts the rank sprite 30 units higher than the others.
        if (gradeIndex < 4)
        {
            dyeColor = SettlementController.dyeColors[gradeIndex];
            bestRecordGameObject.SetActive(true);
            if (gradeIndex == 0)
            {
                rankRenderer.transform.localPosition = new Vector3(170, 40, 0);
            }
            else
            {
                rankRenderer.transform.localPosition = new Vector3(170, 10, 0);
            }
        }
        else
        {
            dyeColor = Color.clear;
            bestRecordGameObject.SetActive(false);
            // The new-song tag can appear only when there is no grade.
            newSongTagRenderer.enabled = songInfoCore.newSongTag;
        }
        for (int i = 0; i < dyeRenderers.Length; i++)
        {
            dyeRenderers[i].color = dyeColor;
        }
        // rankSprites needs at least five entries, since the ungraded case reads index 4.
        rankRenderer.sprite = rankSprites[gradeIndex];
    }
    /// <summary>
    /// Runs the idle wobble and retries the background load each frame; it reads songInfoCore, so
    /// Reset must have run first.
    /// </summary>
    void Update()
    {
        if (needWobbleing)
        {
            // When a leg ends, the next one starts from the current pose, keeping the motion
            // continuous, and heads for a random pose near the rest pose over 2 to 4 seconds.
            if (wobbleShift > wobbleTime)
            {
                wobbleStartPosition = parentTrans.localPosition;
                wobbleStartRotation = parentTrans.localRotation;
                wobbleTargetPosition = wobbleOrignPosition + new Vector3(wobblePositionRange.x * Random.Range(-1f, 1f), wobblePositionRange.y * Random.Range(-1f, 1f), wobblePositionRange.z * Random.Range(-1f, 1f));
                wobbleTargetRotation = Quaternion.Euler(wobbleOrignRotation.eulerAngles + new Vector3(wobbleRotationRange.x * Random.Range(0f, 2f), wobbleRotationRange.y * Random.Range(-1f, 1f), wobbleRotationRange.z * Random.Range(-1f, 1f)));
                wobbleTime = Random.Range(wobbleTimeRange.x, wobbleTimeRange.y);
                wobbleShift = 0;
            }
            wobbleShift += Time.deltaTime;
            float progress = Musync.SimpleTween.SinSlowInSlowOut(wobbleShift / wobbleTime);

            parentTrans.localPosition = Vector3.Lerp(wobbleStartPosition, wobbleTargetPosition, progress);
            parentTrans.localRotation = Quaternion.Lerp(wobbleStartRotation, wobbleTargetRotation, progress);
        }
        // LoadSongBg is called again every frame until it yields a sprite.
        if (bgRenderer.sprite == null)
        {
            bgRenderer.sprite = songInfoCore.LoadSongBg();
        }
    }
    /// <summary>
    /// Gives the same end state as SongInfoFadeingIn without the fade.
    /// </summary>
    internal void ShowSongInfoImmediately()
    {
        infoPanelCanvas.enabled = true;
        infoHardSpriteRenderer.color = Color.white;
        for (int i = 0; i < composersInfo1Texts.Length; i++)
        {
            composersInfo1Texts[i].color = Color.white;
            composersInfo2Texts[i].color = Color.black;
        }
    }
    /// <summary>
    /// Stopping first cancels a running fade-out, so the fade-in starts from whatever alpha it
    /// left.
    /// </summary>
    internal void InFocus()
    {
        StopAllCoroutines();
        StartCoroutine(SongInfoFadeingIn(0f, 0.5f));
    }
    IEnumerator SongInfoFadeingIn(float waitTime, float time)
    {
        // A hidden panel is made visible at zero alpha so the fade starts from nothing; a visible
        // one keeps its alpha.
        if (!infoPanelCanvas.enabled)
        {
            infoPanelCanvas.enabled = true;
            for (int i = 0; i < composersInfoTexts.Length; i++)
            {
                composersInfoTexts[i].color = Color.clear;
            }
            infoHardSpriteRenderer.color = Color.clear;
        }
        yield return new WaitForSeconds(waitTime);

        // The first even text's alpha stands for the whole panel: if a fade-out stopped at 0.6,
        // this fade runs from 0.6 to 1 over the given time.
        float infoStartAlpha = composersInfo1Texts[0].color.a;
        for (float timeShift = 0; timeShift < time; timeShift += Time.deltaTime)
        {
            float progress = timeShift / time;
            float alpha = Mathf.Lerp(infoStartAlpha, 1, progress);
            infoHardSpriteRenderer.color = new Color(1, 1, 1, alpha);
            for (int i = 0; i < composersInfo1Texts.Length; i++)
            {
                composersInfo1Texts[i].color = new Color(1, 1, 1, alpha);
                composersInfo2Texts[i].color = new Color(0, 0, 0, alpha);
            }
                yield return 0;
        }
        // The loop stops before progress reaches 1, so the final colors are set outright.
        infoHardSpriteRenderer.color = Color.white;
        for (int i = 0; i < composersInfo1Texts.Length; i++)
        {
            composersInfo1Texts[i].color = Color.white;
            composersInfo2Texts[i].color = Color.black;
        }
    }
    internal void OutFocus()
    {
        // A deselect still running is restarted with zero duration; its loop then never yields, so
        // it finishes inside this call, snapping to the saved pose and enabling the panel, which
        // the check below then fades out.
        if (!deSelectedFinish)
        {
            StartCoroutine(DeSelectingBg(0f));
        }

        if (infoPanelCanvas.enabled)
        {
            // The fade-out only runs if the panel is visible; stopping first removes a running
            // fade-in.
            StopAllCoroutines();
            StartCoroutine(SongInfoFadeingOut(0.3f));
        }
    }
    IEnumerator SongInfoFadeingOut(float time)
    {
        // Scales down from the current alpha: starting at 0.8, halfway through gives 0.4.
        float alpha = composersInfo1Texts[0].color.a;
        for (float timeShift = 0; timeShift < time; timeShift += Time.deltaTime)
        {
            float progress = timeShift / time;
            infoHardSpriteRenderer.color = new Color(1, 1, 1, alpha * (1 - progress));
            for (int i = 0; i < composersInfo1Texts.Length; i++)
            {
                composersInfo1Texts[i].color = new Color(1, 1, 1, alpha * (1 - progress));
                composersInfo2Texts[i].color = new Color(0, 0, 0, alpha * (1 - progress));
            }
            yield return 0;
        }
        // Also hides the theme lock label, which DeSelectingBg turns on.
        infoPanelCanvas.enabled = false;
        unlockThemeCanvas.enabled = false;
    }
    internal void SetIndex(int index, bool isHard)
    {
        Index = index;
        // Each slot is offset by (860, 440, 570), and hard charts sit 2000 units higher; slot 2,
        // not hard, lands at (1720, 880, 1140).
        Trans.position = (float)index * new Vector3(860, 440, 570) + (isHard ? new Vector3(0, 2000, 0) : Vector3.zero);

        // Each slot takes sorting orders three lower than the slot before it, so later slots draw
        // behind earlier ones: slot 0 uses 8 to 13 and slot 1 uses 5 to 10.
        int orderBase = index * 3;
        frameBgRenderer.sortingOrder = 8 - orderBase;
        needDownloadFrameRenderer.sortingOrder = 9 - orderBase;
        bgRenderer.sortingOrder = 10 - orderBase;
        needDownloadRenderer.sortingOrder = 10 - orderBase;
        frameRenderer.sortingOrder = 11 - orderBase;

        infoPanelCanvas.sortingOrder = 12 - orderBase;
        unlockThemeCanvas.sortingOrder = 12 - orderBase;
        unlockForeverFriendCanvas.sortingOrder = 12 - orderBase;
        newSongTagRenderer.sortingOrder = 12 - orderBase;
        bestRecordBg.sortingOrder = 12 - orderBase;
        rankRenderer.sortingOrder = 13 - orderBase;
        for (int i = 0; i < dyeRenderers.Length; i++)
        {
            dyeRenderers[i].sortingOrder = 13 - orderBase;
        }
    }
    internal void Selected(float selectingTime)
    {
        // Stops the wobble so the tween below owns the parent transform.
        needWobbleing = false;
        StopAllCoroutines();
        StartCoroutine(SelectingBg(selectingTime));
    }
    IEnumerator SelectingBg(float selectingTime)
    {
        // Saves the pose that DeSelectingBg returns to; these three fields are written only here.
        bgSelectPosition = bgTrans.localPosition;
        selectPosition = parentTrans.localPosition;
        selectRotation = parentTrans.localRotation;

        unlockForeverFriendCanvas.gameObject.SetActive(false);
        Quaternion targetRotation = Quaternion.Euler(Vector3.zero);

        // Text fades from its current alpha, while the frame parts fade from full.
        float songInfoAlpha = composersInfo1Texts[0].color.a;
        for (float timeShift = 0; timeShift < selectingTime; timeShift += Time.deltaTime)
        {
            float progress = timeShift / selectingTime;
            float tweenProgress = Musync.SimpleTween.PowFastInSlowOut(9, progress);

            // The background moves to its parent's origin while the parent flies to the camera
            // point, levels to zero rotation and grows to selectedBgScale.
            bgTrans.localPosition = Vector3.Lerp(bgSelectPosition, Vector3.zero, tweenProgress);
            parentTrans.localPosition = Vector3.Lerp(selectPosition, cameraAchP, tweenProgress);
            parentTrans.localRotation = Quaternion.Lerp(selectRotation, targetRotation, tweenProgress);
            parentTrans.localScale = Vector3.Lerp(Vector3.one, selectedBgScale, tweenProgress);

            infoHardSpriteRenderer.color = new Color(1, 1, 1, songInfoAlpha * (1 - tweenProgress));
            for (int i = 0; i < composersInfo1Texts.Length; i++)
            {
                composersInfo1Texts[i].color = new Color(1, 1, 1, songInfoAlpha * (1 - tweenProgress));
                composersInfo2Texts[i].color = new Color(0, 0, 0, songInfoAlpha * (1 - tweenProgress));
            }
            newSongTagRenderer.color = new Color(1, 1, 1, songInfoAlpha * (1 - tweenProgress));
            frameRenderer.color = new Color(1, 1, 1, 1 - tweenProgress);
            frameBgRenderer.color = new Color(1, 1, 1, 1 - tweenProgress);
            bestRecordBg.color = new Color(1, 1, 1, 1 - tweenProgress);

            yield return 0;
        }
        // Snaps to the end pose, since the loop ends short of progress 1.
        bgTrans.localPosition = Vector3.zero;
        parentTrans.localPosition = cameraAchP;
        parentTrans.localRotation = targetRotation;
        parentTrans.localScale = selectedBgScale;

        infoPanelCanvas.enabled = false;
        infoPanelCanvas.enabled = false;
        newSongTagRenderer.color = Color.clear;
        frameRenderer.color = Color.clear;
        frameBgRenderer.color = Color.clear;
        bestRecordBg.color = Color.clear;
    }
    IEnumerator SelectingDye(float selectingTime)
    {
        // Fades each dye renderer and sync digit from its own current alpha to zero, keeping its
        // hue.
        float[] alphas = new float[dyeRenderers.Length];
        for (int i = 0; i < dyeRenderers.Length; i++)
        {
            alphas[i] = dyeRenderers[i].color.a;
        }

        for (float timeShift = 0; timeShift < selectingTime; timeShift += Time.deltaTime)
        {
            float progress = timeShift / selectingTime;
            for (int i = 0; i < dyeRenderers.Length; i++)
            {
                dyeRenderers[i].color = new Color(dyeRenderers[i].color.r, dyeRenderers[i].color.g, dyeRenderers[i].color.b, alphas[i] * (1 - progress));
            }
            yield return 0;
        }
        for (int i = 0; i < dyeRenderers.Length; i++)
        {
            dyeRenderers[i].color = new Color(dyeRenderers[i].color.r, dyeRenderers[i].color.g, dyeRenderers[i].color.b, 0);
        }
    }
    internal void DeSelected(float deSelectingTime)
    {
        // Wobble resumes only when DeSelectingBg completes.
        StopAllCoroutines();
        StartCoroutine(DeSelectingBg(deSelectingTime));
    }
    IEnumerator DeSelectingBg(float selectingTime)
    {
        // Starts from the current pose, so a deselect that interrupts a select plays back from
        // mid-flight.
        Vector3 bgPosition = bgTrans.localPosition;
        Vector3 startPosition = parentTrans.localPosition;
        Quaternion startRotation = parentTrans.localRotation;
        Vector3 startScale = parentTrans.localScale;
        // The panels are shown at once and their contents faded in by the tween progress, not from
        // their current alpha.
        infoPanelCanvas.enabled = true;
        unlockThemeCanvas.enabled = true;
        deSelectedFinish = false;
        for (float timeShift = 0; timeShift < selectingTime; timeShift += Time.deltaTime)
        {
            float progress = timeShift / selectingTime;
            float tweenProgress = Musync.SimpleTween.PowFastInSlowOut(9, progress);

            // Returns to the pose SelectingBg saved; without an earlier Selected, these fields
            // still hold their defaults.
            bgTrans.localPosition = Vector3.Lerp(bgPosition, bgSelectPosition, tweenProgress);
            parentTrans.localPosition = Vector3.Lerp(startPosition, selectPosition, tweenProgress);
            parentTrans.localRotation = Quaternion.Lerp(startRotation, selectRotation, tweenProgress);
            parentTrans.localScale = Vector3.Lerp(startScale, Vector3.one, tweenProgress);

            infoHardSpriteRenderer.color = new Color(1, 1, 1, tweenProgress);
            for (int i = 0; i < composersInfo1Texts.Length; i++)
            {
                composersInfo1Texts[i].color = new Color(1, 1, 1, tweenProgress);
                composersInfo2Texts[i].color = new Color(0, 0, 0, tweenProgress);
            }
            newSongTagRenderer.color = new Color(1, 1, 1, tweenProgress);
            frameRenderer.color = new Color(1, 1, 1, tweenProgress);
            frameBgRenderer.color = new Color(1, 1, 1, tweenProgress);
            bestRecordBg.color = new Color(1, 1, 1, tweenProgress);

            yield return 0;
        }
        bgTrans.localPosition = bgSelectPosition;
        parentTrans.localPosition = selectPosition;
        parentTrans.localRotation = selectRotation;
        parentTrans.localScale = Vector3.one;

        infoHardSpriteRenderer.color = Color.white;
        for (int i = 0; i < composersInfo1Texts.Length; i++)
        {
            composersInfo1Texts[i].color = Color.white;
            composersInfo2Texts[i].color = Color.black;
        }
        newSongTagRenderer.color = Color.white;
        frameRenderer.color = Color.white;
        frameBgRenderer.color = Color.white;
        bestRecordBg.color = Color.white;

        // Marks the deselect complete and lets Update wobble again.
        deSelectedFinish = true;
        needWobbleing = true;
    }
    IEnumerator DeSelectingDye(float selectingTime)
    {
        // Raises dye alpha from zero to one and the frame backing from its current alpha to one,
        // keeping each dye's hue.
        float frameBgAlpha = frameBgRenderer.color.a;
        for (float timeShift = 0; timeShift < selectingTime; timeShift += Time.deltaTime)
        {
            float progress = timeShift / selectingTime;
            for (int i = 0; i < dyeRenderers.Length; i++)
            {
                dyeRenderers[i].color = new Color(dyeRenderers[i].color.r, dyeRenderers[i].color.g, dyeRenderers[i].color.b, progress);
            }
            frameBgRenderer.color = new Color(1, 1, 1, frameBgAlpha + (1 - frameBgAlpha) * progress);

            yield return 0;
        }
        frameBgRenderer.color = new Color(1, 1, 1, 1);
    }
    internal void FadeOut(float time)
    {
        // The object is activated first because a coroutine cannot start on an inactive
        // GameObject.
        gameObject.SetActive(true);
        StopAllCoroutines();
        StartCoroutine(FadeingOut(time));
    }
    IEnumerator FadeingOut(float time)
    {
        // Only the background, frame and frame backing fade; deactivating the object at the end
        // hides everything else.
        for (float timeShift = 0; timeShift < time; timeShift += Time.deltaTime)
        {
            float progress = timeShift / time;
            bgRenderer.color = new Color(1, 1, 1, 1 - progress);
            frameRenderer.color = new Color(1, 1, 1, 1 - progress);
            frameBgRenderer.color = new Color(1, 1, 1, 1 - progress);

            yield return 0;
        }
        bgRenderer.color = new Color(1, 1, 1, 0);
        frameRenderer.color = new Color(1, 1, 1, 0);
        frameBgRenderer.color = new Color(1, 1, 1, 0);
        gameObject.SetActive(false);
    }
    internal void FadeIn(float time)
    {
        gameObject.SetActive(true);
        StopAllCoroutines();
        StartCoroutine(FadeingIn(time));
    }
    IEnumerator FadeingIn(float time)
    {
        // Saves each dye color, whose alpha Reset set from the grade, so the fade goes from zero
        // to that alpha; an ungraded card's clear dye stays clear.
        Color[] dyeAlphas = new Color[dyeRenderers.Length];
        for (int i = 0; i < dyeAlphas.Length; i++)
        {
            dyeAlphas[i] = dyeRenderers[i].color;
        }
        for (float timeShift = 0; timeShift < time; timeShift += Time.deltaTime)
        {
            float progress = timeShift / time;
            bgRenderer.color = new Color(1, 1, 1, progress);
            frameRenderer.color = new Color(1, 1, 1, progress);
            frameBgRenderer.color = new Color(1, 1, 1, progress);
            rankRenderer.color = new Color(1, 1, 1, progress);
            bestRecordBg.color = new Color(1, 1, 1, progress);
            for (int i = 0; i < dyeRenderers.Length; i++)
            {
                dyeRenderers[i].color = new Color(dyeAlphas[i].r, dyeAlphas[i].g, dyeAlphas[i].b, dyeAlphas[i].a * progress);
            }
            yield return 0;
        }
        bgRenderer.color = Color.white;
        frameRenderer.color = Color.white;
        frameBgRenderer.color = Color.white;
        rankRenderer.color = Color.white;
        bestRecordBg.color = Color.white;
        for (int i = 0; i < dyeRenderers.Length; i++)
        {
            dyeRenderers[i].color = new Color(dyeAlphas[i].r, dyeAlphas[i].g, dyeAlphas[i].b, dyeAlphas[i].a);
        }
    }
    internal void CleanToPlay()
    {
        // Turns the selected card into a standalone background that survives the scene load.
        StopAllCoroutines();
        trans.name = "SelectedSong";
        // The name becomes "update" when the song's asset bundle needs updating.
        if (songInfoCore.NeedUpdateAssetBundle)
        {
            trans.name = "update";
        }
        DontDestroyOnLoad(gameObject);
        // Moves the background from the animated parent to the root, so destroying the parent
        // below keeps it.
        bgTrans.parent = Trans;
        frameSprites = null;
        rankSprites = null;
        numberSprites = null;
        // The i-- after each move keeps reading child 0: reparenting shrinks childCount, so every
        // child of the background moves to the parent and is destroyed with it.
        for (int i = 0; i < bgTrans.childCount; i++)
        {
            bgTrans.GetChild(i--).parent = parentTrans;
        }
        // Places the background at the camera point relative to the card root.
        bgTrans.localPosition = cameraAchP;
        Destroy(parentTrans.gameObject);
        // Disabling the component stops Update, so the wobble and the background reload end.
        enabled = false;
    }
}
