/*
 * Runs the song-select screen. Awake reads a song list whose signature must check, preferring a
 * downloaded bundle over the built-in text, decrypts it and sorts the songs into easy, hard and
 * "in" lists. It then creates six reusable info packages per difficulty, which form a sliding
 * window around songIndex. Movement input recycles those packages and crossfades the two
 * background renderers, and ChangeDifficultly swaps which list pair is active. SelectCurrentSong
 * branches to a web page, the shop, the download scene or the speed UI, and the play, shop and
 * download paths end in WaitingSave before a scene load. Several coroutines write the same
 * renderers, so most entry points call StopAllCoroutines first, while Moving and the breathe
 * script's enabled flag act as input gates.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using System;
using System.Collections;
using System.Collections.Generic;

public class SelectSongController : MonoBehaviour
{
    /// <summary>
    /// Main background sprite. ChangingSongBg crossfades it with backgroundInv and leaves it at
    /// half alpha once settled.
    /// </summary>
    public SpriteRenderer background;
    public SpriteRenderer backgroundInv;
    /// <summary>
    /// Full-screen fade overlay. Its sorting layer switches between frontLayerID, where it covers
    /// the screen, and layer 0, where it drops behind.
    /// </summary>
    public SpriteRenderer enterBlackRenderer;
    /// <summary>
    /// The overlay's sorting layer as set in the scene, captured in Awake. EnterShopButton2 and
    /// Logout use it to bring the overlay back to the front after Start or EnteringSelectSong moved
    /// it to layer 0.
    /// </summary>
    private int frontLayerID;
    /// <summary>
    /// Read by fixed position in Awake, so it needs at least 11 entries in this order: hard, easy,
    /// left arrow, right arrow, shop, account exit, shop tip, second hard, second easy, left jump,
    /// right jump.
    /// </summary>
    public Button[] selectSongButtons;
    Button easyModeButton;
    Image easyButtonImage;
    Button easyModeButton2;
    Button hardModeButton;
    Image hardButtonImage;
    Button hardModeButton2;
    Button leftArrowButton;
    Button rightArrowButton;
    Button shopEnterButton;
    Button accountExitButton;
    Button leftJumpButton;
    Button rightJumpButton;
    Image shopEnterImage;
    Image accountExitImage;
    Image shopTipImage;
    Image leftJumpButtonImage;
    Image rightJumpButtonImage;
    /// <summary>
    /// Its enabled flag is also an input gate. MoveSongStart, MoveBySong, MoveAsideSong and
    /// Input_JumpToNextStyle return early while it is off, which is the case during the selection
    /// and difficulty-change animations.
    /// </summary>
    public UIImageBreatheLightScript difficultButtonBreatheScript;
    public Image enterBlackTopUI;
    public EventSystem eventSystem;
    public MoveSongScript moveSongScript;
    public SelectSpeedScript selectSpeedScript;
    public INModeScript inModeScript;
    public SoundEffectScript songPreviewScript;
    /// <summary>
    /// Found in Awake and may be null. In that case songs keep whatever NeedUpdateAssetBundle value
    /// SongInfoCore.Create gave them.
    /// </summary>
    UpdateAssetBundleScript updateAssetBundleScript;

    /// <summary>
    /// Awake does all setup before Start: button mapping, screen scaling, loading the song list,
    /// splitting it by difficulty, building the package window and showing the first background.
    /// Any failure in the list leads to an early return and a reload of scene 0.
    /// </summary>
    void Awake()
    {
        hardModeButton = selectSongButtons[0];
        easyModeButton = selectSongButtons[1];
        leftArrowButton = selectSongButtons[2];
        rightArrowButton = selectSongButtons[3];
        shopEnterButton = selectSongButtons[4];
        accountExitButton = selectSongButtons[5];
        shopEnterImage = shopEnterButton.image;
        accountExitImage = accountExitButton.image;
        shopTipImage = selectSongButtons[6].image;
        hardModeButton2 = selectSongButtons[7];
        easyModeButton2 = selectSongButtons[8];
        hardButtonImage = hardModeButton2.image;
        easyButtonImage = easyModeButton2.image;
        leftJumpButton = selectSongButtons[9];
        rightJumpButton = selectSongButtons[10];
        leftJumpButtonImage = leftJumpButton.image;
        rightJumpButtonImage = rightJumpButton.image;

        // Enabled at once so the movement gates are open from the first frame.
        difficultButtonBreatheScript.enabled = true;

        frontLayerID = enterBlackRenderer.sortingLayerID;

        // Every ratio case below replaces the default of 1.805 and also sets the background scale.
        // All of them except MIX_189 also change the camera field of view. A ratio type not listed
        // keeps 1.805 and the scene's own camera and background. The chosen scale is later given
        // to every package as selectedBgScale.
        Vector3 scale = new Vector3(1.805f, 1.805f, 1);
        switch (CameraAdapter.GetRatioTypeWithRegular())
        {
            case CameraAdapter.ScreenRatioType.IPad_43:
                Camera.main.fieldOfView = 75.3f;
                background.transform.localScale = new Vector3(1417.000f, 1417.000f, 1);
                scale = new Vector3(2.395f, 2.395f, 1);
                break;
            case CameraAdapter.ScreenRatioType.IPhone4_32:
                Camera.main.fieldOfView = 68.8f;
                background.transform.localScale = new Vector3(1256.600f, 1256.600f, 1);
                scale = new Vector3(2.12f, 2.12f, 1);
                break;
            case CameraAdapter.ScreenRatioType.MIX_189:
                background.transform.localScale = new Vector3(1208.000f, 1208.000f, 1);
                scale = new Vector3(2.03f, 2.03f, 1);
                break;
            case CameraAdapter.ScreenRatioType.IPhoneX_199:
                Camera.main.fieldOfView = 56.0f;
                background.transform.localScale = new Vector3(1200.000f, 1200.000f, 1);
                scale = new Vector3(2.024f, 2.024f, 1);
                break;
            case CameraAdapter.ScreenRatioType.IPad_20_9:
                Camera.main.fieldOfView = 60.0f;
                background.transform.localScale = new Vector3(1350.000f, 1350.000f, 1);
                scale = new Vector3(2.3f, 2.3f, 1);
                break;
            case CameraAdapter.ScreenRatioType.Quan:
                Camera.main.fieldOfView = 60.0f;
                background.transform.localScale = new Vector3(1632.000f, 1632.000f, 1);
                scale = new Vector3(2.8f, 2.8f, 1);
                break;
        }
        Debug.Log("ScreenRatioType = " + CameraAdapter.RatioType);

        Debug.Log("Application.systemLanguage = " + Application.systemLanguage);
        CameraAdapter.FixScreenOrientation(false);
        accountExitButton.gameObject.SetActive(false);
        // The shop tip badge is shown only while ShopController.shopNewTag is set.
        shopTipImage.gameObject.SetActive(ShopController.shopNewTag);
        SongComposersInfo.Init();
        // Newline-separated song ids that get the new-song tag. They are matched against
        // SongId.ToString() in the loop below.
        List<string> list = new List<string>(MultilingualText.GetText("Text/newSongTagList").Split('\n'));
        string songListContent = MultilingualText.GetText("Text/songList_org");
        if(!string.IsNullOrEmpty(songListContent))
        {
            string[] contents = songListContent.Split('\n');
        }

        // The built-in list holds the payload on its first line and the signature on its second.
        // If the check fails, songListContent becomes null here, and unless a downloaded copy
        // verifies below, the guard further down reloads scene 0.
        string[] verifyContent = MultilingualText.GetText("Text/songList_encrypt").Split('\n');
        songListContent = EncryptTool.RSAVerifySongList(verifyContent[0], verifyContent[1]) ? verifyContent[0] : null;

        // A downloaded copy in persistent data overrides the built-in list only when its own
        // signature checks. A copy that fails is deleted from disk so it is not read again, and
        // the bundle is unloaded in both cases.
        string path = Application.persistentDataPath + "/Text/songList_encrypt.assetbundle";
        AssetBundle bundle = AssetBundleManager.GetAssetBundleAtPath(path);
        if(bundle)
        {
            verifyContent = (bundle.mainAsset as TextAsset).text.Split('\n');
            if (EncryptTool.RSAVerifySongList(verifyContent[0], verifyContent[1]))
            {
                songListContent = verifyContent[0];
            }
            else
            {
                System.IO.File.Delete(path);
                Debug.LogWarning("songList.assetbundle RSAVerify fail and delete it");
            }
            AssetBundleManager.UnloadAssetBundle(bundle);
        }
        songListContent = EncryptTool.DESDecrypt(songListContent);
        // Reuses an existing MsdkObjectScript or creates one on a new GameObject, then gives it a
        // back-reference to this controller.
        MsdkObjectScript msdkObjectScript = FindObjectOfType<MsdkObjectScript>();
        msdkObjectScript = msdkObjectScript ? msdkObjectScript : new GameObject().AddComponent<MsdkObjectScript>();
        msdkObjectScript.selectSongController = this;
        // Only when UseObb is true, the two cue-sheet files are copied from streaming assets into
        // persistent data and registered with CriAtom from there.
        if (AssetBundleManager.UseObb())
        {
            //--------LoadAcb start--------
            path = Application.persistentDataPath + "/SongAcb/songPreview.acb";
            AssetBundleManager.CopyForObb(Application.streamingAssetsPath + "/songPreview.acb", path);
            CriAtom.AddCueSheet("songPreview", path, string.Empty);
            path = Application.persistentDataPath + "/SongAcb/selectSceneSoundEffect.acb";
            AssetBundleManager.CopyForObb(Application.streamingAssetsPath + "/selectSceneSoundEffect.acb", path);
            CriAtom.AddCueSheet("selectSceneSoundEffect", path, string.Empty);
            //--------LoadAcb end--------
        }
        string[] songContents = null;
        if (!string.IsNullOrEmpty(songListContent))
        {
            // Songs are separated by a "--++--" line. Each block is split into lines and handed to
            // SongInfoCore.Create.
            songContents = songListContent.Split(new string[] { "\n--++--\n" }, StringSplitOptions.None);
        }
        updateAssetBundleScript = FindObjectOfType<UpdateAssetBundleScript>();
        // In the Windows editor the guest flag is forced off before any SongInfoCore is created
        // with it.
        if(Application.platform == RuntimePlatform.WindowsEditor)
        {
            isGuest = false;
        }
        // Create may return null, and such entries are skipped. A song whose hardMode is none of
        // "easy", "hard" or "in" joins no list, but it still gets its update and new-tag flags.
        for (int i = 0; songContents != null && i < songContents.Length; i++)
        {
            SongInfoCore songInfoCore = SongInfoCore.Create(songContents[i].Split('\n'), isGuest);
            if (songInfoCore != null)
            {
                if (songInfoCore.hardMode == "easy")
                {
                    songInfoCoreEasyList.Add(songInfoCore);
                }
                else if (songInfoCore.hardMode == "hard")
                {
                    songInfoCoreHardList.Add(songInfoCore);
                }
                else if (songInfoCore.hardMode == "in")
                {
                    songInfoCoreInList.Add(songInfoCore);
                }
                if (updateAssetBundleScript != null)
                {
                    songInfoCore.NeedUpdateAssetBundle = updateAssetBundleScript.SongNeedUpdateAssert(songInfoCore.bmsCoreName);
                }
                if (list.Contains(songInfoCore.SongId.ToString()))
                {
                    songInfoCore.newSongTag = true;
                }
            }
        }
        // Easy and hard entries at the same index are treated as one song. If either needs a
        // download, both are flagged and moved to the end of their lists, keeping their relative
        // order, and i-- re-checks the entry that slid into slot i. Example: easy [A,B,C] with B
        // needing a download becomes [A,C,B].
        List<SongInfoCore> easyDownLoadList = new List<SongInfoCore>();
        List<SongInfoCore> hardDownLoadList = new List<SongInfoCore>();
        for (int i = 0; i < songInfoCoreHardList.Count; i++)
        {
            if (songInfoCoreEasyList[i].NeedDownloadAssetBundle || songInfoCoreHardList[i].NeedDownloadAssetBundle)
            {
                songInfoCoreEasyList[i].NeedDownloadAssetBundle = true;
                easyDownLoadList.Add(songInfoCoreEasyList[i]);
                songInfoCoreEasyList.RemoveAt(i);
                songInfoCoreHardList[i].NeedDownloadAssetBundle = true;
                hardDownLoadList.Add(songInfoCoreHardList[i]);
                songInfoCoreHardList.RemoveAt(i);
                i--;
            }
        }
        songInfoCoreEasyList.AddRange(easyDownLoadList);
        songInfoCoreHardList.AddRange(hardDownLoadList);


        // An empty list or an empty difficulty logs an error and loads scene 0. The return leaves
        // songInfoCoreList and the packages unset, because everything after this depends on both
        // lists being non-empty.
        if (string.IsNullOrEmpty(songListContent) || songContents == null || songInfoCoreEasyList.Count <= 0 || songInfoCoreHardList.Count <= 0)
        {
            Debug.LogError("miss content error");
            SceneManager.LoadScene(0);
            return;
        }

        // IsHard holds 0 for easy, 1 for hard and 2 for a hard "in" song (see SelectCurrentSong).
        // Any value above 0 opens the hard list. The button that is shown is the one for the other
        // difficulty.
        isHard = PlayerPrefs.GetInt("IsHard", 0) > 0;
        easyModeButton.gameObject.SetActive(isHard);
        hardModeButton.gameObject.SetActive(!isHard);
        songInfoCoreList = isHard ? songInfoCoreHardList : songInfoCoreEasyList;

        // The saved index is wrapped into range by GetSongIndex and defaults to 2.
        int defaultIndex = 2;
        songIndex = GetSongIndex(PlayerPrefs.GetInt("SongIndex", defaultIndex));

        // Preloads the backgrounds at offsets 0, 1, -1, 2, 3 and -2 from songIndex, the same
        // window the packages cover.
        for (int i = 0; i < songBgLoadSeq.Length; i++)
        {
            GetSongInfoCoreByIndex(songIndex + songBgLoadSeq[i]).LoadSongBg();
        }

        // Creates six packages per difficulty for offsets -2 to +3, so list position 2 always
        // holds the current song, which ChangeDifficultly relies on. Example: with songIndex 5 the
        // packages get indices 3 through 8. Only the set for the active difficulty is active.
        for (int i = 0; i < songBgLoadSeq.Length; i++)
        {
            SongInfoPackageScript songInfoPackageScript = Instantiate(SongInfoPackagePrefab).GetComponent<SongInfoPackageScript>();
            songInfoPackageScript.gameObject.SetActive(isHard);
            songInfoPackageScript.Reset(songInfoCoreHardList[GetSongIndex(songIndex + (i - 2))]);
            songInfoPackageScript.SetIndex(songIndex + (i - 2), true);
            songInfoPackageScript.selectedBgScale = scale;
            songInfoPackageHardList.Add(songInfoPackageScript);

            songInfoPackageScript = Instantiate(SongInfoPackagePrefab).GetComponent<SongInfoPackageScript>();
            songInfoPackageScript.gameObject.SetActive(!isHard);
            songInfoPackageScript.Reset(songInfoCoreEasyList[GetSongIndex(songIndex + (i - 2))]);
            songInfoPackageScript.SetIndex(songIndex + (i - 2), false);
            songInfoPackageScript.selectedBgScale = scale;
            songInfoPackageEasyList.Add(songInfoPackageScript);
        }
        // The scene prefab is deactivated after cloning so the template itself is not shown.
        SongInfoPackagePrefab.SetActive(false);

        songInfoPackageList = isHard ? songInfoPackageHardList : songInfoPackageEasyList;

        // The current background is loaded synchronously so the first frame already shows it.
        // selectSongInfo is still null here, so MoveAsideSong passes its sameness check and
        // focuses the current package.
        background.sprite = GetSongInfoCoreByIndex(songIndex).LoadSongBgImmediately();
        MoveAsideSong();
    }

    /// <summary>
    /// Runs after Awake and hands the "in" list to inModeScript. Marker objects left by earlier
    /// scenes, ComeFromSplash and BackFromSettlement, pick the entry animation. Each is destroyed
    /// once it is read, so it triggers only once.
    /// </summary>
    void Start()
    {
        inModeScript.songInfoCoreInList = songInfoCoreInList;
        GameObject comeFromSplash = GameObject.Find("ComeFromSplash");
        moveSongScript.ButtonCanUsing = true;
        if (comeFromSplash != null)
        {
            Destroy(comeFromSplash);
            Debug.Log("come from Splash");
            moveSongScript.gesturesObject.SetActive(false);
            moveSongScript.ButtonCanUsing = false;

            // Both coroutines last 1.5 s, so input stays locked until the overlay has finished
            // fading.
            StartCoroutine(EnteringSelectSong(1.5f));
            StartCoroutine(WaitingToChoose(1.5f));
        }
        else
        {
            enterBlackRenderer.sortingLayerID = 0;
        }

        GameObject backFromSettlement = GameObject.Find("BackFromSettlement");
        if (backFromSettlement != null)
        {
            Debug.Log("back from Settlement");
            Destroy(backFromSettlement);
            // A saved value of 2 means the last song played was an "in" song, so inModeScript
            // handles the return. Any other value replays the selection in reverse.
            if(PlayerPrefs.GetInt("IsHard", 0) == 2)
            {
                inModeScript.InModeEnter(true);
            }
            else
            {
                BackFromSettlement();
            }
        }
    }

    /// <summary>
    /// Fades the overlay from opaque white to transparent over time and then moves it to layer 0.
    /// It waits for the end of one frame first. Example: with time 1.5, after 0.75 s the alpha is
    /// 0.5.
    /// </summary>
    IEnumerator EnteringSelectSong(float time)
    {
        enterBlackRenderer.color = Color.white;
        yield return new WaitForEndOfFrame();
        float moveShift = 0;
        while (moveShift < time)
        {
            float progress = moveShift / time;
            enterBlackRenderer.color = new Color(1, 1, 1, 1 - progress);
            yield return 0;
            moveShift += Time.deltaTime;
        }
        enterBlackRenderer.sortingLayerID = 0;
        enterBlackRenderer.color = Color.clear;
    }

    void Update()
    {

    }

    /// <summary>
    /// Busy flag set by WaitingToChoose and JumpToNextStyle. ChangeDifficultly and
    /// Input_JumpToNextStyle refuse to run while it is true.
    /// </summary>
    internal bool Moving
    {
        get;
        set;
    }
    /// <summary>
    /// Unfocuses the current package and fades out the preview and both backgrounds. Clearing
    /// selectSongInfo lets the next MoveAsideSong refocus even when it lands on the same package.
    /// </summary>
    internal void MoveSongStart()
    {
        if (!difficultButtonBreatheScript.enabled)
        {
            return;
        }
        selectSongInfo = null;
        GetSongInfoPackageByIndex(songIndex).OutFocus();
        songPreviewScript.ChangeSongPreview(0.5f);
        inModeScript.InModeEndPrepare();

        // Stops every coroutine on this component, such as an unfinished ChangingSongBg, so only
        // the dim writes the background renderers.
        StopAllCoroutines();
        StartCoroutine(DimingSongBg(0.4f));
    }
    /// <summary>
    /// Fades both background renderers linearly to transparent over time, then clears their
    /// sprites.
    /// </summary>
    IEnumerator DimingSongBg(float time)
    {
        float bgAlpha = background.color.a;
        float bgInvAlpha = background.color.a;
        float moveShift = 0;
        while (moveShift < time)
        {
            float progress = moveShift / time;
            background.color = new Color(1, 1, 1, bgAlpha * (1 - progress));
            backgroundInv.color = new Color(1, 1, 1, bgInvAlpha * (1 - progress));
            yield return 0;
            moveShift += Time.deltaTime;
        }
        background.color = Color.clear;
        background.sprite = null;
        backgroundInv.color = Color.clear;
        backgroundInv.sprite = null;
    }

    /// <summary>
    /// Shifts songIndex by moveOffset without wrapping it, then rotates the package window and
    /// reassigns the package that wraps around. Example: songIndex 5 with window 3..8 and offset +1
    /// gives songIndex 6, and the front package becomes 9 and moves to the end (4..9). With offset
    /// -1, songIndex becomes 4 and the last package becomes 2 and moves to the front (2..7).
    /// </summary>
    internal void MoveBySong(int moveOffset)
    {
        if (!difficultButtonBreatheScript.enabled)
        {
            return;
        }
        songIndex += moveOffset;
        songPreviewScript.PlaySwitchSoundWithDim();
        if (moveOffset < 0)
        {
            songPreviewScript.PlaySelectMusicLeft();
            for (int i = 0; i < -moveOffset; i++)
            {
                int last = songInfoPackageList.Count - 1;
                songInfoPackageList[last].Reset(GetSongInfoCoreByIndex(songIndex - 2));
                songInfoPackageList[last].SetIndex(songIndex - 2, isHard);
                SongInfoPackageScript songInfoPackageScript = songInfoPackageList[last];
                songInfoPackageList.RemoveAt(last);
                songInfoPackageList.Insert(0, songInfoPackageScript);
            }
        }
        else if (moveOffset > 0)
        {
            songPreviewScript.PlaySelectMusicRight();
            for (int i = 0; i < moveOffset; i++)
            {
                songInfoPackageList[0].Reset(GetSongInfoCoreByIndex(songIndex + 3));
                songInfoPackageList[0].SetIndex(songIndex + 3, isHard);
                SongInfoPackageScript songInfoPackageScript = songInfoPackageList[0];
                songInfoPackageList.RemoveAt(0);
                songInfoPackageList.Add(songInfoPackageScript);
            }
        }
    }

    /// <summary>
    /// The focused or selected package. It is null after MoveSongStart, and the selection, back and
    /// start paths dereference it.
    /// </summary>
    SongInfoPackageScript selectSongInfo;
    /// <summary>
    /// Does nothing while the gate is closed or the current package is already focused. Otherwise
    /// it focuses the package, switches the preview, prepares "in" mode when the song uses it, and
    /// starts the background crossfade.
    /// </summary>
    internal void MoveAsideSong()
    {
        if (!difficultButtonBreatheScript.enabled || selectSongInfo == GetSongInfoPackageByIndex(songIndex))
        {
            return;
        }

        selectSongInfo = GetSongInfoPackageByIndex(songIndex);
        selectSongInfo.InFocus();
        songPreviewScript.ChangeSongPreview(0.4f, GetSongInfoCoreByIndex(songIndex).songPreviewPath);
        songPreviewScript.PlayPreview(0.5f);

        if (selectSongInfo.songInfoCore.InMode)
        {
            inModeScript.InModePrepare();
        }
        StopAllCoroutines();
        StartCoroutine(ChangingSongBg(0.5f));
    }
    /// <summary>
    /// Fades the old background out and the new one in through backgroundInv. The steady state it
    /// ends in is background at alpha 0.5 with the new sprite and backgroundInv transparent with no
    /// sprite.
    /// </summary>
    private IEnumerator ChangingSongBg(float time)
    {
        // If an earlier crossfade was cut off while backgroundInv was visible, its sprite and
        // colour move to background first, so the fade-out starts from what is on screen.
        if(backgroundInv.color.a > 0)
        {
            background.sprite = backgroundInv.sprite;
            background.color = backgroundInv.color;
        }

        float bgAlpha = background.color.a;
        backgroundInv.color = Color.clear;
        // A visible background splits the time in half between fading out and fading in. Example:
        // with 0.5 and a visible background, 0.25 s out and 0.25 s in.
        if (bgAlpha > 0)
        {
            time /= 2;
        }

        float moveShift = 0;
        while (bgAlpha > 0 && moveShift < time)
        {
            float progress = moveShift / time;
            background.color = new Color(1, 1, 1, bgAlpha * (1 - progress));
            yield return 0;
            moveShift += Time.deltaTime;
        }

        backgroundInv.sprite = GetSongInfoCoreByIndex(songIndex).LoadSongBg();
        moveShift = 0;
        while (moveShift < time)
        {
            float progress = moveShift / time;
            // LoadSongBg can return null at first, so it is retried every frame until a sprite
            // arrives.
            if (backgroundInv.sprite == null)
            {
                backgroundInv.sprite = GetSongInfoCoreByIndex(songIndex).LoadSongBg();
            }
            backgroundInv.color = new Color(1, 1, 1, Mathf.Lerp(0, 0.5f, progress));
            yield return 0;
            moveShift += Time.deltaTime;
        }
        background.sprite = GetSongInfoCoreByIndex(songIndex).LoadSongBgImmediately();
        background.color = new Color(1, 1, 1, 0.5f);
        backgroundInv.sprite = null;
        backgroundInv.color = new Color(1, 1, 1, 0);
    }

    /// <summary>
    /// Matches the unwrapped index stored by SetIndex. When no package matches, it returns the
    /// first one, so callers never get null but can get a package for a different song.
    /// </summary>
    internal SongInfoPackageScript GetSongInfoPackageByIndex (int index)
    {
        for (int i = 0; i < songInfoPackageList.Count; ++i)
        {
            if (songInfoPackageList[i].Index == index)
            {
                return songInfoPackageList[i];
            }
        }
        return songInfoPackageList[0];
    }
    internal SongInfoCore GetSongInfoCoreByIndex(int index)
    {
        return songInfoCoreList[GetSongIndex(index)];
    }
    /// <summary>
    /// C# % keeps the sign of the dividend, so negative results get one count added. Example with
    /// 10 songs: -3 becomes 7 and 23 becomes 3. The Awake guard ensures the list is not empty
    /// before the first call.
    /// </summary>
    int GetSongIndex(int index)
    {
        index = index % songInfoCoreList.Count;
        index += index < 0 ? songInfoCoreList.Count : 0;
        return index;
    }
    /// <summary>
    /// All product "00" songs share one sign whatever their scene, so JumpToNextStyle treats them
    /// as one group.
    /// </summary>
    internal string GetSongSceneNameSign(int index)
    {
        SongInfoCore songInfoCore = GetSongInfoCoreByIndex(index);
        if(songInfoCore.ProductId == "00")
        {
            return "NextAndShop";
        }
        return songInfoCore.playingSceneName;
    }

    /// <summary>
    /// Saved as SongIndex when leaving for the shop, the download scene or logout, so the next
    /// visit starts at song 0.
    /// </summary>
    const int shopSongIndex = 0;
    /// <summary>
    /// Unwrapped position. It can go below zero or past the count and is wrapped only when a song
    /// is looked up.
    /// </summary>
    public int songIndex;
    public bool isHard = false;
    List<SongInfoCore> songInfoCoreList;
    List<SongInfoCore> songInfoCoreEasyList = new List<SongInfoCore>();
    List<SongInfoCore> songInfoCoreHardList = new List<SongInfoCore>();
    List<SongInfoCore> songInfoCoreInList = new List<SongInfoCore>();
    public GameObject SongInfoPackagePrefab;
    /// <summary>
    /// Offsets that are preloaded. Its length also fixes the number of packages per difficulty at
    /// six.
    /// </summary>
    int[] songBgLoadSeq = new int[] { 0, 1, -1, 2, 3, -2 };
    /// <summary>
    /// Always refers to the easy or the hard package list, not a copy, so MoveBySong reorders the
    /// active list in place.
    /// </summary>
    internal List<SongInfoPackageScript> songInfoPackageList = new List<SongInfoPackageScript>();
    List<SongInfoPackageScript> songInfoPackageEasyList = new List<SongInfoPackageScript>();
    List<SongInfoPackageScript> songInfoPackageHardList = new List<SongInfoPackageScript>();

    /// <summary>
    /// A news entry whose URL is not "STAGE" only stores the song name and opens the URL, and the
    /// screen stays as it is. Every other song locks input, plays the selection animation, saves
    /// the difficulty and index, and then branches. The checks run in this order: shop scene
    /// prefix, news, needs download, needs update, product "00", then all others.
    /// </summary>
    public void SelectCurrentSong()
    {
        if (selectSongInfo.songInfoCore.playingSceneName == "NewsScene" && selectSongInfo.songInfoCore.newsUrl != "STAGE") {
            PlayerPrefs.SetString("SelectSongName", selectSongInfo.songInfoCore.bmsCoreName);
            Application.OpenURL(selectSongInfo.songInfoCore.newsUrl);
            return;
        }

        songPreviewScript.PlaySelectSelect();
        songPreviewScript.PlaySliedeOfDecid();
        songPreviewScript.PreviewVolumeLittle();
        moveSongScript.ButtonCanUsing = false;
        selectSongInfo = GetSongInfoPackageByIndex(songIndex);
        selectSongInfo.Selected(2f);
        GetSongInfoPackageByIndex(songIndex - 1).FadeOut(0.5f);
        easyModeButton2.enabled = false;
        hardModeButton2.enabled = false;
        moveSongScript.gesturesObject.SetActive(false);

        // Easy always saves 0. Hard saves 1, or 2 when the song's hardMode is "in".
        PlayerPrefs.SetInt("IsHard", isHard ? (selectSongInfo.songInfoCore.hardMode == "in" ? 2 : 1) : 0);
        PlayerPrefs.SetInt("SongIndex", songIndex);
        // Stops the running coroutines before the branches below start theirs, so those coroutines
        // and the dimming survive.
        StopAllCoroutines();

        if (selectSongInfo.songInfoCore.playingSceneName.StartsWith("ShopScene"))
        {
            PlayerPrefs.SetInt("SongIndex", shopSongIndex);
            eventSystem.enabled = false;
            StartCoroutine(EnteringStore(2));
        }
        else if (selectSongInfo.songInfoCore.playingSceneName == "NewsScene")
        {
            if (selectSongInfo.songInfoCore.newsUrl == "STAGE")
            {
                PlayerPrefs.SetString("SelectSongName", selectSongInfo.songInfoCore.bmsCoreName);
                EnterShopButton3();
            }
        }
        else if (selectSongInfo.songInfoCore.NeedDownloadAssetBundle)
        {
            // A needed download resets the saved index to the shop index. A needed update keeps
            // the song's index.
            PlayerPrefs.SetInt("SongIndex", shopSongIndex);
            StartCoroutine(EnteringDownloadAssertBundleScene(0.6f));
        }
        else if (selectSongInfo.songInfoCore.NeedUpdateAssetBundle)
        {
            StartCoroutine(EnteringDownloadAssertBundleScene(0.6f));
        }
        else if (selectSongInfo.songInfoCore.ProductId == "00")
        {
            // Unpurchased "00" songs go to the shop instead of the speed UI, and the speed UI's
            // event system is turned off.
            if(UserMemory.HasPurchaseId("00", true)){
                selectSpeedScript.EnterSpeedUI(selectSongInfo.songInfoCore, 0.5f);
            }
            else
            {
                EnterShopButton2();
                selectSpeedScript.eventSystemUI.enabled = false;
            }
        }
        else
        {
            selectSpeedScript.EnterSpeedUI(selectSongInfo.songInfoCore, 0.5f);
        }
        if (selectSongInfo.songInfoCore.hardMode == "in")
        {
            inModeScript.InModeSelectCurrentSong();
        }

        StartCoroutine(DimingDefficultButton(0.5f));
    }
    /// <summary>
    /// Disables the breathe script first, which also closes the movement gates. It then fades the
    /// HUD images and breathe images out while the overlay darkens to alpha 0.4. At the end the
    /// images are hidden and SelectingSong and ButtonCanUsing are set, so back and start input
    /// works again.
    /// </summary>
    IEnumerator DimingDefficultButton(float selectingTime)
    {
        if (selectSongInfo.songInfoCore.InMode)
        {
            inModeScript.InModeEndPrepare();
        }
        difficultButtonBreatheScript.enabled = false;
        shopEnterButton.enabled = false;
        accountExitButton.enabled = false;
        float selectShift = 0;
        while (selectShift < selectingTime)
        {
            float progress = selectShift / selectingTime;
            enterBlackRenderer.color = new Color(1, 1, 1, 0.4f * progress);
            shopEnterImage.color = new Color(1, 1, 1, 1 - progress);
            accountExitImage.color = new Color(1, 1, 1, 1 - progress);
            shopTipImage.color = new Color(1, 1, 1, 1 - progress);
            leftArrowButton.image.color = new Color(1, 1, 1, 1 - progress);
            rightArrowButton.image.color = new Color(1, 1, 1, 1 - progress);
            leftJumpButton.image.color = new Color(1, 1, 1, 1 - progress);
            rightJumpButton.image.color = new Color(1, 1, 1, 1 - progress);
            for (int i = 0; i < difficultButtonBreatheScript.images.Length; i++)
            {
                difficultButtonBreatheScript.images[i].color = new Color(1, 1, 1, difficultButtonBreatheScript.CurrentAlpha * (1 - progress));
            }
            yield return 0;
            selectShift += Time.deltaTime;
        }
        enterBlackRenderer.color = new Color(1, 1, 1, 0.4f);
        shopEnterImage.enabled = false;
        accountExitImage.enabled = false;
        shopTipImage.enabled = false;
        leftArrowButton.gameObject.SetActive(false);
        rightArrowButton.gameObject.SetActive(false);
        leftArrowButton.image.enabled = false;
        rightArrowButton.image.enabled = false;
        leftJumpButton.image.enabled = false;
        rightJumpButton.image.enabled = false;
        moveSongScript.SelectingSong = true;
        moveSongScript.ButtonCanUsing = true;
        for (int i = 0; i < difficultButtonBreatheScript.images.Length; i++)
        {
            difficultButtonBreatheScript.images[i].color = Color.clear;
        }
    }

    /// <summary>
    /// Keeps the selected package alive across the scene load, spends at least time seconds in
    /// WaitingSave, then unloads the preview and loads ShopScene one frame later.
    /// </summary>
    IEnumerator EnteringStore(float time)
    {
        enterBlackRenderer.enabled = false;
        songPreviewScript.PreviewVolumeOver();
        DontDestroyOnLoad(selectSongInfo.gameObject);
        yield return StartCoroutine(WaitingSave(time));
        songPreviewScript.UnloadSongPreview();
        yield return null;
        SceneManager.LoadScene("ShopScene");
    }

    /// <summary>
    /// The three checks run in sequence, and each reads isHard as the earlier calls left it. A
    /// press that matches the current difficulty does not toggle. Pressing up while in hard mode on
    /// an "in" song enters "in" mode.
    /// </summary>
    public void ChangeDifficultlyByButton(bool buttonUp)
    {
        if (!isHard && buttonUp)
        { // __________|--------
            ChangeDifficultly();
        }
        if (isHard && !buttonUp)
        { // --------|__________
            ChangeDifficultly();
        }
        if (isHard && buttonUp && GetSongInfoCoreByIndex(songIndex).InMode)
        { // --_-------_
            inModeScript.InModeEnter(false);
        }
    }

    /// <summary>
    /// Refused while Moving. It fades out the current packages, flips to the other list pair,
    /// preloads the backgrounds, and reassigns all six packages to offsets -2 to +3 of the same
    /// songIndex. The centre package at position 2 shows its info at once. WaitingToChoose sets
    /// Moving immediately, which blocks a second call for one second.
    /// </summary>
    public void ChangeDifficultly()
    {
        if (Moving)
        {
            Debug.Log("moving busy");
            return;
        }
        moveSongScript.ButtonCanUsing = false;
        songPreviewScript.PlaySwitchDifficultly();
        // The preview changes here only when the focused package's info panel is hidden.
        // ChangingDifficultly changes the preview again later in every case.
        if (!GetSongInfoPackageByIndex(songIndex).infoPanelCanvas.enabled)
        {
            songPreviewScript.ChangeSongPreview(0.3f, GetSongInfoCoreByIndex(songIndex).songPreviewPath);
            songPreviewScript.PlayPreview(1f);
        }
        for (int i = 0; i < songInfoPackageList.Count; i++)
        {
            songInfoPackageList[i].FadeOut(0.5f);
        }
        isHard = !isHard;
        songInfoCoreList = isHard ? songInfoCoreHardList : songInfoCoreEasyList;
        songInfoPackageList = isHard ? songInfoPackageHardList : songInfoPackageEasyList;
        for (int i = 0; i < songBgLoadSeq.Length; i++)
        {
            GetSongInfoCoreByIndex(songIndex + songBgLoadSeq[i]).LoadSongBg();
        }
        for (int i = 0; i < songInfoPackageList.Count; i++)
        {
            songInfoPackageList[i].Reset(GetSongInfoCoreByIndex(songIndex + (i - 2)));
            songInfoPackageList[i].SetIndex(songIndex + (i - 2), isHard);
            songInfoPackageList[i].FadeIn(0.1f);
        }
        songInfoPackageList[2].ShowSongInfoImmediately();

        if (GetSongInfoCoreByIndex(songIndex).InMode)
        {
            inModeScript.InModePrepare();
        }
        else
        {
            inModeScript.InModeEndPrepare();
        }
        moveSongScript.ChangeDifficultly();

        StopAllCoroutines();
        StartCoroutine(ChangingDifficultly(1f));
        StartCoroutine(ChangingSongBg(1f));
        StartCoroutine(WaitingToChoose(1f));
    }

    /// <summary>
    /// Grows the old button from scale 2 to 4 while fading the breathe images over 0.26 s, then
    /// swaps the buttons. It waits moveTime minus 0.62 and fades the images back in over 0.26 s.
    /// With moveTime 1 that is 0.26 + 0.38 + 0.26, plus 0.1 before the breathe script restarts,
    /// about 1 s in total, matching WaitingToChoose(1).
    /// </summary>
    IEnumerator ChangingDifficultly(float moveTime)
    {
        difficultButtonBreatheScript.enabled = false;
        easyModeButton2.enabled = false;
        hardModeButton2.enabled = false;
        float time = 0.26f;

        // isHard has already been flipped, so this picks the button that was visible before the
        // switch, the one being hidden.
        Image difficultButtonImage = isHard ? hardModeButton.image : easyModeButton.image;
        float selectShift = 0;
        while (selectShift < time)
        {
            float progress = selectShift / time;
            difficultButtonImage.transform.localScale = new Vector3(2 * (1 + progress), 2 * (1 + progress), 1);
            for (int i = 0; i < difficultButtonBreatheScript.images.Length; i++)
            {
                difficultButtonBreatheScript.images[i].color = new Color(1, 1, 1, difficultButtonBreatheScript.CurrentAlpha * (1 - progress));
            }
            yield return 0;
            selectShift += Time.deltaTime;
        }
        easyModeButton.gameObject.SetActive(isHard);
        hardModeButton.gameObject.SetActive(!isHard);
        difficultButtonImage.transform.localScale = new Vector3(2, 2, 1);
        for (int i = 0; i < difficultButtonBreatheScript.images.Length; i++)
        {
            difficultButtonBreatheScript.images[i].color = Color.clear;
        }


        yield return new WaitForSeconds(moveTime - 2 * time - 0.1f);
        songPreviewScript.ChangeSongPreview(0.2f, GetSongInfoCoreByIndex(songIndex).songPreviewPath);
        songPreviewScript.PlayPreview(0.3f);
        float moveShift = 0;
        while (moveShift < time)
        {
            float progress = moveShift / time;
            for (int i = 0; i < difficultButtonBreatheScript.images.Length; i++)
            {
                difficultButtonBreatheScript.images[i].color = new Color(1, 1, 1, difficultButtonBreatheScript.CurrentAlpha * (progress));
            }
            yield return 0;
            moveShift += Time.deltaTime;
        }
        easyModeButton2.enabled = true;
        hardModeButton2.enabled = true;
        for (int i = 0; i < difficultButtonBreatheScript.images.Length; i++)
        {
            difficultButtonBreatheScript.images[i].color = new Color(1, 1, 1, difficultButtonBreatheScript.CurrentAlpha);
        }
        yield return new WaitForSeconds(0.1f);
        difficultButtonBreatheScript.enabled = true;
    }

    /// <summary>
    /// Saves the difficulty as 0 or 1 and the shop index, disables every button, the event system
    /// and the gestures, and turns off the breathe gate. It then puts the shop background on the
    /// overlay at the front layer and fades it in.
    /// </summary>
    public void EnterShopButton2() {
        songPreviewScript.PlaySelectSelect();
        songPreviewScript.PlaySliedeOfDecid();
        songPreviewScript.PreviewVolumeOver();

        PlayerPrefs.SetInt("IsHard", isHard ? 1 : 0);
        PlayerPrefs.SetInt("SongIndex", shopSongIndex);
        for (int i = 0; i < selectSongButtons.Length; i++)
        {
            selectSongButtons[i].enabled = false;
        }
        eventSystem.enabled = false;
        moveSongScript.gesturesObject.SetActive(false);
        moveSongScript.ButtonCanUsing = false;

        difficultButtonBreatheScript.enabled = false;
        selectSongInfo = GetSongInfoPackageByIndex(songIndex);
        // The Resources sprite is the default. A bundle in persistent data replaces it when one is
        // found.
        enterBlackRenderer.sprite = Resources.Load<Sprite>("SongBg/songBg_shop");
        AssetBundle assetBundle = AssetBundleManager.GetAssetBundleAtPath(Application.persistentDataPath + "/SongBg/songBg_shop.assetbundle");
        if (assetBundle != null)
        {
            enterBlackRenderer.sprite = assetBundle.mainAsset as Sprite;
        }
        enterBlackRenderer.sortingLayerID = frontLayerID;

        // Example: a package background scale of (100, 100, 1) with selectedBgScale.x 1.805 gives
        // (1.805, 1.805, 0.01805).
        enterBlackRenderer.transform.localScale = 0.01f * songInfoPackageList[0].bgTrans.localScale * selectSongInfo.selectedBgScale.x;

        StartCoroutine(EnteringStore2(1));
    }
    /// <summary>
    /// Fades the overlay to opaque over time, then saves, unloads the preview and loads ShopScene
    /// one frame later.
    /// </summary>
    IEnumerator EnteringStore2(float time)
    {
        float timeShift = 0;
        while (timeShift < time)
        {
            float progress = timeShift / time;
            enterBlackRenderer.color = new Color(1, 1, 1, progress);
            yield return 0;
            timeShift += Time.deltaTime;
        }
        enterBlackRenderer.color = Color.white;
        yield return StartCoroutine(WaitingSave(0));
        songPreviewScript.UnloadSongPreview();
        yield return null;
        SceneManager.LoadScene("ShopScene");
    }

    /// <summary>
    /// Goes to the shop, then preselects group 1 and an item chosen from the selected song's scene
    /// name. Scene names not listed leave shopArgItemIndex as it was. selectSongInfo here is the
    /// package EnterShopButton2 just looked up.
    /// </summary>
    public void EnterShopButton3()
    {
        EnterShopButton2();
        eventSystem.enabled = false;
        ShopController.shopArgGroupIndex = 1;
        switch (selectSongInfo.songInfoCore.playingSceneName) {
            case "UIG_PlayingScene":
                ShopController.shopArgItemIndex = 2;
                break;
            case "UIH_PlayingScene":
                ShopController.shopArgItemIndex = 1;
                break;
            case "UII_PlayingScene":
                ShopController.shopArgItemIndex = 0;
                break;
            case "NewsScene": // news
                ShopController.shopArgItemIndex = 6;
                break;
            case "UIJ_PlayingScene": // kizuna
                ShopController.shopArgItemIndex = 6;
                break;
        }
    }

    /// <summary>
    /// Fades the overlay in and the song's download icon out, while the download frame rises from
    /// its current alpha to 1. Example: start 0.4 at progress 0.5 gives 0.7. The frame sprite then
    /// replaces the package background before the download scene loads.
    /// </summary>
    IEnumerator EnteringDownloadAssertBundleScene(float time)
    {
        enterBlackRenderer.enabled = true;
        songPreviewScript.PreviewVolumeOver();
        float startAlpha = selectSongInfo.needDownloadFrameRenderer.color.a;
        float timeShift = 0;
        while (timeShift < time)
        {
            float progress = timeShift / time;
            enterBlackRenderer.color = new Color(1, 1, 1, progress);
            selectSongInfo.needDownloadRenderer.color = new Color(1, 1, 1, 1 - progress);
            selectSongInfo.needDownloadFrameRenderer.color = new Color(1, 1, 1, startAlpha + (1 - startAlpha) * progress);
            yield return 0;
            timeShift += Time.deltaTime;
        }
        enterBlackRenderer.color = Color.white;
        selectSongInfo.bgRenderer.sprite = selectSongInfo.needDownloadFrameRenderer.sprite;
        selectSongInfo.bgRenderer.transform.localScale = new Vector3(100000, 100000, 1);
        selectSongInfo.CleanToPlay();
        songPreviewScript.UnloadSongPreview();
        yield return StartCoroutine(WaitingSave(0));
        SceneManager.LoadScene("DownloadAssetBundleScene");
    }

    /// <summary>
    /// Undoes a selection. It restores the cached background at half alpha, fades the left
    /// neighbour back in, and closes the speed UI. For an unpurchased "00" song it closes the
    /// next-issue UI instead and resets the overlay. The HUD returns over 1 s and input unlocks
    /// after 1 s.
    /// </summary>
    public void BackToSelectSong()
    {
        background.sprite = GetSongInfoCoreByIndex(songIndex).bgSprite;
        background.color = new Color(1, 1, 1, 0.5f);
        songPreviewScript.PlaySwitchBack();
        songPreviewScript.PlaySliedeOfBack();
        songPreviewScript.PreviewVolumeNormal();
        selectSongInfo.DeSelected(2f);
        GetSongInfoPackageByIndex(songIndex - 1).FadeIn(1f);
        StopAllCoroutines();

        if (selectSongInfo.songInfoCore.ProductId == "00")
        {
            if(UserMemory.HasPurchaseId("00", true))
            {
                selectSpeedScript.ExitSpeedUI(0.5f, false);
            }
            else
            {
                selectSpeedScript.ExitNextIssusUI();
                enterBlackRenderer.color = Color.clear;
                enterBlackRenderer.enabled = true;
            }
        }
        else
        {
            selectSpeedScript.ExitSpeedUI(0.5f, false);
        }
        if (selectSongInfo.songInfoCore.hardMode == "in")
        {
            inModeScript.InModeSelectCurrentSongBack();
        }
        StartCoroutine(BackingWithUI(0.5f, 0.5f));
        StartCoroutine(WaitingToChoose(1f));
    }

    /// <summary>
    /// Hides the HUD images and fades the overlay from its current alpha to 0 over waitTime
    /// (skipped when waitTime is 0). It then fades the HUD and breathe images in over time.
    /// Re-enabling the breathe script at the end reopens the movement gates.
    /// </summary>
    IEnumerator BackingWithUI(float waitTime, float time)
    {
        if (selectSongInfo.songInfoCore.InMode)
        {
            inModeScript.InModePrepare();
        }
        shopEnterImage.enabled = false;
        accountExitImage.enabled = false;
        shopTipImage.enabled = false;
        leftArrowButton.image.enabled = false;
        rightArrowButton.image.enabled = false;
        leftJumpButton.image.enabled = false;
        rightJumpButton.image.enabled = false;

        float timeShift = 0;
        float alpha = enterBlackRenderer.color.a;
        while (timeShift < waitTime)
        {
            float progress = timeShift / waitTime;
            enterBlackRenderer.color = new Color(1, 1, 1, alpha * (1 - progress));
            yield return 0;
            timeShift += Time.deltaTime;
        }
        enterBlackRenderer.color = Color.clear;
        shopEnterImage.enabled = true;
        accountExitImage.enabled = true;
        shopTipImage.enabled = true;
        // The arrow objects come back only when moveSongScript does not block moving in "in" mode.
        // Their images are re-enabled either way.
        if (!moveSongScript.InModNoMove)
        {
            leftArrowButton.gameObject.SetActive(true);
            rightArrowButton.gameObject.SetActive(true);
        }
        leftArrowButton.image.enabled = true;
        rightArrowButton.image.enabled = true;
        leftJumpButton.image.enabled = true;
        rightJumpButton.image.enabled = true;
        timeShift = 0;
        while (timeShift < time)
        {
            float progress = timeShift / time;
            shopEnterImage.color = new Color(1, 1, 1, progress);
            accountExitImage.color = new Color(1, 1, 1, progress);
            shopTipImage.color = new Color(1, 1, 1, progress);
            leftArrowButton.image.color = new Color(1, 1, 1, progress);
            rightArrowButton.image.color = new Color(1, 1, 1, progress);
            leftJumpButton.image.color = new Color(1, 1, 1, progress);
            rightJumpButton.image.color = new Color(1, 1, 1, progress);
            for (int i = 0; i < difficultButtonBreatheScript.images.Length; i++)
            {
                difficultButtonBreatheScript.images[i].color = new Color(1, 1, 1, 1 * (progress));
            }
            yield return 0;
            timeShift += Time.deltaTime;
        }
        shopEnterImage.color = Color.white;
        accountExitImage.color = Color.white;
        shopTipImage.color = Color.white;
        leftArrowButton.image.color = Color.white;
        rightArrowButton.image.color = Color.white;
        leftJumpButton.image.color = Color.white;
        rightJumpButton.image.color = Color.white;
        for (int i = 0; i < difficultButtonBreatheScript.images.Length; i++)
        {
            difficultButtonBreatheScript.images[i].color = Color.white;
        }
        difficultButtonBreatheScript.enabled = true;
        shopEnterButton.enabled = true;
        accountExitButton.enabled = true;
        // Re-enables only the second button for the other difficulty. The matching one stays as it
        // was left.
        Button difficultButton = isHard ? easyModeButton2 : hardModeButton2;
        difficultButton.enabled = true;
    }

    /// <summary>
    /// Starts with the selected package posed instantly and the HUD hidden, then plays the return.
    /// The HUD comes back after a 1.5 s overlay fade plus 0.5 s, the selection is undone after 1 s,
    /// and input unlocks after 2.1 s.
    /// </summary>
    public void BackFromSettlement()
    {
        enterBlackRenderer.color = Color.clear;
        easyButtonImage.color = Color.clear;
        hardButtonImage.color = Color.clear;
        leftJumpButtonImage.color = Color.clear;
        rightJumpButtonImage.color = Color.clear;
        moveSongScript.gesturesObject.SetActive(false);
        moveSongScript.ButtonCanUsing = false;
        difficultButtonBreatheScript.enabled = false;
        for (int i = 0; i < difficultButtonBreatheScript.images.Length; i++)
        {
            difficultButtonBreatheScript.images[i].color = Color.clear;
        }

        selectSongInfo = GetSongInfoPackageByIndex(songIndex);
        selectSongInfo.Selected(0);
        GetSongInfoPackageByIndex(songIndex - 1).FadeOut(0);

        StartCoroutine(BackingWithUI(1.5f, 0.5f));
        StartCoroutine(WaitingToChoose(2.1f));
        StartCoroutine(BackingFromSettlementWait());
    }
    IEnumerator BackingFromSettlementWait()
    {
        yield return new WaitForSeconds(1);
        GetSongInfoPackageByIndex(songIndex - 1).FadeIn(1f);
        selectSongInfo.DeSelected(2f);
    }

    /// <summary>
    /// Gated both by the breathe script and by Moving, then stops the other coroutines so only the
    /// jump animates.
    /// </summary>
    public void Input_JumpToNextStyle(bool isLeft)
    {
        if (!difficultButtonBreatheScript.enabled)
        {
            return;
        }
        if (Moving)
        {
            return;
        }
        StopAllCoroutines();
        StartCoroutine(JumpToNextStyle(isLeft));
    }

    /// <summary>
    /// Holds Moving for the whole jump. It covers the screen with the top UI overlay and steps
    /// songIndex one song at a time in the chosen direction until the scene sign changes. Example:
    /// signs A, A, B at indices 4, 5, 6 and a right jump from 4 lands on 6. It then rebuilds the
    /// window and reveals it again.
    /// </summary>
    IEnumerator JumpToNextStyle(bool isLeft)
    {
        Moving = true;
        moveSongScript.enabled = false;
        moveSongScript.gesturesObject.SetActive(false);
        songPreviewScript.ChangeSongPreview(0.2f);
        songPreviewScript.ChangePreviewVolume(0.2f, 0);
        StartCoroutine(DimingSongBg(0.2f));
        yield return StartCoroutine(Fade(0.3f, false));

        GetSongInfoPackageByIndex(songIndex).OutFocus();
        int songIndexTem = songIndex;
        string currentSceneName = GetSongSceneNameSign(songIndex);
        while (currentSceneName == GetSongSceneNameSign(songIndexTem))
        {
            songIndexTem += (isLeft ? -1 : 1);
        }
        moveSongScript.ResetStart(songIndexTem - songIndex);
        moveSongScript.enabled = true;
        songIndex = songIndexTem;
        for (int i = 0; i < songInfoPackageList.Count; i++)
        {
            songInfoPackageList[i].Reset(GetSongInfoCoreByIndex(songIndex + (i - 2)));
            songInfoPackageList[i].SetIndex(songIndex + (i - 2), isHard);
        }

        selectSongInfo = GetSongInfoPackageByIndex(songIndex);
        selectSongInfo.InFocus();
        songPreviewScript.ChangeSongPreview(0.4f, GetSongInfoCoreByIndex(songIndex).songPreviewPath);
        songPreviewScript.PlayPreview(0.5f);
        StartCoroutine(ChangingSongBg(0.5f));

        // Waits until every package has a background sprite, capped near 2 s of summed frame time.
        // The i-- keeps checking the same package while its sprite is null.
        float timePass = 0;
        for (int i = 0; i < songInfoPackageList.Count && timePass < 2; i++)
        {
            if (songInfoPackageList[i].bgRenderer.sprite == null)
            {
                i--;
            }
            timePass += Time.deltaTime;
            yield return null;
        }
        if (selectSongInfo.songInfoCore.InMode)
        {
            inModeScript.InModePrepare();
        }
        else
        {
            inModeScript.InModeEndPrepare();
        }
        // The HUD fade-in runs alongside the overlay reveal.
        StartCoroutine(BackingWithUI(0f, 0.2f));
        yield return StartCoroutine(Fade(0.2f, true));

        moveSongScript.gesturesObject.SetActive(true);
        Moving = false;
    }

    /// <summary>
    /// isFadeOut true takes the top overlay from alpha 1 to 0, revealing the screen. False takes it
    /// from 0 to 1. It ends on the exact value.
    /// </summary>
    IEnumerator Fade(float time, bool isFadeOut)
    {
        float moveShift = 0;
        while (moveShift < time)
        {
            float progress = moveShift / time;
            enterBlackTopUI.color = new Color(1, 1, 1, isFadeOut ? 1 - progress : progress);
            yield return 0;
            moveShift += Time.deltaTime;
        }
        enterBlackTopUI.color = new Color(1, 1, 1, isFadeOut ? 0 : 1);
    }

    /// <summary>
    /// Locks input and screen orientation (Awake passed false), tells inModeScript about "in"
    /// songs, then starts the transition to the play scene.
    /// </summary>
    public void StartSong()
    {
        songPreviewScript.PlaySwitchStart();
        songPreviewScript.PreviewVolumeOver();
        moveSongScript.ButtonCanUsing = false;
        CameraAdapter.FixScreenOrientation(true);
        if (selectSongInfo.songInfoCore.hardMode == "in")
        {
            inModeScript.StartSong();
        }
        StartCoroutine(StartingToPlay(0.4f));
    }

    /// <summary>
    /// Waits one frame, closes the speed UI, and fades the overlay from its current alpha to clear.
    /// It then spends at least 1 s in WaitingSave and loads the play scene chosen by
    /// AdvSettingScript.
    /// </summary>
    IEnumerator StartingToPlay(float time)
    {
        yield return null;
        selectSpeedScript.ExitSpeedUI(time, true);
        float moveShift = 0;
        float fadeAlpha = enterBlackRenderer.color.a;
        while (moveShift < time)
        {
            float progress = moveShift / time;
            enterBlackRenderer.color = new Color(1, 1, 1, fadeAlpha * (1 - progress));
            yield return 0;
            moveShift += Time.deltaTime;
        }
        enterBlackRenderer.color = Color.clear;
        selectSongInfo.CleanToPlay();
        yield return StartCoroutine(WaitingSave(1));
        SceneManager.LoadScene(AdvSettingScript.GetPlaySceneName(selectSongInfo.songInfoCore));
    }

    /// <summary>
    /// Frees memory before a scene load, and every caller shown loads a scene right after, because
    /// both song lists are empty when it finishes. Example: with leastTime 1 and the work taking
    /// 0.3 s of real time, it waits another 0.7 s.
    /// </summary>
    IEnumerator WaitingSave(float leastTime)
    {
        yield return 0;
        float startTime = Time.realtimeSinceStartup;
        songInfoCoreList.Remove(selectSongInfo.songInfoCore);
        // Merging hard into easy lets one loop unload backgrounds for both difficulties.
        songInfoCoreEasyList.AddRange(songInfoCoreHardList);
        for (int i = 0; i < songInfoCoreEasyList.Count; i++)
        {
            // A background is kept when it is the selected song's sprite or asset path, or the
            // sprite on the overlay, so the next scene's transition still shows it.
            if (songInfoCoreEasyList[i].bgSprite == selectSongInfo.songInfoCore.bgSprite || songInfoCoreEasyList[i].bgAssetPath == selectSongInfo.songInfoCore.bgAssetPath || songInfoCoreEasyList[i].bgSprite == enterBlackRenderer.sprite)
            {
                continue;
            }
            songInfoCoreEasyList[i].UnLoadSongBg();
        }
        songInfoCoreEasyList.Clear();
        songInfoCoreHardList.Clear();
        yield return Resources.UnloadUnusedAssets();
        // UserMemory is saved only when the speed setting changed.
        if (selectSpeedScript.UpdateSpeed)
        {
            UserMemory.Save();
        }
        float remanentTime = leastTime - (Time.realtimeSinceStartup - startTime);
        if (remanentTime > 0)
        {
            yield return new WaitForSeconds(remanentTime);
        }
        else
        {
            yield return null;
        }
    }

    /// <summary>
    /// Holds Moving and disables the shop and exit buttons for time seconds of scaled time, then
    /// unlocks movement, gestures and those buttons.
    /// </summary>
    IEnumerator WaitingToChoose(float time)
    {
        Moving = true;
        shopEnterButton.enabled = false;
        accountExitButton.enabled = false;
        yield return new WaitForSeconds(time);
        Moving = false;
        moveSongScript.SelectingSong = false;
        shopEnterButton.enabled = true;
        accountExitButton.enabled = true;
        moveSongScript.gesturesObject.SetActive(true);
        moveSongScript.ButtonCanUsing = true;
    }

    /// <summary>
    /// Opens a native Android dialog through the plugin. The callback is sent to the
    /// MsdkObjectScript object's name with "exitGame". The texts pass through MultilingualText.lt.
    /// </summary>
    public void AccountExit()
    {
        MusyncAndroidPluginScript.AndroidDialog(FindObjectOfType<MsdkObjectScript>().name, MultilingualText.lt("提示"), MultilingualText.lt("你要退出吗(..•˘_˘•..)?"), MultilingualText.lt("退出游戏"), "exitGame", true);
    }
    /// <summary>
    /// Saves state the same way as EnterShopButton2, locks all input and brings the overlay to the
    /// front layer. It loads no scene itself.
    /// </summary>
    internal void Logout()
    {
        songPreviewScript.PreviewVolumeOver();

        PlayerPrefs.SetInt("IsHard", isHard ? 1 : 0);
        PlayerPrefs.SetInt("SongIndex", shopSongIndex);
        for (int i = 0; i < selectSongButtons.Length; i++)
        {
            selectSongButtons[i].enabled = false;
        }
        moveSongScript.gesturesObject.SetActive(false);
        moveSongScript.ButtonCanUsing = false;

        difficultButtonBreatheScript.enabled = false;
        enterBlackRenderer.sortingLayerID = frontLayerID;
    }

    /// <summary>
    /// Fades the overlay to black over time, saves, unloads the preview and loads scene 0.
    /// </summary>
    IEnumerator ExitingAccount(float time)
    {
        float moveShift = 0;
        while (moveShift < time)
        {
            float progress = moveShift / time;
            enterBlackRenderer.color = new Color(0, 0, 0, progress);
            yield return 0;
            moveShift += Time.deltaTime;
        }
        enterBlackRenderer.color = Color.black;
        yield return StartCoroutine(WaitingSave(0));
        songPreviewScript.UnloadSongPreview();
        SceneManager.LoadScene(0);
    }

    private void OnApplicationQuit()
    {
        Debug.Log("OnApplicationQuit");
    }

    /// <summary>
    /// Static and passed to every SongInfoCore.Create call in Awake. It is forced to false in the
    /// Windows editor.
    /// </summary>
    internal static bool isGuest = false;
}
