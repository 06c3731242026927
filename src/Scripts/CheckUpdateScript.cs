/*
 * Runs the startup screen before SplashScene. It caches and localises UI, may show an announcement
 * and, on iOS, checks the store version so it can open a native update dialog. Update counts
 * waitTime down while waitTimeBool is set and then loads SplashScene. The announcement and the
 * update dialog each clear that flag, and Skip or AlertCallBackIOS set it again with a zero wait.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

using System.IO;
using System.Text;

public class CheckUpdateScript : MonoBehaviour
{
	/// <summary>
	/// Serializable so the array can be filled in the Inspector; entries are picked by language
	/// index 0, 1 or 2.
	/// </summary>
	[System.Serializable]
	public class Announcement
	{
		public Text announcementText;
	}

	#region --- Public properties ---
	
	public GameObject canvasObject;
	public Text audioLatencyText;
	public Text[] texts;
	public Button[] buttons;
	public Image[] images;
    public UnityEngine.UI.Toggle dontShowNextToggle;
	public Announcement[] memoryDamageAnnouncementObjects;

	#endregion

	#region --- Private values ---

	#region Announcement properties

	private Button skipButton;
	private Color skipButtonColor = Color.white;
	private Color skipButtonTextColor;	
	private string skipButtonString;
	private Text announcementText;
	private Text skipButtonText;
	private Text updateButtonText;
    private Text dontShowText;
	private Image announcementBg;
	private Image skipButtonImage;
    private Image dontShowToggleImage;
    private bool showAnnBool;

	#endregion

	private bool waitTimeBool = true;
	private float waitTime = 3f;  
	private string newVersionAvailableString = "\tNew version is available\tUPDATE(≧∇≦)\tShut up(￣Д￣)ノ";

	#endregion

	#region --- IAP Methods ---

	[System.Runtime.InteropServices.DllImport ("__Internal")]
	private static extern void InitIAPManager();

	[System.Runtime.InteropServices.DllImport ("__Internal")]
	private static extern void ShowIOSWindow(string args);

	[System.Runtime.InteropServices.DllImport ("__Internal")]
	private static extern void SaveIDFV(string idfv);

	[System.Runtime.InteropServices.DllImport ("__Internal")]
	private static extern void LoadIDFV();

	[System.Runtime.InteropServices.DllImport ("__Internal")]
	private static extern void DeleteIDFV();

	#endregion

	private void Awake()
	{
		Application.targetFrameRate = 60;
		Screen.sleepTimeout = SleepTimeout.NeverSleep;

		// Get objects
		skipButtonText = texts[1];
		// The Inspector arrays must reach texts[2], buttons[0] and images[2]. The skip text colour
		// is saved so that the fade-in can scale it.
		skipButtonTextColor = skipButtonText.color;
		dontShowText = texts[2];
		skipButton = buttons[0];
		announcementBg = images[0];
		skipButtonImage = images[1];
		// dontShow
		dontShowToggleImage = images[2];
	}

	private void Start()
	{
		if (!File.Exists(Application.persistentDataPath + "/screenshot.png"))
		{
			ScreenCapture.CaptureScreenshot("screenshot.png");
		}

		int i = 0;
		// The language index selects the announcement text: cn is 1, jp is 2 and anything else is
		// 0.
		switch (MultilingualText.gL())
		{
			case "cn":
				i = 1;
				break;
			case "jp":
				i = 2;
				break;
			default:
				i = 0;
				break;
		}

		skipButtonText.text = MultilingualText.lt("确认");
        dontShowText.text = MultilingualText.lt("dontshow");
		newVersionAvailableString = "\t\t" + MultilingualText.lt("喵赛克有新版本啦") + "\t" + MultilingualText.lt("更新") + "\t" + MultilingualText.lt("关闭");
		skipButtonString = skipButtonText.text;

        // A stored 0, written by AlertCallBackIOS, skips the check this launch and restores 1 so
        // that the next launch checks again. The zero wait loads the splash at once unless an
        // announcement holds it.
        if (PlayerPrefs.GetInt("WillCheckAppVersion", 1) < 1)
        {
            PlayerPrefs.SetInt("WillCheckAppVersion", 1);
            waitTime = 0f;
        }
        else
        {
            StartCoroutine(CheckingIOSVersion());
            waitTime = 3f;
        }

		int showAnnouncementCount = PlayerPrefs.GetInt("ShowAnnouncement", 0);
		bool isMemoryDamage = CheckUserMemoryDamage();
		// Shows the announcement when the save looks damaged or when an earlier showing was not
		// dismissed with the toggle on. Each showing raises the counter and halts the countdown
		// until Skip.
		if (isMemoryDamage || showAnnouncementCount > 0)
		{
			announcementText = memoryDamageAnnouncementObjects[i].announcementText;
			StartCoroutine(WaitingToSkipAnnouncement(showAnnouncementCount));
			PlayerPrefs.SetInt("ShowAnnouncement", showAnnouncementCount + 1);
            showAnnBool = true;
            waitTimeBool=false;
		}	
	}

	bool CheckUserMemoryDamage()
	{
		if (Application.platform == RuntimePlatform.IPhonePlayer)
		{
			InitIAPManager();
			LoadIDFV();
		}

		string jsonString = PlayerPrefs.GetString("saveContent", string.Empty);
		// The damage check runs only when a save string exists, so with no save the result is
		// false.
		return !string.IsNullOrEmpty(jsonString)
			&& UserMemory.CheckDamage();
	}

	private IEnumerator WaitingToSkipAnnouncement(int showAnnouncementCount)
	{
		float lookAnnouncementTime = 15f;
		// First announcement will be seen 15s
		if (showAnnouncementCount == 0)
		{
			// The first showing forces a 15 s read with a grey skip button and a hidden toggle;
			// later showings can be skipped right after the fade.
			skipButtonColor = Color.gray;
			skipButtonImage.color = skipButtonColor;
            dontShowNextToggle.gameObject.SetActive(false);
		}
		else
		{
			lookAnnouncementTime = 0f;
		}

		canvasObject.SetActive(true);
		announcementText.gameObject.SetActive(true);
		skipButton.enabled = false;
        dontShowNextToggle.enabled=false;

		for (float timeShift = 0; timeShift < 1f; timeShift += Time.deltaTime)
		{
			float progress = timeShift / 1f;

			announcementBg.color = new Color(1f, 1f, 1f, progress);
			announcementText.color = new Color(1f, 1f, 1f, progress);
			skipButtonImage.color = skipButtonColor * progress;
			skipButtonText.color = skipButtonTextColor * progress;
            dontShowToggleImage.color = new Color(1f, 1f, 1f, progress);
            dontShowText.color = new Color(1f, 1f, 1f, progress);
            

			yield return 0;

		}

		announcementText.color = Color.white;
		skipButtonImage.color = skipButtonColor;
		skipButtonText.color = skipButtonTextColor;
		
		// Shows whole seconds truncated on the skip button, so 14.98 s left displays as 14.
		for (float timeShift = lookAnnouncementTime; timeShift > 0f; timeShift -= Time.deltaTime)
		{
			skipButtonText.text = "" + (int)timeShift;

			yield return 0;
		}

		skipButton.enabled = true;
		skipButtonImage.color = Color.white;
        skipButtonText.text = skipButtonString;
        dontShowNextToggle.gameObject.SetActive(true);
        dontShowNextToggle.enabled = true;
        dontShowToggleImage.color = Color.white;
        dontShowText.color = Color.white;
	}

	public void Skip()
	{
        // Ticking the toggle zeroes the counter, so the next launch shows the announcement only if
        // damage is found; otherwise the count is kept.
        PlayerPrefs.SetInt("ShowAnnouncement", dontShowNextToggle.isOn ? 0 : PlayerPrefs.GetInt("ShowAnnouncement", 1));
		canvasObject.SetActive(false);
		waitTimeBool = true;
		waitTime = 0f;
	}

	IEnumerator CheckingIOSVersion()
    {
        string url = "https://itunes.apple.com/cn/lookup?id=935528099&explicit=No";
        string json = "{\"id\":\"935528099\"}";
        WWWForm wwwForm = new WWWForm();
        wwwForm.AddField("receipt", json, System.Text.Encoding.UTF8);
        WWW www = new WWW(url, wwwForm);
        yield return www;
        // A network error or an empty reply ends the check silently, and the countdown keeps
        // running.
        if (!string.IsNullOrEmpty(www.error) || string.IsNullOrEmpty(www.text)) {
            yield break;
        }

        Debug.Log(www.text);
        try
        {
        
            // Any parse failure, such as a missing or empty results array, is swallowed by the
            // catch below, so no dialog is shown.
            var json_result = MiniJSON.jsonDecode(www.text) as Hashtable;
            if (json_result != null)
            {
           
                string version = ((json_result["results"] as ArrayList)[0] as Hashtable)["version"] as string;
                
                
                
                    // Versions are compared with their dots removed: store 2.1.0 gives 210 against
                    // installed 2.0.5 as 205, so the dialog opens. int.TryParse writes 0 when the
                    // string does not parse.
                    int new_version = 120;
					int old_version = UserMemory.AppVersion;
					int.TryParse(Application.version.Replace(".", string.Empty), out old_version);
    
                      if (int.TryParse(version.Replace(".", ""), out new_version)
                       && new_version > old_version
                       && Application.platform == RuntimePlatform.IPhonePlayer)
                    {
                      // The GameObject name goes first in the tab-separated text, and the
                      // countdown halts until AlertCallBackIOS or Skip resumes it.
                      ShowIOSWindow(name + newVersionAvailableString);
    
                         waitTimeBool = false;
                    }
            }
        }
        catch
        { }
    }
   
   void ResponeIDFV(string idfv)
	{
		// An empty identifier falls back to the Unity device identifier, which is also saved
		// natively; either way the identifier is stored in PlayerPrefs.
		if (string.IsNullOrEmpty(idfv)) {
			idfv = SystemInfo.deviceUniqueIdentifier;
			SaveIDFV (idfv);
		}
		PlayerPrefs.SetString("deviceUniqueIdentifier", idfv);
	}
	
	void AlertCallBackIOS(string result)
	{
		// The result text is ignored. Writing 0 makes the next Start skip the version check, and
		// the splash loads at once unless an announcement is showing.
		PlayerPrefs.SetInt("WillCheckAppVersion", 0);
		if(!showAnnBool)
		{
			waitTimeBool = true;
			waitTime = 0f;
		}
	}
	
		 // Update is called once per frame
    void Update()
    {
		if (waitTimeBool)
		{
			waitTime -= Time.deltaTime;
			if (waitTime < 0f)
			{
				SceneManager.LoadScene("SplashScene");
			}
		}

    }
	
	
}
