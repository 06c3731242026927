/*
 * Keeps one callback object alive across scenes that checks the app version and product prices on
 * the server at start, and turns result strings into actions. Awake keeps the first instance.
 * Later copies clear the static auto-login flag and destroy themselves, and the survivor adds
 * UpdateAssetBundleScript. DialogCallBack and OnLoginCallBack route result strings to a stored
 * song-select, purchase, share or login object, or to one they find. The targets stored by the
 * AutoLoginTo methods decide what LoginSuccessToDo does after a login.
 */
using UnityEngine;
using System.Collections;

public class MsdkObjectScript : MonoBehaviour {

	/// <summary>
	/// Static, so it outlives scenes. It becomes false once a duplicate instance appears.
	/// </summary>
	internal static bool _WillAutoLogin = true;

	private IAPScript iapscript;
	private bool toRefreshProductId;

	internal LoginSceneScript loginSceneScript;
	internal SelectSongController selectSongController;
	private SettlementController settlementController;

	/// <summary>
	/// Opened by the updateNow result. It is replaced by the second line of the version response
	/// when there is one.
	/// </summary>
	private string appUpdateUrl = "http://updates.example/app";

	void Awake () {

		// The result includes this instance, so a count above one means a copy already exists from
		// an earlier load.
		MsdkObjectScript[] objectsOfType = FindObjectsOfType<MsdkObjectScript>();
		if(objectsOfType.Length > 1)//防止重进游戏
		{
			_WillAutoLogin = false;
			Destroy(gameObject);
		}
		else
		{			
			DontDestroyOnLoad(gameObject);
			// This name is what the version check passes to AndroidDialog as the callback object
			// name.
			name = "callBackObject";

			gameObject.AddComponent<UpdateAssetBundleScript>();
		}
	}

	void Start()
	{
		StartCoroutine(CheckingMusyncVersion());

		StartCoroutine(RefreshingProductPrice());
	}

	/// <summary>
	/// The stored target is read by LoginSuccessToDo after a successful login.
	/// </summary>
	internal void AutoLoginToRefreshProductId(IAPScript iapscript)
	{
		this.iapscript = iapscript;	
		toRefreshProductId = true;
		AutoLogin();
	}

	internal void AutoLoginToShare(SettlementController settlementController)
	{
		this.settlementController = settlementController;
		AutoLogin();
	}

	internal void AutoLogin()
	{
	}

	internal void DialogCallBack(string result)
	{
		Debug.Log("DialogCallBack result = " + result);
		switch(result)
		{
			case "exitGame":
				Application.Quit();
				break;
			case "none":
				AutoLogin();
				break;
			case "logout":
				// Logout is handled here only for guests, by re-entering with logoutSuccess.
				if(SelectSongController.isGuest)
				{
					DialogCallBack("logoutSuccess");
				}
				break;
			case "logoutSuccess":
			{
				PlayerPrefs.SetString("lastLoginPlatform", "none");
				// Uses the stored controller or looks one up. It is cleared after use, so the next
				// logout searches again.
				selectSongController = selectSongController == null ? FindObjectOfType<SelectSongController>() : selectSongController;
				if(selectSongController != null)
				{
					selectSongController.Logout();	
					selectSongController = null;			
				}
				break;
			}
			case "refreshProductId":
				// Uses the stored IAPScript or looks one up, and keeps it afterwards.
				iapscript = iapscript == null ? FindObjectOfType<IAPScript>() : iapscript;
				if(iapscript != null)
				{
					iapscript.RefreshProductId();	
				}
				break;
			case "updateNow":
				Application.OpenURL(appUpdateUrl);
				break;
		}
	}

	IEnumerator CheckingMusyncVersion()
	{
		string url = "http://game-server.example:6669/musyncGrails/userProduct/getAndroidVersion2";		
		
		WWWForm wwwForm= new WWWForm();
		var channelStr = "android";
		channelStr = "googlePlay";
		
		wwwForm.AddField("channel", channelStr, System.Text.Encoding.UTF8);
		
		WWW www = new WWW(url, wwwForm);
		yield return www;
		
		if(string.IsNullOrEmpty(www.error))
		{
			var newerVersion = 120;//标记线上版本比较新
			var versionStrAndUrl = www.text.Split('\n');

			var currVersion = UserMemory.AppVersion;
			// The app version with dots removed becomes an integer, so 1.2.0 becomes 120. That
			// number is compared with the first response line.
			int.TryParse(Application.version.Replace(".", string.Empty), out currVersion);

			// If the first line is not an integer, no dialog is shown and the update link stays as
			// it was.
			if(int.TryParse(versionStrAndUrl[0], out newerVersion) && newerVersion > currVersion)
			{
				if(Application.platform == RuntimePlatform.Android)
				{
					// The positive result string updateNow matches the DialogCallBack case that
					// opens appUpdateUrl.
					MusyncAndroidPluginScript.AndroidDialog(this.name, string.Empty, MultilingualText.lt("喵赛克有新版本啦"), MultilingualText.lt("更新"), "updateNow", 
				         MultilingualText.lt("关闭"), string.Empty, true);
				}

				if(versionStrAndUrl.Length > 1)
				{
					appUpdateUrl = versionStrAndUrl[1];
				}
			}
		}
	}


	internal IEnumerator RefreshingProductPrice()
	{
		string url = "http://game-server.example:6669/musyncGrails/userProduct/getProductPrice";
		
		WWWForm wwwForm= new WWWForm();
		var channelStr = "android";
		channelStr = "googlePlay";
		
		wwwForm.AddField("channel", channelStr, System.Text.Encoding.UTF8);
		
		WWW www = new WWW(url, wwwForm);
		yield return www;
		
		if(string.IsNullOrEmpty(www.error))
		{
			try
			{
				// The whole response is stored for IAPScript before it is parsed.
				IAPScript._productPriceText = www.text;

				var limitTryProductIds = string.Empty;
				var productText= www.text.Split('\n');
				for(int i = 0; i < productText.Length; i++)
				{
					// Lines are tab-separated, and a line whose third field is limitTry adds its
					// first field. Lines A and B give "A\tB\t", which splits into A, B and a
					// trailing empty entry.
					var productLine = productText[i].Split('\t');
					if(productLine.Length > 2 && productLine[2] == "limitTry")
					{
						limitTryProductIds += productLine[0] + "\t";
					}
				}
				// The ids are set only when at least one line matched. A parse error is swallowed,
				// leaving the stored price text as already set.
				if(!string.IsNullOrEmpty(limitTryProductIds))
				{
					SongInfoCore.limitTryProductIds = limitTryProductIds.Split('\t');
				}
			}catch
			{
			}
		}
	}

	/// <summary>
	/// Marks the user as no longer a guest and switches stored user data. It then serves only the
	/// first target that is set, in the order purchase, share, login screen, and clears that
	/// target.
	/// </summary>
	private void LoginSuccessToDo()
	{

		SelectSongController.isGuest = false;
		UserMemory.SwitchUserMemory();
		
		if(iapscript)
		{
			if(toRefreshProductId)
			{
				toRefreshProductId = false;
			}
			iapscript = null;
		}
		else if(settlementController)
		{
			settlementController.ShareCore();
			settlementController = null;
		}
		else if(loginSceneScript)
		{
			loginSceneScript.LoginSuccess();
			loginSceneScript = null;
		}

		MusyncAndroidPluginScript.AndroidToast("登录成功");
	}

	/// <summary>
	/// Maps the two result strings to their handlers and ignores any other result.
	/// </summary>
	void OnLoginCallBack(string result)
	{			
		var loginResult = "loginSuccess";
		var logouResult = "logoutSuccess";

		if(result == loginResult)
		{
			LoginSuccessToDo();
		}
		else if (result == logouResult)
		{
			DialogCallBack("logoutSuccess");
		}
	}

	IEnumerator RefreshingProductId()
	{
		string url = "http://game-server.example:6669/musyncGrails/userProduct/getProductIdsIapppay";

		WWWForm wwwForm= new WWWForm();
		
		var openId = string.Empty;
		
		wwwForm.AddField("openid", openId, System.Text.Encoding.UTF8);
		wwwForm.AddField("deviceid", 
		                 PlayerPrefs.GetString("deviceUniqueIdentifier", SystemInfo.deviceUniqueIdentifier), System.Text.Encoding.UTF8);
		
		WWW www = new WWW(url, wwwForm);
		yield return www;
		
		if(string.IsNullOrEmpty(www.error))
		{
			var decodedStr = EncryptTool.DESDecrypt(www.text,
			                                        EncryptTool.GetOpenIdKey(openId, 
			                                                                 PlayerPrefs.GetString("deviceUniqueIdentifier",
			                                                                                       SystemInfo.deviceUniqueIdentifier)));
			UserMemory.RemoveAllPurchaseId();
			
			var productIds = decodedStr.Split('\t');
			for(int i = 0; i < productIds.Length; i++)
			{
				if(!string.IsNullOrEmpty(productIds[i]))
				{
					if(productIds[i].StartsWith("HOUSE0"))
					{
						UserMemory.AddPurchaseId("00SPHOUSE0");
					}
					if(productIds[i].StartsWith("UNIVERSE0"))
					{
						UserMemory.AddPurchaseId("00SPUNIVERSE0");
					}
					if(productIds[i].StartsWith("STAGE0"))
					{
						UserMemory.AddPurchaseId("00SPSTAGE0");
					}
					UserMemory.AddPurchaseId(productIds[i]);
				}
			}
		}
		else
		{
			Debug.LogError(www.error);
		}
	}
}
