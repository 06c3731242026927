/*
 * Runs the shop screen. Start chooses localized sprites, fits the layout to the screen ratio,
 * loads product data and registers audio and movie files, picks the starting product group, then
 * runs EnteringShop. EnteringShop rewrites some product ids into discount variants, hands every
 * product to iapScript and fades the panel in. Browsing moves productIndex through the selected
 * group's productList, and ChangeItem, UpdateButton and UpdateBeatPeople redraw the view for that
 * product. Preview, purchase and exit actions run timed coroutines that switch eventSystem off
 * while they animate, and every exit path ends in a scene load.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using CriMana;
using System.Collections;
using System.Collections.Generic;
using System.Text;

public class ShopController : MonoBehaviour
{
    /// <summary>
    /// Set by other scenes before this one loads. Start reads it once to choose the first group and
    /// then resets it to 0, so a later visit opens group 0 unless it is set again.
    /// </summary>
    public static int shopArgGroupIndex;
    /// <summary>
    /// Only ever written in the shown code: Start and HitGirl both set it to false.
    /// </summary>
    public static bool shopNewTag = true;
    /// <summary>
    /// Number of forward steps EnteringShop takes with ChangeItem(true) after the intro wait. It is
    /// reset to 0 afterwards.
    /// </summary>
    public static int shopArgItemIndex;

    /// <summary>
    /// Fixed slots: 0 is the preview button, 1 the buy button and 2 the duang button. Start wires
    /// them up by index.
    /// </summary>
    public Button[] shopButtons;
    /// <summary>
    /// Slots 0 and 1 hold the preview and buy button images. Start gives slots 2 and 3
    /// language-specific sprites.
    /// </summary>
    public Image[] shopImages;

    Button gotoPreviewButton;
    Image gotoPreviewButtonImage;
    Button buyButton;
    Image buyButtonImage;
    /// <summary>
    /// Filled in Start from itemPanelImages 7 to 10, one per product group. The matching new-tag
    /// images come from 11 to 14.
    /// </summary>
    Image[] groupButtonImages = new Image[4];
    /// <summary>
    /// Result of GetProductNeedState. UpdateButton maps it to a purchased, equip or buy look, or
    /// hides the buy button for cannotBuy.
    /// </summary>
    internal enum ProductNeedState { alreadyHas, needBuy, cannotBuy }

    private Image promotionsImage;
    private Button duangButton;
    public Sprite[] shopSprites;
    public Sprite[] tickSprites;
    Sprite buySprite;
    Sprite equipSprite;
    Sprite takeOffSprite;
    Sprite copyCodeSprite;
    Sprite purchasedSprite;
    /// <summary>
    /// Eight sprites for four group buttons. Indices 0 to 3 are the normal look and 4 to 7 the
    /// selected look. SetProductGroupList adds 4 for the selected group.
    /// </summary>
    private Sprite[] groupButtonSprites = new Sprite[4 * 2];
    public Image itemImage;
    public Image itemImageInv;
    public Text[] itemInfoTexts;
    Text productTitleText;
    Text productInfoText;
    Text itemDetailInfoText;
    Text itemDetailInfoTextInv;
    Text itemDetailProgressText;

    public CanvasScaler canvasScaler;
    public EventSystem eventSystem;
    public Animator canvasAnimator;

    public RectTransform itemPanel;
    public RectTransform groupButtonPanel;
    public Image[] itemPanelImages;
    public Image[] animalImages;
    public Image[] crysImage;
    private Image itemNewTagImage;
    private Image[] groupButtonNewTagImages = new Image[4];

    /// <summary>
    /// Appended to the animator bool names, so 4:3 and 3:2 screens drive their own preview
    /// animations ("gotoPreview43", for example). It stays empty on other ratios.
    /// </summary>
    private string padSuffix = string.Empty;

    public CriManaMovieControllerForUI[] moviePlayers;
    Image[] moviePlayerImages;
    public Shader metronomeShader;

    public CriAtomSource previewAudioSourceCri;
    public CriAtomSource effectAudioSourceCri;
    /// <summary>
    /// Cue names by index: 0 plays on entering, 1 on most button presses, 2 on item change, 3 in
    /// HitGirl, and 4 is the background cue that BackPreview restores.
    /// </summary>
    string[] shopEffects = new string[] { "shop_sound", "shop_dong", "shop_ka", "shop_duang", "shop_bgm" };

    private int productGroupIndex;
    /// <summary>
    /// -1 means no product is shown yet. ChangeItem(true) moves it to 0, and ChangeItem skips the
    /// change sound only while it is still -1.
    /// </summary>
    private int productIndex = -1;
    /// <summary>
    /// Update adds frame time to buyWaitShift until it reaches this many seconds.
    /// </summary>
    float buyWait = 5f;

    public Image[] itemDetailImages;
    public Button[] itemDetailButtons;
    private Image[] itemDetailPaperBgs;
    /// <summary>
    /// Index of the detail item whose preview is playing. A repeated tap on the same item is
    /// ignored, and BackPreview resets it to -1.
    /// </summary>
    private int lastItemIndex = -1;

    public ShopProductScript[] shopProductGroups;
    private ShopProductScript shopProductScript;
    /// <summary>
    /// Points at the selected group's own list, not a copy. Changes that SetPrice and EnteringShop
    /// make to ProductCore entries show up here.
    /// </summary>
    private List<ShopProductScript.ProductCore> productList;

    public RectTransform backPanel;
    public RectTransform cannotConeticPanel;
    public IAPScript iapScript;
    float buyWaitShift = 0f;
    /// <summary>
    /// Buy and Restore only reach iapScript once this is true. SetPrice sets it when a non-empty
    /// price arrives for any product.
    /// </summary>
    internal bool connectedStore = false;
    /// <summary>
    /// Incremented once per HitGirl call and never reset while the scene lives.
    /// </summary>
    int hitGrilCount;

    public Transform bg_back;

    void Start()
    {
        // Button and image slots are taken by fixed index, so the inspector arrays must keep this
        // order.
        gotoPreviewButton = shopButtons[0];
        gotoPreviewButtonImage = shopImages[0];
        buyButton = shopButtons[1];
        buyButtonImage = shopImages[1];
        duangButton = shopButtons[2];

        // itemPanelImages is laid out as group buttons at 7 to 10, group new tags at 11 to 14 and
        // the item new tag at 15. Slot 6 is the promotions badge, taken later in Start.
        for (int i = 0; i < 4; i++)
        {
            groupButtonImages[i] = itemPanelImages[7 + i];
            groupButtonNewTagImages[i] = itemPanelImages[11 + i];
        }
        itemNewTagImage = itemPanelImages[15];

        shopNewTag = false;
        // Chooses localized sprite indices. "cn" and "cnExamine" use the same sprites, "jp" has
        // its own set, and any other language falls to the default set.
        switch (MultilingualText.gL())
        {
            case "cn":
                buySprite = shopSprites[1];
                purchasedSprite = shopSprites[4];
                equipSprite = shopSprites[22];
                takeOffSprite = shopSprites[25];
                copyCodeSprite = shopSprites[56];

                shopImages[2].sprite = shopSprites[7];
                shopImages[3].sprite = shopSprites[10];
                gotoPreviewButtonImage.sprite = shopSprites[13];

                // Eight passes fill all eight group sprites. Through i / 2, each of the four
                // new-tag images is assigned twice with the same sprite, for example i = 6 and i =
                // 7 both set tag 3.
                for (int i = 0; i < 8; i++)
                {
                    groupButtonSprites[i] = shopSprites[28 + i];
                    groupButtonNewTagImages[i / 2].sprite = shopSprites[52];
                }
                itemNewTagImage.sprite = shopSprites[54];
                break;
            case "jp":
                buySprite = shopSprites[2];
                purchasedSprite = shopSprites[5];
                equipSprite = shopSprites[24];
                takeOffSprite = shopSprites[27];

                shopImages[2].sprite = shopSprites[8];
                shopImages[3].sprite = shopSprites[11];
                gotoPreviewButtonImage.sprite = shopSprites[14];

                for (int i = 0; i < 8; i++)
                {
                    groupButtonSprites[i] = shopSprites[44 + i];
                    groupButtonNewTagImages[i / 2].sprite = shopSprites[53];
                }
                itemNewTagImage.sprite = shopSprites[55];
                break;
            case "cnExamine":
                buySprite = shopSprites[1];
                purchasedSprite = shopSprites[4];
                equipSprite = shopSprites[22];
                takeOffSprite = shopSprites[25];
                copyCodeSprite = shopSprites[56];

                shopImages[2].sprite = shopSprites[7];
                shopImages[3].sprite = shopSprites[10];
                gotoPreviewButtonImage.sprite = shopSprites[13];

                for (int i = 0; i < 8; i++)
                {
                    groupButtonSprites[i] = shopSprites[28 + i];
                    groupButtonNewTagImages[i / 2].sprite = shopSprites[52];
                }
                itemNewTagImage.sprite = shopSprites[54];
                break;
            default:
                buySprite = shopSprites[0];
                purchasedSprite = shopSprites[3];
                equipSprite = shopSprites[23];
                takeOffSprite = shopSprites[26];
                copyCodeSprite = shopSprites[56];

                shopImages[2].sprite = shopSprites[6];
                shopImages[3].sprite = shopSprites[9];
                gotoPreviewButtonImage.sprite = shopSprites[12];

                for (int i = 0; i < 8; i++)
                {
                    groupButtonSprites[i] = shopSprites[36 + i];
                    groupButtonNewTagImages[i / 2].sprite = shopSprites[53];
                }
                itemNewTagImage.sprite = shopSprites[55];
                break;
        }

        // 4:3 and 3:2 screens shrink the item panel and set padSuffix. The wider ratios register a
        // regular ratio with CameraAdapter and switch the scaler to Expand, and the 20:9 and Quan
        // cases also stretch the background horizontally to 1.54 times. Any other ratio keeps the
        // scene's defaults.
        switch (CameraAdapter.GetRatioTypeWithRegular())
        {
            case CameraAdapter.ScreenRatioType.IPad_43:
                padSuffix = "43";
                itemPanel.localScale = new Vector3(0.8f, 0.8f, 1);
                groupButtonPanel.anchoredPosition = new Vector3(-6f, -18f, 0);
                groupButtonPanel.localScale = new Vector3(0.885f, 0.885f, 1);
                break;
            case CameraAdapter.ScreenRatioType.IPhone4_32:
                padSuffix = "32";
                itemPanel.localScale = new Vector3(0.9f, 0.9f, 1);
                groupButtonPanel.anchoredPosition = new Vector3(2f, 2f, 0);
                break;
            case CameraAdapter.ScreenRatioType.MIX_189:
                CameraAdapter.RegularScreenRatio(CameraAdapter.ScreenRatioType.IPhone5_169);
                canvasScaler.screenMatchMode = CanvasScaler.ScreenMatchMode.Expand;
                break;

            case CameraAdapter.ScreenRatioType.IPhoneX_199:
                CameraAdapter.RegularScreenRatio(CameraAdapter.ScreenRatioType.IPhone5_169);
                canvasScaler.screenMatchMode = CanvasScaler.ScreenMatchMode.Expand;
                break;
            case CameraAdapter.ScreenRatioType.IPad_20_9:
                CameraAdapter.RegularScreenRatio(CameraAdapter.ScreenRatioType.IPhoneX_199);
                canvasScaler.screenMatchMode = CanvasScaler.ScreenMatchMode.Expand;
                bg_back.localScale = new Vector3(1.54f, 1f, 1f);
                break;

            case CameraAdapter.ScreenRatioType.Quan:
                CameraAdapter.RegularScreenRatio(CameraAdapter.ScreenRatioType.Quan);
                canvasScaler.screenMatchMode = CanvasScaler.ScreenMatchMode.Expand;
                canvasScaler.referenceResolution = new Vector2(1920, 1272);
                bg_back.localScale = new Vector3(1.54f, 1f, 1f);
                break;
        }
        // Applied after the switch for every ratio, including those with no case.
        canvasScaler.matchWidthOrHeight = CameraAdapter.SuggestMathWidthOrHeight();

        productTitleText = itemInfoTexts[1];
        productInfoText = itemInfoTexts[3];
        itemDetailInfoTextInv = itemInfoTexts[4];
        itemDetailInfoText = itemInfoTexts[5];

        // All animal images start hidden. ChangeItem later decides which set becomes visible.
        for (int i = 0; i < animalImages.Length; i++)
        {
            animalImages[i].color = Color.clear;
        }
        itemDetailProgressText = itemInfoTexts[10];
        // Three paper backgrounds, one per detail slot. Preview fades therefore cover at most
        // three itemBgPaths per product.
        itemDetailPaperBgs = new Image[3];
        itemDetailPaperBgs[0] = itemDetailImages[3];
        itemDetailPaperBgs[1] = itemDetailImages[4];
        itemDetailPaperBgs[2] = itemDetailImages[5];

        promotionsImage = itemPanelImages[6];
        // The sprite stays empty until UpdateButton picks one from the product's promotions value.
        promotionsImage.sprite = null;

        // Each movie player gets the same shader callback, and its Image component is cached so
        // UpdateBeatPeople can move it on or off screen.
        moviePlayerImages = new Image[moviePlayers.Length];
        for (int i = 0; i < moviePlayers.Length; i++)
        {
            moviePlayers[i].player.SetShaderDispatchCallback(ShaderDispatchFunction);
            moviePlayerImages[i] = moviePlayers[i].gameObject.GetComponent<Image>();
        }

        // Product data comes from a per-language bundle in persistent storage. When the bundle is
        // missing, nothing is instantiated here.
        string path = Application.persistentDataPath + "/Text/shopProduct_" + MultilingualText.gL() + ".assetbundle";
        AssetBundle ab = AssetBundleManager.GetAssetBundleAtPath(path);
        if (ab != null)
        {
            shopProductScript = ((GameObject)(Instantiate(ab.mainAsset))).GetComponent<ShopProductScript>();
        }
        AssetBundleManager.UnloadAssetBundleAtPath(path);
        // In OBB mode the sound banks and movie files are copied from streaming assets to
        // persistent storage first, and the cue sheets and movie players are then pointed at the
        // copies. The preview source is stopped and played again once its cue sheet has been
        // added.
        if (AssetBundleManager.UseObb())
        {
            string tempPath = Application.persistentDataPath + "/SongAcb/shopSoundEffect.acb";
            AssetBundleManager.CopyForObb(Application.streamingAssetsPath + "/shopSoundEffect.acb", tempPath);
            CriAtom.AddCueSheet("shopSoundEffect", tempPath, string.Empty);
            previewAudioSourceCri.Stop();
            previewAudioSourceCri.Play();

            tempPath = Application.persistentDataPath + "/SongAcb/songPreview.acb";
            AssetBundleManager.CopyForObb(Application.streamingAssetsPath + "/songPreview.acb", tempPath);
            CriAtom.AddCueSheet("songPreview", tempPath, string.Empty);
            for (int i = 0; i < moviePlayers.Length; i++)
            {
                tempPath = Application.persistentDataPath + "/" + moviePlayers[i].moviePath;
                AssetBundleManager.CopyForObb(Application.streamingAssetsPath + "/" + moviePlayers[i].moviePath, tempPath);
                moviePlayers[i].player.SetFile(null, tempPath, Player.SetMode.New);
            }
        }

        // Registers all groups with ShopProductScript before any group is selected below.
        ShopProductScript.SetProductScript(shopProductGroups);

        // Groups with no products lose their button and new tag. This indexes groupButtonImages,
        // so there can be at most four groups.
        for (int i = 0; i < shopProductGroups.Length; i++)
        {
            if (shopProductGroups[i].productList.Count == 0)
            {
                groupButtonImages[i].gameObject.SetActive(false);
                groupButtonNewTagImages[i].gameObject.SetActive(false);
            }
        }
        // Applies the requested group before the reset to 0, so the value is used for this visit
        // only.
        SetProductGroupList(shopArgGroupIndex);
        shopArgGroupIndex = 0;

        // The backPanel stays hidden until Back shows it to a user with no purchases.
        backPanel.gameObject.SetActive(false);
        // Localized texts for the leave-confirmation panel (slots 6 to 8) and for the
        // waiting-for-network message (slot 9, which IAPResponse may replace).
        itemInfoTexts[6].text = MultilingualText.lt("真的什么都不买吗");
        itemInfoTexts[7].text = MultilingualText.lt("再看看");
        itemInfoTexts[8].text = MultilingualText.lt("不买");
        itemInfoTexts[9].text = MultilingualText.lt("等待连接网络");

        // Removes any SongInfoPackageScript objects left over from an earlier scene.
        SongInfoPackageScript[] needDestroy = FindObjectsOfType<SongInfoPackageScript>();
        for (int i = 0; i < needDestroy.Length; i++)
        {
            Destroy(needDestroy[i].gameObject);
        }

        // At this point shopProductScript holds the group that SetProductGroupList assigned. If it
        // is null, the intro is skipped and the screen returns to song selection through
        // ConframBack.
        if (shopProductScript == null)
        {
            Debug.LogError("shop core miss.");
            ConframBack();
            return;
        }

        StartCoroutine(EnteringShop(0.8f, 1f));
    }

    /// <summary>
    /// Intro sequence. Input stays disabled until the wait is over, so the item steps and the fade
    /// cannot be interrupted.
    /// </summary>
    private IEnumerator EnteringShop(float waitTime, float time)
    {
        eventSystem.enabled = false;
        itemPanel.gameObject.SetActive(false);
        groupButtonPanel.gameObject.SetActive(false);
        yield return new WaitForEndOfFrame();

        // Flattens every group into one list for iapScript. Matching ids are renamed on the
        // ProductCore objects themselves, so the renames also reach each group's productList.
        string productIds = string.Empty;
        List<ShopProductScript.ProductCore> productList = new List<ShopProductScript.ProductCore>();
        for (int i = 0; i < shopProductGroups.Length; i++)
        {
            for (int j = 0; j < shopProductGroups[i].productList.Count; j++)
            {
                // When the "00" purchase is owned, HOUSE01, UNIVERSE01, JAPAN01 and STAGE01 become
                // the shorter ids such as "HOUSE0". The title keeps only the text before its first
                // double space and gets a localized discount suffix, so "Name  price" becomes
                // "Name(discount)". GetProductNeedState and GotoPreview test these families with
                // StartsWith, so both forms are handled the same way.
                if (shopProductGroups[i].productList[j].productId == "HOUSE01" && UserMemory.HasPurchaseId("00", true))
                {
                    string[] s = shopProductGroups[i].productList[j].productInfoTitle.Split(new string[] { "  " }, System.StringSplitOptions.None);
                    shopProductGroups[i].productList[j].productInfoTitle = s[0] + "(" + MultilingualText.lt("discount") + ")";
                    shopProductGroups[i].productList[j].productId = "HOUSE0";
                }
                else if (shopProductGroups[i].productList[j].productId == "UNIVERSE01" && UserMemory.HasPurchaseId("00", true))
                {
                    string[] s = shopProductGroups[i].productList[j].productInfoTitle.Split(new string[] { "  " }, System.StringSplitOptions.None);
                    shopProductGroups[i].productList[j].productInfoTitle = s[0] + "(" + MultilingualText.lt("discount") + ")";
                    shopProductGroups[i].productList[j].productId = "UNIVERSE0";
                }
                else if (shopProductGroups[i].productList[j].productId == "JAPAN01" && UserMemory.HasPurchaseId("00", true))
                {
                    string[] s = shopProductGroups[i].productList[j].productInfoTitle.Split(new string[] { "  " }, System.StringSplitOptions.None);
                    shopProductGroups[i].productList[j].productInfoTitle = s[0] + "(" + MultilingualText.lt("discount") + ")";
                    shopProductGroups[i].productList[j].productId = "JAPAN0";
                }
                else if (shopProductGroups[i].productList[j].productId == "STAGE01" && UserMemory.HasPurchaseId("00", true))
                {
                    string[] s = shopProductGroups[i].productList[j].productInfoTitle.Split(new string[] { "  " }, System.StringSplitOptions.None);
                    shopProductGroups[i].productList[j].productInfoTitle = s[0] + "(" + MultilingualText.lt("discount") + ")";
                    shopProductGroups[i].productList[j].productId = "STAGE0";
                }
                else if (shopProductGroups[i].productList[j].productId == "00" && UserMemory.CanDiscountFriend())
                {
                    string[] s = shopProductGroups[i].productList[j].productInfoTitle.Split(new string[] { "  " }, System.StringSplitOptions.None);
                    shopProductGroups[i].productList[j].productInfoTitle = s[0] + "(" + MultilingualText.lt("discount") + ")";
                    shopProductGroups[i].productList[j].productId = "00SF";
                }
                productIds += shopProductGroups[i].productList[j].productId + "\t";
                productList.Add(shopProductGroups[i].productList[j]);
            }
        }
        // The current product's title may have been rewritten above, so it is shown again. This
        // reads the field productList, not the local flattened list.
        if (productIndex >= 0)
        {
            productTitleText.text = this.productList[productIndex].productInfoTitle;
        }

        // The full flattened list goes to iapScript, whose price results come back through
        // SetPrice.
        iapScript.SetGooglePlayProductList(productList);
        iapScript.AutoSetProductPriceByText();

        effectAudioSourceCri.Play(shopEffects[0]);

        yield return new WaitForSeconds(waitTime);

        // Each step runs a full ChangeItem, including the change sound, because productIndex is
        // already 0 by now.
        for (int i = 0; i < shopArgItemIndex; i++)
        {
            ChangeItem(true);
        }
        shopArgItemIndex = 0;

        eventSystem.enabled = true;
        // Each panel image's alpha is saved, set to 0 and then ramped back. For example, an image
        // with saved alpha 0.8 shows 0.2 after 0.25 s of a 1 s fade. RGB is forced to white during
        // the fade.
        float[] alphas = new float[itemPanelImages.Length];
        for (int i = 0; i < itemPanelImages.Length; i++)
        {
            alphas[i] = itemPanelImages[i].color.a;
            itemPanelImages[i].color = new Color(1f, 1f, 1f, 0f);
        }
        itemImageInv.color = Color.clear;
        Color[] textColors = new Color[3];
        textColors[0] = productTitleText.color;
        textColors[1] = productInfoText.color;
        textColors[2] = itemDetailProgressText.color;
        itemPanel.gameObject.SetActive(true);
        groupButtonPanel.gameObject.SetActive(true);

        float timeShift = 0f;
        while (timeShift < time)
        {
            float progress = timeShift / time;
            for (int i = 0; i < itemPanelImages.Length; i++)
            {
                itemPanelImages[i].color = new Color(1f, 1f, 1f, alphas[i] * progress);
            }
            productTitleText.color = new Color(textColors[0].r, textColors[0].g, textColors[0].b, progress);
            productInfoText.color = new Color(textColors[1].r, textColors[1].g, textColors[1].b, progress);
            itemDetailProgressText.color = new Color(textColors[2].r, textColors[2].g, textColors[2].b, progress);
            yield return 0;
            timeShift += Time.deltaTime;
        }
        // Exact final alphas are restored, because the loop ends with progress just below 1.
        for (int i = 0; i < itemPanelImages.Length; i++)
        {
            itemPanelImages[i].color = new Color(1f, 1f, 1f, alphas[i]);
        }
        // Movie materials are attached and playback begins only after the fade has finished.
        for (int i = 0; i < moviePlayers.Length; i++)
        {
            moviePlayerImages[i].material = moviePlayers[i].material;
            moviePlayers[i].player.Start();
        }
        productTitleText.color = textColors[0];
        productInfoText.color = textColors[1];
        itemDetailProgressText.color = textColors[2];
    }

    /// <summary>
    /// Counts elapsed time up to buyWait and stops there.
    /// </summary>
    void Update()
    {
        if (buyWaitShift < buyWait)
        {
            buyWaitShift += Time.deltaTime;
        }
    }

    /// <summary>
    /// Price-only overload that leaves promotions unchanged.
    /// </summary>
    internal void SetPrice(string productId, string price)
    {
        SetPrice(productId, price, string.Empty);
    }
    /// <summary>
    /// Updates every product with a matching id in every group. A non-empty price replaces the text
    /// after the title's first double space ("Pack  old" with "6" gives "Pack  6") and marks the
    /// store as connected. A non-empty promotions value replaces the badge key that UpdateButton
    /// reads. The final line needs productIndex to point at a valid item.
    /// </summary>
    internal void SetPrice(string productId, string priceStr, string promotions)
    {
        for (int i = 0; i < shopProductGroups.Length; i++)
        {
            for (int j = 0; j < shopProductGroups[i].productList.Count; j++)
            {
                if (shopProductGroups[i].productList[j].productId == productId)
                {
                    if (!string.IsNullOrEmpty(priceStr))
                    {
                        string[] s = shopProductGroups[i].productList[j].productInfoTitle.Split(new string[] { "  " }, System.StringSplitOptions.None);
                        shopProductGroups[i].productList[j].productInfoTitle = s[0] + "  " + priceStr;
                        connectedStore = true;
                    }

                    if (!string.IsNullOrEmpty(promotions))
                    {
                        shopProductGroups[i].productList[j].promotions = promotions;
                    }
                }
            }
        }
        productTitleText.text = productList[productIndex].productInfoTitle;
    }

    /// <summary>
    /// Marks the chosen group's button as selected and makes that group current. For groupIndex 2,
    /// button 2 gets sprite 6 and buttons 0, 1 and 3 get sprites 0, 1 and 3. An empty group returns
    /// before productIndex is reset.
    /// </summary>
    public void SetProductGroupList(int groupIndex)
    {
        for (int i = 0; i < 4; i++)
        {
            groupButtonImages[i].sprite = groupButtonSprites[(i == groupIndex ? 4 : 0) + i];
        }

        shopProductScript = shopProductGroups[groupIndex];
        productGroupIndex = groupIndex;
        productList = shopProductScript.productList;
        if (productList.Count == 0)
        {
            return;
        }
        // Starting from -1 makes the next ChangeItem land on index 0 without the change sound.
        productIndex = -1;//-1 is first
        ChangeItem(true);
    }

    /// <summary>
    /// Steps to the next or previous product with wraparound and redraws the item view, buttons and
    /// movies.
    /// </summary>
    public void ChangeItem(bool toNext)
    {
        if (productIndex > -1)
        {
            effectAudioSourceCri.Play(shopEffects[2]);
        }
        productIndex += toNext ? 1 : -1;
        // C# remainder keeps the sign, so the next line adds Count back. With 5 items, stepping
        // back from 0 gives -1 % 5 = -1, then 4. Stepping forward from 4 gives 5 % 5 = 0.
        productIndex = productIndex % productList.Count;
        productIndex = productIndex < 0 ? productIndex + productList.Count : productIndex;

        // One-based position, for example "(3/5)".
        itemDetailProgressText.text = "(" + (productIndex + 1) + "/" + (productList.Count) + ")";
        // Ids shorter than four characters show animal images 3 and 4 and disable the duang
        // button. The exception is the first item of group 0, which like every longer id shows
        // images 0 to 2 with the duang button enabled.
        if (productList[productIndex].productId.Length < 4 && ((productGroupIndex == 0 && productIndex != 0) || productGroupIndex != 0))
        {
            animalImages[0].color = Color.clear;
            animalImages[1].color = Color.clear;
            animalImages[2].color = Color.clear;
            animalImages[3].color = Color.white;

            animalImages[4].color = Color.white;
            animalImages[4].enabled = true;
            duangButton.enabled = false;
        }
        else
        {
            animalImages[0].color = Color.white;
            animalImages[1].color = Color.white;
            animalImages[2].color = Color.white;
            animalImages[3].color = Color.clear;

            animalImages[4].color = Color.clear;
            animalImages[4].enabled = false;
            duangButton.enabled = true;
        }
        itemImage.sprite = tickSprites[productList[productIndex].spriteIndex];
        itemImage.color = Color.white;
        productTitleText.text = productList[productIndex].productInfoTitle;
        productTitleText.color = new Color(1f, 1f, 1f, 1f);
        productInfoText.text = productList[productIndex].productInfo;
        productInfoText.color = new Color(0.96f, 0.96f, 0.96f, 0.96f);

        itemNewTagImage.gameObject.SetActive(productList[productIndex].newTag);
        UpdateButton();
        UpdateBeatPeople();
        // Preview is offered only when the product has at least one background path and the first
        // one is non-empty. The button image is hidden rather than removed.
        gotoPreviewButton.enabled = productList[productIndex].itemBgPaths.Length > 0 && !string.IsNullOrEmpty(productList[productIndex].itemBgPaths[0]);
        gotoPreviewButtonImage.color = gotoPreviewButton.enabled ? Color.white : Color.clear;
    }

    /// <summary>
    /// Redraws the buy button and promotions badge for the current product.
    /// </summary>
    internal void UpdateButton()
    {
        switch (GetProductNeedState(productList[productIndex].productId))
        {
            case ShopController.ProductNeedState.alreadyHas:
                buyButton.gameObject.SetActive(true);
                buyButton.enabled = false;
                buyButtonImage.sprite = purchasedSprite;
                // Owned products starting with "JPQ" stay clickable as an equip toggle. The
                // PlayerPrefs key "MetronomeSquipment" holds the equipped id and decides between
                // the take-off and equip sprites.
                if (productList[productIndex].productId.StartsWith("JPQ"))
                {
                    buyButton.enabled = true;
                    buyButtonImage.sprite = PlayerPrefs.GetString("MetronomeSquipment", string.Empty) == productList[productIndex].productId ? takeOffSprite : equipSprite;
                }
                break;
            case ShopController.ProductNeedState.cannotBuy:
                buyButton.gameObject.SetActive(false);
                break;
            case ShopController.ProductNeedState.needBuy:
                buyButton.gameObject.SetActive(true);
                buyButton.enabled = true;
                buyButtonImage.sprite = buySprite;
                // For "entity_mikuCode" products the button copies a stored reward code instead of
                // buying, and it is hidden while no code is saved under "RewardMikuCode".
                if (productList[productIndex].productId.StartsWith("entity_mikuCode"))
                {
                    if (string.IsNullOrEmpty(PlayerPrefs.GetString("RewardMikuCode")))
                    {
                        buyButton.gameObject.SetActive(false);
                    }
                    else
                    {
                        buyButtonImage.sprite = copyCodeSprite;
                    }
                }
                break;
        }

        // The badge is placed at the product's own position. An unknown or empty promotions key
        // hides it by making its colour clear.
        promotionsImage.color = Color.white;
        promotionsImage.rectTransform.anchoredPosition = productList[productIndex].getPromotionsPosition();
        switch (productList[productIndex].promotions)
        {
            case "freeGift":
                promotionsImage.sprite = shopSprites[18];
                break;
            case "limitTry":
                promotionsImage.sprite = shopSprites[19];
                break;
            case "limitHalf":
                promotionsImage.sprite = shopSprites[20];
                break;
            case "limitDiscount":
                promotionsImage.sprite = shopSprites[21];
                break;
            default:
                promotionsImage.color = Color.clear;
                break;
        }

        productTitleText.text = productList[productIndex].productInfoTitle;
    }

    /// <summary>
    /// Only JPQ01 and JPQ03 have a movie, in slots 0 and 1. All players are first moved far off
    /// screen (y 5000), and then at most one is brought back to y 30.
    /// </summary>
    internal void UpdateBeatPeople()
    {
        int s = -1;
        switch (productList[productIndex].productId)
        {
            case "JPQ01":
                s = 0;
                break;
            case "JPQ03":
                s = 1;
                break;
        }

        for (int i = 0; i < moviePlayers.Length; i++)
        {
            moviePlayerImages[i].rectTransform.localPosition = new Vector3(0f, 5000f, 1f);
        }
        if (s < 0)
        {
            return;
        }
        moviePlayerImages[s].rectTransform.localPosition = new Vector3(0f, 30f, 1f);
    }

    /// <summary>
    /// Works out whether the current product is owned, buyable or not offered. Owning the exact id
    /// wins over everything else.
    /// </summary>
    internal ProductNeedState GetProductNeedState(string productId)
    {
        ProductNeedState result = ProductNeedState.needBuy;

        if (UserMemory.HasPurchaseId(productId, false))
        {
            result = ProductNeedState.alreadyHas;
        }
        else
        {
            bool iap = false;
            // This reads the currently shown product's id, not the argument. For a three-character
            // id such as "ABC", it counts owned ids "ABC0" to "ABC5". Two or more owned, for
            // example "ABC0" and "ABC3", makes the product unbuyable.
            if (productList[productIndex].productId.Length == 3)
            {
                int iapC = 0;
                for (int i = 0; i < 6; i++)
                {
                    iapC += UserMemory.HasPurchaseId(productList[productIndex].productId + i, true) ? 1 : 0;
                }
                iap = iapC >= 2;
            }

            // Owning the full family id (for example "HOUSE01") also counts as owning its
            // discounted variant "HOUSE0".
            if (productId.StartsWith("HOUSE0") && UserMemory.HasPurchaseId("HOUSE01", false))
            {
                result = ProductNeedState.alreadyHas;
            }
            else if (productId.StartsWith("UNIVERSE0") && UserMemory.HasPurchaseId("UNIVERSE01", false))
            {
                result = ProductNeedState.alreadyHas;
            }
            else if (productId.StartsWith("JAPAN0") && UserMemory.HasPurchaseId("JAPAN01", false))
            {
                result = ProductNeedState.alreadyHas;
            }

            if (productId.StartsWith("STAGE0") && UserMemory.HasPurchaseId("STAGE01", false))
            {
                result = ProductNeedState.alreadyHas;
            }

            // The cannotBuy rule overrides the family ownership results above. "00sp01" is never
            // buyable unless it is already owned.
            result = iap || productId == "00sp01" ? ProductNeedState.cannotBuy : result;
        }
        return result;
    }

    /// <summary>
    /// The HOUSE0, UNIVERSE0, JAPAN0 and STAGE0 families play a full-screen video and return early.
    /// All other products enter preview mode through the animator and load their detail images.
    /// </summary>
    public void GotoPreview()
    {
        effectAudioSourceCri.Play(shopEffects[1]);
        if (productList[productIndex].productId.StartsWith("HOUSE0"))
        {
            Handheld.PlayFullScreenMovie(@"UIG_movie/UIG_housePlan_pv.mp4", Color.black, FullScreenMovieControlMode.CancelOnInput);
            return;
        }
        else if (productList[productIndex].productId.StartsWith("UNIVERSE0"))
        {
            Handheld.PlayFullScreenMovie(@"UIH_movie/UIH_altros_pv.mp4", Color.black, FullScreenMovieControlMode.CancelOnInput);
            return;
        }
        else if (productList[productIndex].productId.StartsWith("JAPAN0"))
        {
            Handheld.PlayFullScreenMovie(@"UII_movie/UII_japan_pv.mp4", Color.black, FullScreenMovieControlMode.CancelOnInput);
            return;
        }
        else if (productList[productIndex].productId.StartsWith("STAGE0"))
        {
            Handheld.PlayFullScreenMovie(@"UIJ_movie/UIJ_stage_pv.mp4", Color.black, FullScreenMovieControlMode.CancelOnInput);
            return;
        }
        canvasAnimator.SetBool("gotoPreview" + padSuffix, true);
        canvasAnimator.SetBool("backPreview" + padSuffix, false);
        // Fills one detail slot per background path, so itemDetailImages and itemDetailButtons
        // need at least that many entries. A sprite from Resources is replaced by the bundle's
        // sprite when a bundle exists at that path.
        for (int i = 0; i < productList[productIndex].itemBgPaths.Length; i++)
        {
            itemDetailImages[i].gameObject.SetActive(true);
            itemDetailImages[i].sprite = Resources.Load<Sprite>(productList[productIndex].itemBgPaths[i]);

            AssetBundle ab = AssetBundleManager.GetAssetBundleAtPath("/" + productList[productIndex].itemBgPaths[i] + ".assetbundle");
            if (ab != null)
            {
                itemDetailImages[i].sprite = ab.mainAsset as Sprite;
            }

            itemDetailButtons[i].enabled = true;
        }
        StartCoroutine(GoingToPreview(1f));
    }

    /// <summary>
    /// Over the given time, the hint text fades in, the paper backgrounds and (for short ids) the
    /// animal image fade out, and the preview volume slides from 0.8 to 0.3.
    /// </summary>
    private IEnumerator GoingToPreview(float time)
    {
        itemDetailInfoText.text = MultilingualText.lt("点击图片试听");
        itemDetailInfoTextInv.text = null;
        float timeShift = 0f;
        while (timeShift < time)
        {
            float progress = timeShift / time;
            itemDetailInfoText.color = new Color(1f, 1f, 1f, progress);
            for (int i = 0; i < productList[productIndex].itemBgPaths.Length; i++)
            {
                itemDetailPaperBgs[i].color = new Color(1f, 1f, 1f, 1 - progress);
            }
            if (productList[productIndex].productId.Length < 4)
            {
                animalImages[4].color = new Color(1f, 1f, 1f, 1 - progress);
            }
            previewAudioSourceCri.volume = 0.3f + 0.5f * (1 - progress);
            yield return 0;
            timeShift += Time.deltaTime;
        }
        for (int i = 0; i < productList[productIndex].itemBgPaths.Length; i++)
        {
            itemDetailPaperBgs[i].color = Color.clear;
        }
        itemDetailInfoText.color = Color.white;
        animalImages[4].color = Color.clear;
        animalImages[4].enabled = false;
    }

    /// <summary>
    /// Plays the preview for a tapped detail item. Tapping the item already playing does nothing
    /// until BackPreview resets lastItemIndex.
    /// </summary>
    public void PlayItemPreview(int itemIndex)
    {
        if (lastItemIndex == itemIndex)
        {
            return;
        }
        lastItemIndex = itemIndex;

        effectAudioSourceCri.Play(shopEffects[1]);
        StartCoroutine(ChangingItemDetail(0.5f, itemIndex));
    }

    /// <summary>
    /// Cross-fades both the detail text and the preview audio in two halves of equal length. With
    /// time 0.5, each half lasts 0.25 s.
    /// </summary>
    private IEnumerator ChangingItemDetail(float time, int itemIndex)
    {
        eventSystem.enabled = false;
        itemDetailInfoTextInv.text = productList[productIndex].itemInfos[itemIndex];

        // progress runs from 0 to 0.5 in the first loop and from 0.5 to 1 in the second, because
        // both divide by twice the half time.
        time /= 2f;
        float previewVolume = previewAudioSourceCri.volume;
        float timeShift = 0f;
        while (timeShift < time)
        {
            float progress = timeShift / (time * 2f);
            // The volume falls from its starting value toward 0. Halfway through the first half
            // (progress 0.25), it is at half.
            previewAudioSourceCri.volume = previewVolume * (1 - progress * 2f);
            itemDetailInfoText.color = new Color(1f, 1f, 1f, 1 - progress);
            itemDetailInfoTextInv.color = new Color(1f, 1f, 1f, progress);
            yield return 0;
            timeShift += Time.deltaTime;
        }

        previewAudioSourceCri.Stop();
        // The cue name is the preview path with its "Song/preview/" prefix removed.
        previewAudioSourceCri.cueName = productList[productIndex].itemPreviewPaths[itemIndex].Replace("Song/preview/", string.Empty);
        previewAudioSourceCri.Play();

        timeShift = 0f;
        while (timeShift < time)
        {
            float progress = 0.5f + (timeShift / (time * 2f));
            // The volume is set to twice the progress, so it rises from 1 toward 2 over the second
            // half.
            previewAudioSourceCri.volume = progress * 2f;
            itemDetailInfoText.color = new Color(1f, 1f, 1f, 1 - progress);
            itemDetailInfoTextInv.color = new Color(1f, 1f, 1f, progress);
            yield return 0;
            timeShift += Time.deltaTime;
        }

        // The new text moves to the main label and the inverse label is cleared, leaving one
        // visible text for the next cross-fade.
        itemDetailInfoText.text = productList[productIndex].itemInfos[itemIndex];
        itemDetailInfoText.color = new Color(1f, 1f, 1f, 1f);
        itemDetailInfoTextInv.text = null;
        eventSystem.enabled = true;
    }

    /// <summary>
    /// Leaves preview mode. The background cue is restarted at 0.8 only when another cue is
    /// playing, so an already-playing background track is not restarted.
    /// </summary>
    public void BackPreview()
    {
        lastItemIndex = -1;
        canvasAnimator.SetBool("backPreview" + padSuffix, true);
        canvasAnimator.SetBool("gotoPreview" + padSuffix, false);
        effectAudioSourceCri.Play(shopEffects[1]);
        if (previewAudioSourceCri.cueName != shopEffects[4])
        {
            previewAudioSourceCri.Stop();
            previewAudioSourceCri.cueName = shopEffects[4];
            previewAudioSourceCri.volume = 0.8f;
            previewAudioSourceCri.Play();
        }

        StartCoroutine(BackingPreview(1f));
    }

    /// <summary>
    /// Fades the detail texts out and the paper backgrounds back in. It then unloads each detail
    /// sprite and bundle and disables the slots. The animal image returns for short ids except at
    /// productIndex 0.
    /// </summary>
    private IEnumerator BackingPreview(float time)
    {
        eventSystem.enabled = false;
        if (productList[productIndex].productId.Length < 4 && productIndex != 0)
        {
            animalImages[4].enabled = true;
        }
        float timeShift = 0f;
        while (timeShift < time)
        {
            float progress = timeShift / time;
            itemDetailInfoText.color = new Color(1f, 1f, 1f, 1 - progress);
            itemDetailInfoTextInv.color = new Color(1f, 1f, 1f, 1 - progress);
            for (int i = 0; i < productList[productIndex].itemBgPaths.Length; i++)
            {
                itemDetailPaperBgs[i].color = new Color(1f, 1f, 1f, progress);
            }
            if (productList[productIndex].productId.Length < 4 && productIndex != 0)
            {
                animalImages[4].color = new Color(1f, 1f, 1f, progress);
            }
            yield return 0;
            timeShift += Time.deltaTime;
        }
        itemDetailInfoText.text = null;
        itemDetailInfoTextInv.text = null;

        // All three paper backgrounds are reset to white, including slots the current product did
        // not use.
        for (int i = 0; i < itemDetailPaperBgs.Length; i++)
        {
            itemDetailPaperBgs[i].color = Color.white;
        }
        if (productList[productIndex].productId.Length < 4 && productIndex != 0)
        {
            animalImages[4].color = Color.white;
        }

        for (int i = 0; i < productList[productIndex].itemBgPaths.Length; i++)
        {
            itemDetailButtons[i].enabled = false;
            itemDetailImages[i].gameObject.SetActive(false);
            Resources.UnloadAsset(itemDetailImages[i].sprite);
            AssetBundleManager.UnloadAssetBundleAtPath("/" + productList[productIndex].itemBgPaths[i] + ".assetbundle");
            itemDetailImages[i].sprite = null;
        }
        canvasAnimator.SetBool("backPreview" + padSuffix, false);
        eventSystem.enabled = true;
    }

    /// <summary>
    /// Leaves the shop. The "BackFromSettlement" object survives the scene change. A user with no
    /// purchases at all gets the confirmation panel with only animal image 3 visible instead of
    /// leaving.
    /// </summary>
    public void Back()
    {
        effectAudioSourceCri.Play(shopEffects[1]);
        DontDestroyOnLoad(new GameObject("BackFromSettlement"));
        duangButton.enabled = false;

        if (UserMemory.HasAPurchaseId() == false)
        {
            itemPanel.gameObject.SetActive(false);
            groupButtonPanel.gameObject.SetActive(false);
            backPanel.gameObject.SetActive(true);
            for (int i = 0; i < animalImages.Length; i++)
            {
                animalImages[i].color = Color.clear;
            }
            animalImages[3].color = Color.white;
            return;
        }

        StartCoroutine(BackingToSelectSong(0.5f));
    }

    /// <summary>
    /// Fades every panel image, animal image, movie material ("_Alpha") and text to zero, clears
    /// the texts and loads the song selection scene.
    /// </summary>
    private IEnumerator BackingToSelectSong(float time)
    {
        eventSystem.enabled = false;
        float[] alphas = new float[itemPanelImages.Length];
        for (int i = 0; i < itemPanelImages.Length; i++)
        {
            alphas[i] = itemPanelImages[i].color.a;
        }
        float[] animAlphas = new float[animalImages.Length];
        for (int i = 0; i < animalImages.Length; i++)
        {
            animAlphas[i] = animalImages[i].color.a;
        }
        itemImageInv.color = Color.clear;
        Color[] textColors = new Color[3];
        textColors[0] = productTitleText.color;
        textColors[1] = productInfoText.color;
        textColors[2] = itemDetailProgressText.color;

        float timeShift = 0f;
        while (timeShift < time)
        {
            float progress = timeShift / time;
            for (int i = 0; i < itemPanelImages.Length; i++)
            {
                itemPanelImages[i].color = new Color(1f, 1f, 1f, alphas[i] * (1 - progress));
            }
            for (int i = 0; i < animalImages.Length; i++)
            {
                animalImages[i].color = new Color(1f, 1f, 1f, animAlphas[i] * (1f - progress));
            }
            for (int i = 0; i < moviePlayers.Length; i++)
            {
                moviePlayers[i].material.SetFloat("_Alpha", 1f - progress);
            }
            productTitleText.color = new Color(textColors[0].r, textColors[0].g, textColors[0].b, 1 - progress);
            productInfoText.color = new Color(textColors[1].r, textColors[1].g, textColors[1].b, 1 - progress);
            itemDetailProgressText.color = new Color(textColors[2].r, textColors[2].g, textColors[2].b, 1 - progress);
            yield return 0;
            timeShift += Time.deltaTime;
        }
        for (int i = 0; i < itemPanelImages.Length; i++)
        {
            itemPanelImages[i].color = Color.clear;
        }
        for (int i = 0; i < animalImages.Length; i++)
        {
            animalImages[i].color = Color.clear;
        }
        productTitleText.text = null;
        productInfoText.text = null;
        itemDetailProgressText.text = null;
        SceneManager.LoadScene("SelectSongScene");
    }

    /// <summary>
    /// Slides the confirmation panel down by 1100 units and then reloads the shop scene from
    /// scratch instead of restoring the hidden panels.
    /// </summary>
    public void LookAgain()
    {
        effectAudioSourceCri.Play(shopEffects[1]);
        StartCoroutine(LookingAgain(0.5f));
    }

    private IEnumerator LookingAgain(float time)
    {
        eventSystem.enabled = false;
        float timeShift = 0f;
        while (timeShift < time)
        {
            float progress = timeShift / time;
            backPanel.anchoredPosition = new Vector2(0, -1100f * progress);
            yield return 0;
            timeShift += Time.deltaTime;
        }
        SceneManager.LoadScene("ShopScene");
    }

    /// <summary>
    /// Confirms leaving from the panel. It is also the exit path Start takes when no product group
    /// is set.
    /// </summary>
    public void ConframBack()
    {
        effectAudioSourceCri.Play(shopEffects[1]);
        StartCoroutine(BackingTwoSelectSong(0.5f));
    }

    /// <summary>
    /// crysImage[1] is hidden at once. The other images and the three prompt texts fade out before
    /// song selection loads.
    /// </summary>
    private IEnumerator BackingTwoSelectSong(float time)
    {
        eventSystem.enabled = false;
        crysImage[1].gameObject.SetActive(false);
        float[] alphas = new float[crysImage.Length];
        for (int i = 0; i < crysImage.Length; i++)
        {
            alphas[i] = crysImage[i].color.a;
        }
        float timeShift = 0f;
        while (timeShift < time)
        {
            float progress = timeShift / time;
            for (int i = 0; i < crysImage.Length; i++)
            {
                crysImage[i].color = new Color(1f, 1f, 1f, alphas[i] * (1 - progress));
            }
            itemInfoTexts[6].color = new Color(1f, 1f, 1f, 1 - progress);
            itemInfoTexts[7].color = new Color(1f, 1f, 1f, 1 - progress);
            itemInfoTexts[8].color = new Color(1f, 1f, 1f, 1 - progress);
            yield return 0;
            timeShift += Time.deltaTime;
        }
        for (int i = 0; i < crysImage.Length; i++)
        {
            crysImage[i].color = Color.clear;
        }
        itemInfoTexts[6].color = Color.clear;
        itemInfoTexts[7].color = Color.clear;
        itemInfoTexts[8].color = Color.clear;
        SceneManager.LoadScene("SelectSongScene");
    }

    /// <summary>
    /// Plays the "HitGirl State" animation and its sound each time it is called, and counts the
    /// calls in hitGrilCount.
    /// </summary>
    public void HitGirl()
    {
        canvasAnimator.Play("HitGirl State");
        effectAudioSourceCri.Play(shopEffects[3]);
        shopNewTag = false;
        hitGrilCount++;
        if (hitGrilCount == 10)
        {
        }
    }

    /// <summary>
    /// Handles the buy button for the current product. "entity_" products are never bought here:
    /// the mikuCode variant copies the stored code to the clipboard and shows a toast, and any
    /// other entity opens itemInfos[0] as a URL.
    /// </summary>
    public void Buy()
    {
        effectAudioSourceCri.Play(shopEffects[1]);
        if (productList[productIndex].productId.StartsWith("entity_"))
        {
            if (productList[productIndex].productId.StartsWith("entity_mikuCode"))
            {
                string code = PlayerPrefs.GetString("RewardMikuCode");
                MusyncAndroidPluginScript.AndroidCopyToClipboard(code);
                MusyncAndroidPluginScript.AndroidToast("已复制到剪贴板\"" + code + "\"");
            }
            else
            {
                Application.OpenURL(productList[productIndex].itemInfos[0]);
            }
            return;
        }
        // An owned JPQ product toggles whether it is the equipped metronome, saved in PlayerPrefs,
        // and does not call the store.
        if (GetProductNeedState(productList[productIndex].productId) == ProductNeedState.alreadyHas && productList[productIndex].productId.StartsWith("JPQ"))
        {
            if (PlayerPrefs.GetString("MetronomeSquipment", string.Empty) == productList[productIndex].productId)
            {
                buyButtonImage.sprite = equipSprite;
                PlayerPrefs.SetString("MetronomeSquipment", string.Empty);
            }
            else
            {
                buyButtonImage.sprite = takeOffSprite;
                PlayerPrefs.SetString("MetronomeSquipment", productList[productIndex].productId);
            }
            return;
        }

        // Debug builds flip local ownership and redraw first, then still continue to the store
        // check below.
        if (Debug.isDebugBuild)
        {
            if (UserMemory.HasPurchaseId(productList[productIndex].productId, true) == false)
            {
                UserMemory.AddPurchaseId(productList[productIndex].productId);
            }
            else
            {
                UserMemory.RemovePurchaseId(productList[productIndex].productId);
            }
            UpdateButton();
        }
        // Until SetPrice has reported a price, the connection panel is shown instead of starting a
        // purchase.
        if (connectedStore == false)
        {
            cannotConeticPanel.gameObject.SetActive(true);
            return;
        }
        iapScript.BuyProduct(productList[productIndex].productId);
    }

    /// <summary>
    /// Asks iapScript to refresh purchases once the store is connected. Debug builds first clear
    /// every local purchase id.
    /// </summary>
    public void Restore()
    {
        effectAudioSourceCri.Play(shopEffects[1]);
        if (Debug.isDebugBuild)
        {
            UserMemory.RemoveAllPurchaseId();
            UpdateButton();
        }
        if (connectedStore == false)
        {
            cannotConeticPanel.gameObject.SetActive(true);
            return;
        }
        iapScript.RefreshProductId();
    }
    /// <summary>
    /// Only the "NoNetwork" response changes anything, replacing the waiting message in slot 9.
    /// </summary>
    private void IAPResponse(string s)
    {
        if (s.Equals("NoNetwork"))
        {
            itemInfoTexts[9].text = MultilingualText.lt("请连接网络");
        }
    }

    /// <summary>
    /// Every movie, whatever its info or mode, is drawn with metronomeShader.
    /// </summary>
    Shader ShaderDispatchFunction(MovieInfo movieInfo, bool additiveMode)
    {
        return metronomeShader;
    }

    /// <summary>
    /// Deletes every saved preference, including the equipped metronome and the stored reward code
    /// used in this class.
    /// </summary>
    public void ClearPlayerPrefs()
    {
        PlayerPrefs.DeleteAll();
    }

    /// <summary>
    /// Posts a fixed JSON payload as the UTF-8 form field "receipt" to a fixed endpoint and logs
    /// either the request error or the response text.
    /// </summary>
    private IEnumerator VerifyReceipting()
    {
        string url = "https://sandbox.itunes.apple.com/verifyReceipt";
        string json = @"{""receipt-data"":""ewoJInNpZ25hdHVyZSIgPSAiQWlObnhuNmpIUnVCTmh3VDk2TDdPRzFVV0hRVzY2S0FWckhTdUxOQUttRk1CQU9tL2lSeXBnSDRuSDNmOWJESVc5ckE5WkFtYktmZkpQcUora1craGJOejQyZ0xvQ1Z0cUdwOGRTZ2w4T2tvMGtPZW5XNmJsWk54Z1VkZ0JEY1RQYWtwN0xjQStjamdoV1l4UTBtQ01aSDZ4ek1YRkN1ZU1TbS91djN0VEtaMEFBQURWekNDQTFNd2dnSTdvQU1DQVFJQ0NCdXA0K1BBaG0vTE1BMEdDU3FHU0liM0RRRUJCUVVBTUg4eEN6QUpCZ05WQkFZVEFsVlRNUk13RVFZRFZRUUtEQXBCY0hCc1pTQkpibU11TVNZd0pBWURWUVFMREIxQmNIQnNaU0JEWlhKMGFXWnBZMkYwYVc5dUlFRjFkR2h2Y21sMGVURXpNREVHQTFVRUF3d3FRWEJ3YkdVZ2FWUjFibVZ6SUZOMGIzSmxJRU5sY25ScFptbGpZWFJwYjI0Z1FYVjBhRzl5YVhSNU1CNFhEVEUwTURZd056QXdNREl5TVZvWERURTJNRFV4T0RFNE16RXpNRm93WkRFak1DRUdBMVVFQXd3YVVIVnlZMmhoYzJWU1pXTmxhWEIwUTJWeWRHbG1hV05oZEdVeEd6QVpCZ05WQkFzTUVrRndjR3hsSUdsVWRXNWxjeUJUZEc5eVpURVRNQkVHQTFVRUNnd0tRWEJ3YkdVZ1NXNWpMakVMTUFrR0ExVUVCaE1DVlZNd2daOHdEUVlKS29aSWh2Y05BUUVCQlFBRGdZMEFNSUdKQW9HQkFNbVRFdUxnamltTHdSSnh5MW9FZjBlc1VORFZFSWU2d0Rzbm5hbDE0aE5CdDF2MTk1WDZuOTNZTzdnaTNvclBTdXg5RDU1NFNrTXArU2F5Zzg0bFRjMzYyVXRtWUxwV25iMzRucXlHeDlLQlZUeTVPR1Y0bGpFMU93QytvVG5STStRTFJDbWVOeE1iUFpoUzQ3VCtlWnRERWhWQjl1c2szK0pNMkNvZ2Z3bzdBZ01CQUFHamNqQndNQjBHQTFVZERnUVdCQlNKYUVlTnVxOURmNlpmTjY4RmUrSTJ1MjJzc0RBTUJnTlZIUk1CQWY4RUFqQUFNQjhHQTFVZEl3UVlNQmFBRkRZZDZPS2RndElCR0xVeWF3N1hRd3VSV0VNNk1BNEdBMVVkRHdFQi93UUVBd0lIZ0RBUUJnb3Foa2lHOTJOa0JnVUJCQUlGQURBTkJna3Foa2lHOXcwQkFRVUZBQU9DQVFFQWVhSlYyVTUxcnhmY3FBQWU1QzIvZkVXOEtVbDRpTzRsTXV0YTdONlh6UDFwWkl6MU5ra0N0SUl3ZXlOajVVUllISytIalJLU1U5UkxndU5sMG5rZnhxT2JpTWNrd1J1ZEtTcTY5Tkluclp5Q0Q2NlI0Szc3bmI5bE1UQUJTU1lsc0t0OG9OdGxoZ1IvMWtqU1NSUWNIa3RzRGNTaVFHS01ka1NscDRBeVhmN3ZuSFBCZTR5Q3dZVjJQcFNOMDRrYm9pSjNwQmx4c0d3Vi9abEwyNk0ydWVZSEtZQ3VYaGRxRnd4VmdtNTJoM29lSk9PdC92WTRFY1FxN2VxSG02bTAzWjliN1BSellNMktHWEhEbU9Nazd2RHBlTVZsTERQU0dZejErVTNzRHhKemViU3BiYUptVDdpbXpVS2ZnZ0VZN3h4ZjRjemZIMHlqNXdOelNHVE92UT09IjsKCSJwdXJjaGFzZS1pbmZvIiA9ICJld29KSW05eWFXZHBibUZzTFhCMWNtTm9ZWE5sTFdSaGRHVXRjSE4wSWlBOUlDSXlNREUxTFRBMUxURTVJREl3T2pBME9qTTFJRUZ0WlhKcFkyRXZURzl6WDBGdVoyVnNaWE1pT3dvSkluVnVhWEYxWlMxcFpHVnVkR2xtYVdWeUlpQTlJQ0l6WW1FMk9EbGhNR1V4T1RnME9HWXlNV0ZsTXpFNVpqYzVOemRtTnpBek56QTFPR0ZpWlRsaUlqc0tDU0p2Y21sbmFXNWhiQzEwY21GdWMyRmpkR2x2YmkxcFpDSWdQU0FpTVRBd01EQXdNREUxTlRnNE5qQXpNeUk3Q2draVluWnljeUlnUFNBaU1DNDRMalFpT3dvSkluUnlZVzV6WVdOMGFXOXVMV2xrSWlBOUlDSXhNREF3TURBd01UVTFPRGcyTURNeklqc0tDU0p4ZFdGdWRHbDBlU0lnUFNBaU1TSTdDZ2tpYjNKcFoybHVZV3d0Y0hWeVkyaGhjMlV0WkdGMFpTMXRjeUlnUFNBaU1UUXpNakE1TVRBM05USXhOQ0k3Q2draWRXNXBjWFZsTFhabGJtUnZjaTFwWkdWdWRHbG1hV1Z5SWlBOUlDSkNNRUpFTmtOR015MUVOamxHTFRSQ01qY3RRakl3T1MxR09EVXpOa0l4TWtaR05qZ2lPd29KSW5CeWIyUjFZM1F0YVdRaUlEMGdJakF3TURFaU93b0pJbWwwWlcwdGFXUWlJRDBnSWprNU5qSTVNVEk1TlNJN0Nna2lZbWxrSWlBOUlDSmpiMjB1WTI5M1pYbGxMbTExYzNsdVl5STdDZ2tpY0hWeVkyaGhjMlV0WkdGMFpTMXRjeUlnUFNBaU1UUXpNakE1TVRBM05USXhOQ0k3Q2draWNIVnlZMmhoYzJVdFpHRjBaU0lnUFNBaU1qQXhOUzB3TlMweU1DQXdNem93TkRvek5TQkZkR012UjAxVUlqc0tDU0p3ZFhKamFHRnpaUzFrWVhSbExYQnpkQ0lnUFNBaU1qQXhOUzB3TlMweE9TQXlNRG93TkRvek5TQkJiV1Z5YVdOaEwweHZjMTlCYm1kbGJHVnpJanNLQ1NKdmNtbG5hVzVoYkMxd2RYSmphR0Z6WlMxa1lYUmxJaUE5SUNJeU1ERTFMVEExTFRJd0lEQXpPakEwT2pNMUlFVjBZeTlIVFZRaU93cDkiOwoJImVudmlyb25tZW50IiA9ICJTYW5kYm94IjsKCSJwb2QiID0gIjEwMCI7Cgkic2lnbmluZy1zdGF0dXMiID0gIjAiOwp9""}";

        var wwwForm = new WWWForm();
        wwwForm.AddField("receipt", json, System.Text.Encoding.UTF8);

        var www = new WWW(url, wwwForm);
        yield return www;

        if (www.error != null)
        {
            Debug.Log("错误:" + www.error);
        }
        else
        {
            Debug.Log(www.text);
        }
    }
}
