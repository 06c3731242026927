/*
 * Builds the results screen after a play. Awake fits the camera and background to the screen ratio
 * and reads judgement totals from JudgeGrade. If a SongInfoPackageScript is found, it also reads
 * song details from it. It then tints and fills the sprite-digit displays, picks the rank sprite
 * and sound cue, and may schedule a prompt dialog. AdjustmentNumberGrade shifts and hides digit
 * sprites so rows of different widths line up. Again and BackToSelectSong rename the song object
 * as a signal for the next scene, then run BackingToNextScene, which fades visuals and audio
 * before loading.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;
using cn.sharesdk.unity3d;
using BMSLib;

public class SettlementController : MonoBehaviour {
	public ShareSDK ssdk;

	/// <summary>
	/// Null when no SongInfoPackageScript was found; Again and BackToSelectSong check it before
	/// renaming it.
	/// </summary>
	private SongInfoPackageScript songInfoPackageObject;
	private int songId;
	private string songName;
	private bool newRecordThis;
	//歌曲同步率
	private int syncNumber;
	//分数详情
	private int exNumber;
	private int exactNumber, greatNumber, rightNumber, missNumber;

	/// <summary>
	/// Reload target for Again when there is no song package; Awake replaces it with the package's
	/// playingSceneName.
	/// </summary>
	private string againSceneName = "SettlementScene";
	/// <summary>
	/// Shown only when no song package is found; otherwise Awake replaces it with MaxComboThis.
	/// </summary>
	private int combo = 2015;

	public SpriteRenderer bgRenderer;

	public CriAtomSource syncAudioSourceCri;

	/// <summary>
	/// Seconds; each prompt coroutine waits watchTime + 1 after Awake starts it.
	/// </summary>
	public float watchTime = 5;

	public SettlementLightController settlementLightController;
	public Animator animator;
	public Button backButton, againButton, shareButton;

	/// <summary>
	/// BackingToNextScene drives each image's alpha from 1 to 0 as a white tint.
	/// </summary>
	public Image[] uImages;

	/// <summary>
	/// Tinted with dyeColors[rankGrade], each renderer keeping its own alpha.
	/// </summary>
	public SpriteRenderer[] dyeRenderers;

	public SpriteRenderer rankGradeRenderer;
	/// <summary>
	/// Indexed by the same rank grade as dyeColors.
	/// </summary>
	public Sprite[] rankGradeSprites;

	//同步率精确至小数点后2位
	public SpriteRenderer[] syncRenderers;
	/// <summary>
	/// Mirrors syncRenderers and always receives the same digit sprite.
	/// </summary>
	public SpriteRenderer[] syncInvRenderers;
	/// <summary>
	/// AdjustmentNumberGrade uses index 5 of both arrays when the combo has five digits, so each
	/// needs six entries.
	/// </summary>
	public SpriteRenderer[] comboRenderers, comboInvRenderers;
	/// <summary>
	/// Digits fill slots 0 to 3; AdjustmentNumberGrade also moves slot 4 and shows slot 3, so the
	/// five judgement arrays need five entries.
	/// </summary>
	public SpriteRenderer[] exRenderers;
	public SpriteRenderer[] exactRenderers;
	public SpriteRenderer[] greatRenderers;
	public SpriteRenderer[] rightRenderers;
	public SpriteRenderer[] missRenderers;

	/// <summary>
	/// Digit sprites indexed by the values 0 to 9.
	/// </summary>
	public Sprite[] numberSprites;

	//引用背景变形等级龙标图
	public Transform lightUpTrans;
	/// <summary>
	/// Stays visible only for rank grade 0.
	/// </summary>
	public SpriteRenderer lightExRenderer;

	public SpriteRenderer hardModeRenderer;
	/// <summary>
	/// Index 0 is used when hardMode is none of "easy", "hard" or "in".
	/// </summary>
	public Sprite[] easyHardModeSprites;

	public SpriteRenderer newRecordRenderer;

	//初音小酒仙兑换码内容
	private string rewardMikuCode = "REWARD_CODE_PLACEHOLDER";

	/// <summary>
	/// Share builds this text and ShareCore reads it, so ShareCore sends whatever Share last built.
	/// </summary>
	private string shareContent = string.Empty;

	//毕业渐隐处理相关渲染器
	public SpriteRenderer[] toBackDimRenderers;

	void Awake () {
		// Only the 4:3 and 3:2 ratios also rescale the background and light; ratios not listed
		// keep the scene's camera settings.
		switch (CameraAdapter.GetRatioTypeWithRegular ()) {
		case CameraAdapter.ScreenRatioType.IPad_43:
			Camera.main.fieldOfView = 75.3f;
			bgRenderer.transform.localScale = new Vector3 (283.6f, 283.6f, 1);
			lightUpTrans.localScale = new Vector3 (142, 142, 1);
			break;
		case CameraAdapter.ScreenRatioType.IPhone4_32:
			Camera.main.fieldOfView = 68.8f;
			bgRenderer.transform.localScale = new Vector3 (251.4f, 251.4f, 1);
			lightUpTrans.localScale = new Vector3 (115, 115, 1);
			break;
		case CameraAdapter.ScreenRatioType.MIX_189:
			Camera.main.fieldOfView = 54.36f;
			break;
		case CameraAdapter.ScreenRatioType.IPhoneX_199:
			Camera.main.fieldOfView = 50.7f;
			break;
		}
			
		// With OBB packaging, the cue sheet is copied from streaming assets to persistentDataPath
		// and registered from that path.
		if (AssetBundleManager.UseObb ()) {
			string destPath = Application.persistentDataPath + "/SongAcb/settlementSoundEffect.acb";
			AssetBundleManager.CopyForObb (Application.streamingAssetsPath + "/settlementSoundEffect.acb", destPath);
			CriAtom.AddCueSheet ("settlementSoundEffect", destPath, string.Empty, null);
		}
			
		CameraAdapter.FixScreenOrientation (false);

		// Without a package, every judgement count and syncNumber stay 0 and combo stays 2015.
		songInfoPackageObject = FindObjectOfType<SongInfoPackageScript> ();
		if (songInfoPackageObject != null) {
			exNumber = JudgeGrade.TotalEx;
			exactNumber = JudgeGrade.TotalExact;
			greatNumber = JudgeGrade.TotalGreat;
			rightNumber = JudgeGrade.TotalRight;
			missNumber = JudgeGrade.TotalMiss;

			int hardModeId = 0;
			switch (songInfoPackageObject.songInfoCore.hardMode) {
			case "easy":
				hardModeId = 1;
				break;
			case "hard":
				hardModeId = 2;
				break;
			case "in":
				hardModeId = 3;
				break;
			}
			songId = songInfoPackageObject.songInfoCore.SongId;
			songName = songInfoPackageObject.songInfoCore.RealName;
			hardModeRenderer.sprite = easyHardModeSprites [hardModeId];
			syncNumber = songInfoPackageObject.songInfoCore.SyncNumberThis;
			combo = songInfoPackageObject.songInfoCore.MaxComboThis;
			newRecordThis = songInfoPackageObject.songInfoCore.NewRecordThis;	
			newRecordRenderer.gameObject.SetActive (newRecordThis);
			bgRenderer.sprite = songInfoPackageObject.songInfoCore.LoadSongBgImmediately ();

			againSceneName = songInfoPackageObject.songInfoCore.playingSceneName;
		} else {
			// The object survives scene loads, so the next scene can see the name.
			DontDestroyOnLoad (new GameObject ("BackFromSettlement"));
		}


		// Rank grade comes from the sync number and indexes both dyeColors and rankGradeSprites.
		int rankGrade = JudgeGrade.GetRankGrade (syncNumber);
		for (int i = 0; i < dyeRenderers.Length; i++) {
			Color tempNewColor = dyeColors [rankGrade];
			tempNewColor.a = dyeRenderers [i].color.a;
			dyeRenderers [i].color = tempNewColor;
		}

		for (int i = 0; i < 5; i++) {
			int temp = (int)((syncNumber / Mathf.Pow (10, 4 - i)) % 10);
			syncRenderers [i].sprite = numberSprites [temp];
			syncInvRenderers [i].sprite = numberSprites [temp];
		}
		rankGradeRenderer.sprite = rankGradeSprites [rankGrade];


		// Grade 0 gets the EX cue and keeps the EX light; every other grade hides the light.
		if (rankGrade == 0) {
			syncAudioSourceCri.cueName = "settlement_sound_SYNCEX";
		} else {
			syncAudioSourceCri.cueName = "settlement_sound_SYNC";
			lightExRenderer.gameObject.SetActive (false);
		}

		//统计游玩次数
		if (rankGrade < 4) {
			// Only grades below 4 add to the stored PlayTime counter.
			PlayerPrefs.SetInt ("PlayTime", PlayerPrefs.GetInt ("PlayTime", 0) + 1);
		}

		//播放音效
		syncAudioSourceCri.Play ();

		Debug.Log ("totalCombo = " + JudgeGrade.TotalCombo + "\tsynNumber = " + syncNumber + "\t\trank = " + rankGrade);

		//高评级时推荐试玩或邀请评价
		if (rankGrade < 2) {
			// Integer division drops the last two digits: songId 107612 gives group 1076.
			int songGroup = songId / 100;
			bool isTryORSong = songGroup == 1076 || songGroup == 1121 || songGroup == 1122 || songGroup == 1125 || songGroup == 1126 || songGroup == 1127;
			// Each prompt stores AppVersion only after it is shown, so it appears once per
			// version; the try prompt takes priority over the review prompt.
			if (isTryORSong && PlayerPrefs.GetInt ("WantToTryOR", 0) != UserMemory.AppVersion) {
				StartCoroutine (WaitToTryOR (watchTime + 1));
			} else if (PlayerPrefs.GetInt ("WantToReview", 0) != UserMemory.AppVersion) {
				StartCoroutine (WaitToReviewApp (watchTime + 1));
			}
		}
		// Changes only positions and visibility, so it can run before the digit sprites are set.
		AdjustmentNumberGrade ();

		//显示同步率数值
		for (int i = 0; i < 5; i++) {
			int unitValue = (int)Mathf.Pow (10, i);
			float add;

			add = (syncNumber / unitValue) % 10;
			syncRenderers [i].sprite = numberSprites [(int)add];
			syncInvRenderers [i].sprite = numberSprites [(int)add];

			add = (combo / unitValue) % 10;
			comboRenderers [i].sprite = numberSprites [(int)add];
			comboInvRenderers [i].sprite = numberSprites [(int)add];
		}
		//显示各判定等级数值
		for (int i = 0; i < 4; i++) {
			int unitValue = (int)Mathf.Pow (10, i);
			float add;

			add = (exNumber / unitValue) % 10;
			exRenderers [i].sprite = numberSprites [(int)add];

			add = (exactNumber / unitValue) % 10;
			exactRenderers [i].sprite = numberSprites [(int)add];

			add = (greatNumber / unitValue) % 10;
			greatRenderers [i].sprite = numberSprites [(int)add];

			add = (rightNumber / unitValue) % 10;
			rightRenderers [i].sprite = numberSprites [(int)add];

			add = (missNumber / unitValue) % 10;
			missRenderers [i].sprite = numberSprites [(int)add];
		}
	}
		

	// Use this for initialization
	void Start () {
		Debug.Log ("SettlementController\tStart");
		// Setting the "play" bool starts the results animation.
		animator.SetBool ("play", true);
	}
	
	// Update is called once per frame
	void Update () {
		//响应Andorid实体返回按键，仅在结算画面的主面板可用时生效
		if (backButton.enabled && Input.GetKeyDown(KeyCode.Escape))
		{
			BackToSelectSong();
		}
	}

	/// <summary>
	/// Waits, records AppVersion so Awake skips this prompt later, then opens a native dialog. It
	/// passes this object's name and the result strings "review" and "cancel", which DialogCallBack
	/// matches.
	/// </summary>
	IEnumerator WaitToReviewApp (float time)
	{
		yield return new WaitForSeconds (time);
		PlayerPrefs.SetInt ("WantToReview", UserMemory.AppVersion);
		Debug.Log ("ReviewApp\tWantToReview = " + PlayerPrefs.GetInt ("WantToReview", UserMemory.AppVersion));
		MusyncAndroidPluginScript.AndroidDialog (this.name, string.Empty, MultilingualText.lt ("喜欢就给个评价吧"), MultilingualText.lt ("确认评价"), "review", MultilingualText.lt("关闭"), "cancel");
	}
	/// <summary>
	/// Same pattern as WaitToReviewApp, with the result string "tryOverRapid".
	/// </summary>
	IEnumerator WaitToTryOR (float time)
	{
		yield return new WaitForSeconds (time);
		PlayerPrefs.SetInt ("WantToTryOR", UserMemory.AppVersion);
		Debug.Log ("WaitToTryOR\tWaitToTryOR = " + PlayerPrefs.GetInt ("WantToTryOR", UserMemory.AppVersion));
		MusyncAndroidPluginScript.AndroidDialog (this.name, string.Empty, MultilingualText.lt ("wantToTryOverRapid?"), MultilingualText.lt ("tryLook"), "tryOverRapid", MultilingualText.lt ("noTry"), "cancel");
	}

	/// <summary>
	/// Posts the device id as a form. On a reply with no error, it waits `time`, decrypts the
	/// response with a key from GetOpenIdKey, shows the code with a "copyToClipboard" action and
	/// stores it under RewardMikuCode. On an error, rewardMikuCode keeps its value.
	/// </summary>
	IEnumerator WaitToRewardMikuCode(float time){
		string url = "http://rewards.example:6669/musyncGrails/userProduct/rewardMikuCodeUni";
		WWWForm wwwForm = new WWWForm();
		string openId = string.Empty;
		wwwForm.AddField("openid", openId, System.Text.Encoding.UTF8);
		// The device id stored in PlayerPrefs is preferred, with SystemInfo.deviceUniqueIdentifier
		// as the default.
		wwwForm.AddField("deviceid", PlayerPrefs.GetString("deviceUniqueIdentifier", SystemInfo.deviceUniqueIdentifier), System.Text.Encoding.UTF8);
		WWW www = new WWW(url, wwwForm);
		yield return www;
		Debug.Log ("WaitToHatsuneMikuReward www " + www.text);

		if (string.IsNullOrEmpty (www.error)) {
			yield return new WaitForSeconds (time);
			//初音小酒仙兑换码
			rewardMikuCode = www.text;
			rewardMikuCode = EncryptTool.DESDecrypt (rewardMikuCode, EncryptTool.GetOpenIdKey (openId, PlayerPrefs.GetString("deviceUniqueIdentifier", SystemInfo.deviceUniqueIdentifier)));
			MusyncAndroidPluginScript.AndroidDialog (this.name, string.Empty, "你获得了小酒仙服装和头像兑换码OwO\n" + rewardMikuCode + "\n可在初音正版授权游戏《初音速》中\n兑换超萌小酒仙服装\n兑换码可在商店“活动”页面再次查看", "复制到剪贴板", "copyToClipboard", "关闭", string.Empty);
			PlayerPrefs.SetString ("RewardMikuCode", rewardMikuCode);
		}
	}
	/// <summary>
	/// Restores normal time flow after an alert closes.
	/// </summary>
	void AlertCallBackIOS(string result){
		Time.timeScale = 1;
	}
	void DialogCallBack(string result){
		// Time scale is restored for every result; results such as "cancel" do nothing else.
		Time.timeScale = 1;
		string _actionType = "https://www.taptap.com/app/6908";
		if (result == "review") {
			//Android Native 跳转指定appid的app评论界面
			_actionType = "https://play.google.com/store/apps/details?id=com.welnovo.musync.googleplay&reviewId=0";
			Application.OpenURL (_actionType);
		} else if (result == "tryOverRapid") {
			//Android Native 跳转指定appid的app评论界面
			_actionType = "https://www.taptap.com/app/7081";
			_actionType = "https://play.google.com/store/apps/details?id=com.arcstar.overrapid&reviewId=0";
			Application.OpenURL (_actionType);
		} else if (result == "copyToClipboard") {
			// Copies the code last set by WaitToRewardMikuCode and echoes it in a toast.
			MusyncAndroidPluginScript.AndroidCopyToClipboard (rewardMikuCode);
			MusyncAndroidPluginScript.AndroidToast ("已复制到剪贴板\"" + rewardMikuCode + "\"");
		}
	}

	//按钮响应
	public void Again(){
		//重新游玩快捷路径（不跳转选曲界面）
		if (songInfoPackageObject) {
			// Renaming to SelectedSong lets the play scene find the song; the "in" mode also
			// triggers Againin on the light controller.
			songInfoPackageObject.name = "SelectedSong";
			if (songInfoPackageObject.songInfoCore.hardMode == "in") {
				settlementLightController.Againin ();
			}

			// Re-resolved from the current settings rather than reusing the name read in Awake.
			againSceneName = AdvSettingScript.GetPlaySceneName (songInfoPackageObject.songInfoCore);
		} 
		StartCoroutine (BackingToNextScene (1, againSceneName));
	}
	public void BackToSelectSong(){
		//通知选曲界面返回
		if (songInfoPackageObject) {
			// Without a package, an object named BackFromSettlement is created instead, so the
			// select scene always gets the signal.
			songInfoPackageObject.name = "BackFromSettlement";
		} else {
			new GameObject ("BackFromSettlement");
		}
		StartCoroutine (BackingToNextScene (1, "SelectSongScene"));
	}
	IEnumerator BackingToNextScene(float time, string sceneName){
		//不可响应按钮
		animator.enabled = false;
		// Update calls BackToSelectSong only while backButton is enabled, so disabling it first
		// stops a second exit from starting.
		backButton.enabled = false;
		againButton.enabled = false;
		shareButton.enabled = false;
		settlementLightController.enabled = false;

		//一些渐隐控制亮度的渲染器
		Color[] initColors = new Color[toBackDimRenderers.Length];
		for(int i = 0; i < toBackDimRenderers.Length; i++){
			initColors [i] = toBackDimRenderers [i].color;
		}

		//歌曲音量渐隐
		float musicTime = 2.0f;
		float musicTimeShift = musicTime;

		//其他结算动画渐隐
		for (float timeShift = time; timeShift > 0; timeShift -= Time.deltaTime) {
			// Progress runs from 1 down toward 0.
			float progress = timeShift / time;

			for(int i = 0; i < toBackDimRenderers.Length; i++){
				toBackDimRenderers [i].color = new Color (initColors[i].r, initColors[i].g, initColors[i].b, initColors[i].a*progress);
			}
			for (int i = 0; i < uImages.Length; i++) {
				uImages [i].color = new Color (1, 1, 1, progress);
			}

			syncAudioSourceCri.volume = musicTimeShift / musicTime;
			musicTimeShift -= Time.deltaTime;

			yield return 0;
		}
		// The last frame may stop with progress above 0, so the final state is forced to fully
		// clear.
		for(int i = 0; i < toBackDimRenderers.Length; i++){
			toBackDimRenderers [i].color = Color.clear;
		}
		for (int i = 0; i < uImages.Length; i++) {
			uImages [i].color = Color.clear;
		}
		//保证淡出
		while(musicTimeShift > 0){
			syncAudioSourceCri.volume = musicTimeShift / musicTime;
			yield return 0;
			musicTimeShift -= Time.deltaTime;
		}
		SceneManager.LoadScene (sceneName);
	}

	//此处定死颜色
	public static Color[] dyeColors = new Color[]{
		new Color(0.506f, 0.973f, 0.961f),
		new Color(0.431f, 0.667f, 1),
		new Color(0, 0.867f, 0.204f),
		new Color(0.992f, 0.647f, 0.337f),
		new Color(0.984f, 0.157f, 0.157f)
	};

	//就位数字位置偏移
	void AdjustmentNumberGrade(){
		//这些分判定级数值偏移一次即可
		int countOfTimesToAdjust = 0;
		// Two groups are counted: the largest of exact, great, right and miss, and ex. For
		// exact=1200 and ex=300, the count is 1; with ex=1500 as well, it is 2.
		if (Mathf.Max (new int[] {exactNumber, greatNumber, rightNumber, missNumber }) >= 1000) {
			countOfTimesToAdjust = 1;
		}
		if (exNumber >= 1000) {
			countOfTimesToAdjust += 1;
		}
		if (countOfTimesToAdjust > 0) {
			//GDET数值偏移
			if (greatNumber < 1000) {
				for (int i = 0; i < 5; i++) {
					Vector3 tempPos = greatRenderers [i].transform.localPosition;
					greatRenderers[i].transform.localPosition = new Vector3( tempPos.x - 30, tempPos.y, tempPos.z);
				}
			} else {
				Vector3 tempPos = greatRenderers [4].transform.localPosition;
				greatRenderers[4].transform.localPosition = new Vector3( tempPos.x - 30, tempPos.y, tempPos.z);
				greatRenderers [3].gameObject.SetActive (true);
			}
			if (rightNumber < 1000) {
				for (int i = 0; i < 5; i++) {
					Vector3 tempPos = rightRenderers [i].transform.localPosition;
					rightRenderers[i].transform.localPosition = new Vector3( tempPos.x - 30, tempPos.y, tempPos.z);
				}
			} else {
				Vector3 tempPos = rightRenderers [4].transform.localPosition;
				rightRenderers[4].transform.localPosition = new Vector3( tempPos.x - 30, tempPos.y, tempPos.z);
				rightRenderers [3].gameObject.SetActive (true);
			}
			if (missNumber < 1000) {
				for (int i = 0; i < 5; i++) {
					Vector3 tempPos = missRenderers [i].transform.localPosition;
					missRenderers[i].transform.localPosition = new Vector3( tempPos.x - 30, tempPos.y, tempPos.z);
				}
			} else {
				Vector3 tempPos = missRenderers [4].transform.localPosition;
				missRenderers[4].transform.localPosition = new Vector3( tempPos.x - 30, tempPos.y, tempPos.z);
				missRenderers [3].gameObject.SetActive (true);
			}

			// When both groups reach four digits, these three rows shift a further 30.
			if (countOfTimesToAdjust > 1) {
				for (int i = 0; i < 5; i++) {
					Vector3 tempPos = greatRenderers [i].transform.localPosition;
					greatRenderers[i].transform.localPosition = new Vector3( tempPos.x - 30, tempPos.y, tempPos.z);

					tempPos = rightRenderers [i].transform.localPosition;
					rightRenderers[i].transform.localPosition = new Vector3( tempPos.x - 30, tempPos.y, tempPos.z);

					tempPos = missRenderers [i].transform.localPosition;
					missRenderers[i].transform.localPosition = new Vector3( tempPos.x - 30, tempPos.y, tempPos.z);
				}
			}
		}

		// A four-digit exact row shows slot 3. If ex also has four digits, ex shows slot 3 and the
		// whole exact row shifts 30. For exact=500, great=1100 and ex=300, only the else branch
		// runs and both rows shift 30.
		if (exactNumber >= 1000) {
			Vector3 tempPos = exactRenderers [4].transform.localPosition;
			exactRenderers [4].transform.localPosition = new Vector3 (tempPos.x - 30, tempPos.y, tempPos.z);
			exactRenderers [3].gameObject.SetActive (true);
			if (exNumber >= 1000) {
				tempPos = exRenderers [4].transform.localPosition;
				exRenderers [4].transform.localPosition = new Vector3( tempPos.x - 30, tempPos.y, tempPos.z);
				exRenderers [3].gameObject.SetActive (true);
				for (int i = 0; i < 5; i++) {
					tempPos = exactRenderers [i].transform.localPosition;
					exactRenderers [i].transform.localPosition = new Vector3 (tempPos.x - 30, tempPos.y, tempPos.z);
				}
			}
		} else if (countOfTimesToAdjust == 1) {
			//需要偏移的只有获得2种判定等级
			for (int i = 0; i < 5; i++) {
				Vector3 tempPos = exactRenderers [i].transform.localPosition;
				exactRenderers [i].transform.localPosition = new Vector3( tempPos.x - 30, tempPos.y, tempPos.z);

				tempPos = exRenderers [i].transform.localPosition;
				exRenderers [i].transform.localPosition = new Vector3( tempPos.x - 30, tempPos.y, tempPos.z);
			}
		}


		//同步数及combo数值偏移
		int comboInteger = (int)Mathf.Log10 (combo > 0 ? combo : 1);
		switch (comboInteger) {
		case 4:
			{
				Vector3 tempPos = comboRenderers [5].transform.localPosition;
				comboRenderers [5].transform.localPosition = new Vector3( tempPos.x - 42, tempPos.y, tempPos.z);
				comboRenderers [4].gameObject.SetActive (true);
				tempPos = comboInvRenderers [5].transform.localPosition;
				comboInvRenderers [5].transform.localPosition = new Vector3( tempPos.x - 42, tempPos.y, tempPos.z);
				comboInvRenderers [4].gameObject.SetActive (true);
				break;
			}
		default:
			// From 100000 upward the value is 5 or more, and nothing is moved or hidden.
			if(comboInteger<4){
				for (int i = comboInteger + 1; i < 5; i++) {
					comboRenderers [i].gameObject.SetActive (false);
					comboInvRenderers [i].gameObject.SetActive (false);
				}
				for (int i = 0; i < comboInteger + 1; i++) {
					Vector3 tempPos = comboRenderers [i].transform.localPosition;
					comboRenderers[i].transform.localPosition = new Vector3( tempPos.x - 42 * (3 - comboInteger), tempPos.y, tempPos.z);
					tempPos = comboInvRenderers [i].transform.localPosition;
					comboInvRenderers[i].transform.localPosition = new Vector3( tempPos.x - 42 * (3 - comboInteger), tempPos.y, tempPos.z);
				}
			}
			break;
		}

		// At least 100 is assumed, so three digits always stay. For 9876, slots 4 and up are
		// hidden; for 50, slots 3 and 4 are hidden.
		int numberInteger = (int)Mathf.Log10 (syncNumber > 100 ? syncNumber : 100);
		for (int i = numberInteger + 1; i < syncRenderers.Length; i++) {
			syncRenderers [i].gameObject.SetActive (false);
			syncInvRenderers [i].gameObject.SetActive (false);
		}

	}

	//分享至ShareSDK
	public void Share(){
		//截图
		ScreenCapture.CaptureScreenshot ("screenshot.png");
		// syncNumber is in hundredths of a percent: 9876 becomes "98.76".
		shareContent = songName + (newRecordThis ? " NEW RECORD!!!" : string.Empty)
			+ " SYNC.rate:" + (syncNumber / 100f).ToString ("F2") + "% #喵赛克# #MUSYNC #音ゲー";
		shareContent += " https://play.google.com/store/apps/details?id=com.welnovo.musync.googleplay ";
		Debug.Log ("shareContent = " + shareContent);
		ShareCore ();
	}
	/// <summary>
	/// The image path is the persistentDataPath location where the screenshot from Share is
	/// expected. The content is sent as an image share, and the null platform list goes to the
	/// SDK's platform panel.
	/// </summary>
	public void ShareCore() {
		ShareContent content = new ShareContent();
		content.SetText(shareContent);
		content.SetImagePath(Application.persistentDataPath + "/screenshot.png");
		content.SetTitle(shareContent);
		content.SetTitleUrl("http://social.example/app");
		content.SetSite("http://social.example/app");
		content.SetSiteUrl("http://social.example/app");
		content.SetUrl("http://social.example/app");
		content.SetComment(shareContent);
		content.SetShareType((int)ContentType.Image);
		ssdk.ShowPlatformList(null, content, 100, 100);
	}

	/// <summary>
	/// Prints the result payload as JSON on success, the error_code and error_msg entries on
	/// failure, or a note on cancel.
	/// </summary>
	void ShareResultHandler(int reqID, ResponseState state, PlatformType type, Hashtable result) {
		if (state == ResponseState.Success) {
			print("share result :" + MiniJSON.jsonEncode(result));
		} else if (state == ResponseState.Fail) {
			print ("fail! error code = " + result ["error_code"] + "; error msg = " + result ["error_msg"]);
		} else if (state == ResponseState.Cancel) {
			print ("cancel !");
		}
	}

	/// <summary>
	/// Counts the displays up from 0. At progress 0.5, syncNumber 9876 shows 4938. The loop ends
	/// before progress reaches 1, so the final block writes the exact values in the same slot
	/// layout as Awake.
	/// </summary>
	IEnumerator AddingNumbers(float time){
		for (float timeShift = 0; timeShift < time; timeShift += Time.deltaTime) {
			float progress = timeShift / time;
			for (int i = 0; i < 5; i++) {
				int unitValue = (int)Mathf.Pow (10, i);
				int add;

				add = (int)(progress * syncNumber / unitValue) % 10;
				syncRenderers [i].sprite = numberSprites [add];
				syncInvRenderers [i].sprite = numberSprites [add];

				add = (int)(progress * combo / unitValue) % 10;
				comboRenderers [i].sprite = numberSprites [add];
				comboInvRenderers [i].sprite = numberSprites [add];
			}
			//显示各判定等级数值
			for (int i = 0; i < 4; i++) {
				int unitValue = (int)Mathf.Pow (10, i);
				int add;

				add = (int)(progress * exNumber / unitValue) % 10;
				exRenderers [i].sprite = numberSprites [add];

				add = (int)(progress * exactNumber / unitValue) % 10;
				exactRenderers [i].sprite = numberSprites [add];

				add = (int)(progress * greatNumber / unitValue) % 10;
				greatRenderers [i].sprite = numberSprites [add];

				add = (int)(progress * rightNumber / unitValue) % 10;
				rightRenderers [i].sprite = numberSprites [add];

				add = (int)(progress * missNumber / unitValue) % 10;
				missRenderers [i].sprite = numberSprites [add];
			}
			yield return 0;
		}
		//显示同步率数值
		for (int i = 0; i < 5; i++) {
			int unitValue = (int)Mathf.Pow (10, i);
			int add;

			add = (syncNumber / unitValue) % 10;
			syncRenderers [i].sprite = numberSprites [add];
			syncInvRenderers [i].sprite = numberSprites [add];

			add = (combo / unitValue) % 10;
			comboRenderers [i].sprite = numberSprites [add];
			comboInvRenderers [i].sprite = numberSprites [add];
		}
		//显示各判定等级数值
		for (int i = 0; i < 4; i++) {
			int unitValue = (int)Mathf.Pow (10, i);
			int add;

			add = (exNumber / unitValue) % 10;
			exRenderers [i].sprite = numberSprites [add];

			add = (exactNumber / unitValue) % 10;
			exactRenderers [i].sprite = numberSprites [add];

			add = (greatNumber / unitValue) % 10;
			greatRenderers [i].sprite = numberSprites [add];

			add = (rightNumber / unitValue) % 10;
			rightRenderers [i].sprite = numberSprites [add];

			add = (missNumber / unitValue) % 10;
			missRenderers [i].sprite = numberSprites [add];
		}

	}

	void OnApplicationQuit () {
		Debug.Log ("OnApplicationQuit");
	}
}
