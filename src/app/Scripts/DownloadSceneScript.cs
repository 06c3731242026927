/*
 * Downloads asset bundles for one or more song cores, shows the progress, and then fades an
 * overlay before loading the song-selection scene. Start reads the first core from a package
 * object and checks network reachability. It then either shows a dialog whose answer comes back
 * through DialogCallBack or AlertCallBackIOS, or starts the download chain directly.
 * StartConfigAssetbundle fetches a per-core JSON config, DownloadingAssetbundleByConfig downloads,
 * writes and MD5-checks each listed bundle, and the chain then moves on to the next entry in
 * willDownloadBmsCores. The coroutines share fileDownloadSuccess and the size fields, which Update
 * turns into text each frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.IO;
using System;
using System.Text;

public class DownloadSceneScript : MonoBehaviour {
	#region 常量
	internal const string downloadCloudUrl = "https://assets.example/android";
	#endregion

	#region 字段
	/// <summary>
	/// Reset to false at the start of every request wait and overwritten by each later step, so it
	/// only reflects the most recent download or check.
	/// </summary>
	bool fileDownloadSuccess;
	/// <summary>
	/// Fraction of the current core's bytes, e.g. total 100, done 40, current item 20 at half
	/// progress gives (40 + 10) / 100 = 0.5.
	/// </summary>
	float currentProgress;
	float totalDownloadSize;
	float downloadedSize;
	float currentDownloadSize;

	string bmsCoreName = string.Empty;
	/// <summary>
	/// Snapshot of reachability, so that Update can detect a switch to carrier data.
	/// </summary>
	NetworkReachability startNetworkReachability;
	UpdateAssetBundleScript updateAssetBundleScript;
	string currentTextPrefix;

	/// <summary>
	/// Start expects at least four entries: current progress, core count, and the labels of two
	/// buttons.
	/// </summary>
	public Text[] texts;
	Text currentProgressText;
	Text totalCountText;
	[HideInInspector]
	public Image exitBlackImage;

	List<string> willDownloadBmsCores = new List<string>();
	/// <summary>
	/// Starts at 1 so that the single core added in Start ends the chain; GetAllWillDownloadConfig
	/// replaces it with the real list count.
	/// </summary>
	int totalWillDownloadCount = 1;
	int downloadedCount;

	bool isUpdate;
	#endregion

	#region 生命周期
	void Start()
	{
		// Keeps the screen awake while downloads run.
		Screen.sleepTimeout = SleepTimeout.NeverSleep;

		currentProgressText = texts[0];
		totalCountText = texts[1];
		texts[2].text = MultilingualText.lt("下载全部");
		texts[3].text = MultilingualText.lt("取消");
		currentTextPrefix = MultilingualText.lt("正在下载");

		updateAssetBundleScript = FindObjectOfType<UpdateAssetBundleScript>();

		SongInfoPackageScript songInfoPackageScript = FindObjectOfType<SongInfoPackageScript>();
		if(songInfoPackageScript != null)
		{
			bmsCoreName = songInfoPackageScript.songInfoCore.bmsCoreName;
			willDownloadBmsCores.Add(bmsCoreName);

			isUpdate = songInfoPackageScript.name.Equals("update");
			// For an update that needs no asset bundle, the parent of the third text is hidden and
			// the progress prefix is changed.
			if(isUpdate && songInfoPackageScript.songInfoCore.NeedDownloadAssetBundle == false)
			{
				texts[2].transform.parent.gameObject.SetActive(false);
				currentTextPrefix = MultilingualText.lt("正在更新");
			}

			// The package object is consumed here, so a later scene will not find it again.
			Destroy(songInfoPackageScript.gameObject);
		}

		startNetworkReachability = Application.internetReachability;
		switch(Application.internetReachability)
		{
			// With no network, the retry dialog answers "reOpen", which leads to SkipButton.
			case NetworkReachability.NotReachable:
				RetryDialog();
				break;
			case NetworkReachability.ReachableViaCarrierDataNetwork:
				// The callback strings given for the two buttons match the cases handled by
				// DialogCallBack.
				MusyncAndroidPluginScript.AndroidDialog(name, "提示", "你正在使用移动网络连接\n_(:з」∠)_", "p(≧□≦)q 有的是流量！\n下载！", "gotoDownload", "/(O3O)/ 我连WIFI辣！\n重试！", "reOpen");
				break;
			case NetworkReachability.ReachableViaLocalAreaNetwork:
				MusyncAndroidPluginScript.AndroidToast("你正在使用WIFI网络连接");
				// On a local network no question is asked, and the download starts at once.
				DialogCallBack("gotoDownload");
				break;
		}
	}

	/// <summary>
	/// Strings other than the two cases are ignored.
	/// </summary>
	public void DialogCallBack(string result) {
		switch(result)
		{
			case "reOpen":
				SkipButton();
				break;
			case "gotoDownload":
				StartCoroutine(StartConfigAssetbundle());
				break;
		}
	}

	/// <summary>
	/// Same routing for the iOS alert, using "cancel" and "confirm".
	/// </summary>
	void AlertCallBackIOS(string result)
	{
		switch(result)
		{
			case "cancel":
				SkipButton();
				break;
			case "confirm":
				StartCoroutine(StartConfigAssetbundle());
				break;
		}
	}

	IEnumerator StartConfigAssetbundle()
	{
		Hashtable downloadConfigJson = null;

		string url = downloadCloudUrl + Application.version + "/AssetConfig_" + bmsCoreName;
		WWW www = new WWW(url);
		// Progress is only recomputed when totalDownloadSize is non-zero, so while the config
		// loads the bar keeps the previous value.
		yield return StartCoroutine(downloadAssetWithDetailProgress(www));

		string downloadConfigJsonText = string.Empty;
		if(string.IsNullOrEmpty(www.error))
		{
			downloadConfigJsonText = Encoding.UTF8.GetString(www.bytes);
			downloadConfigJson = AssetBundleManager.GetAssetConfigJsonByText(downloadConfigJsonText);
		}

		// A null config, whether from a request error or a failed parse, marks this core as failed
		// without downloading anything.
		if(downloadConfigJson != null)
		{
			yield return StartCoroutine(DownloadingAssetbundleByConfig(downloadConfigJson));
		}
		else
		{
			fileDownloadSuccess = false;
		}

		Debug.Log("download " + bmsCoreName + (fileDownloadSuccess ? " success" : " fail"));

		// A failed core still counts. With three cores, the chain moves on after each one until
		// the count reaches 3, and then SkipButton runs.
		if(++downloadedCount >= totalWillDownloadCount)
		{
			SkipButton();
		}
		else
		{
			bmsCoreName = willDownloadBmsCores[downloadedCount];
			// The next core runs in a new coroutine, and this one ends.
			StartCoroutine(StartConfigAssetbundle());
		}
	}

	IEnumerator DownloadingAssetbundleByConfig(Hashtable downloadConfigJson)
	{
		// The sizes are reset for each core, so the progress is per core and not for the whole
		// list.
		totalDownloadSize = 0;
		downloadedSize = 0;

		ArrayList assetBundleList = (ArrayList)downloadConfigJson["assetBundles"];
		string baseSource = (string)downloadConfigJson["baseSource"];
		// The first pass maps each numeric type to a folder and file pattern. For example, type
		// "4" with path "abc" becomes "/Song/song_abc.assetbundle", and unknown types keep their
		// path.
		for(int i=0; i<assetBundleList.Count; ++i)
		{
			Hashtable assetBundle = assetBundleList[i] as Hashtable;
			string path = (string)assetBundle["path"];
			string type = (string)assetBundle["type"];
			switch(type)
			{
				case "1":
					path = "/Scene/" + path + ".assetbundle";
					break;
				case "2":
					path = "/SongBg/songBg_" + path + ".assetbundle";
					break;
				case "3":
					path = "/SongInfo/songInfo_" + path + ".assetbundle";
					break;
				case "4":
					path = "/Song/song_" + path + ".assetbundle";
					break;
				case "5":
					path = "/Song/previews/preview_" + path + ".assetbundle";
					break;
				case "6":
					path = "/Text/" + path + ".assetbundle";
					break;
				case "7":
					path = "/SongAcb/song_" + path;
					break;
				default:break;
			}
			assetBundle.Remove("type");
			string source = baseSource + path;
			// Hashtable.Add throws if a "source" key is already present in the entry.
			assetBundle.Add("source", source);
			assetBundle["path"] = path;

			// Unboxing with (double) requires the JSON size to be stored as a boxed double.
			totalDownloadSize += (float)(double)(assetBundleList[i] as Hashtable)["size"];
		}

		// The second pass downloads each entry. Successful entries are removed with RemoveAt(i--),
		// so that the index stays on the element that slid into place, and only failures remain in
		// the list.
		for(int i =0; i<assetBundleList.Count; ++i)
		{
			string suorce = (string)(assetBundleList[i] as Hashtable)["source"];
			string path = (string)(assetBundleList[i] as Hashtable)["path"];
			string MD5Code = (string)(assetBundleList[i] as Hashtable)["MD5"];
			currentDownloadSize = (float)(double)(assetBundleList[i] as Hashtable)["size"];

			WWW www = new WWW(suorce);
			yield return StartCoroutine(downloadAssetAndCreatFile(www, path, MD5Code));

			if(fileDownloadSuccess)
			{
				assetBundleList.RemoveAt(i--);
				AssetBundleManager.AddFileMD5(path, MD5Code);
				AssetBundleManager.UnloadAssetBundle(AssetBundleManager.GetAssetBundleAtPath(path));
			}
		}

		if(assetBundleList.Count > 0)
		{
			// This reads the same ArrayList object that was mutated above, so only the failed
			// entries' files are deleted.
			assetBundleList = (ArrayList)downloadConfigJson["assetBundles"];
			for(int i=0; i<assetBundleList.Count; ++i)
			{
				AssetBundleManager.DeleteFile((string)(assetBundleList[i] as Hashtable)["path"]);
			}
			fileDownloadSuccess = false;
		}
		else
		{
			// All entries succeeded, so this core's existing updateSong entry, if any, is set to
			// its current update number, and the local JSON is saved.
			Debug.Log("下载" + bmsCoreName + "完成");
			updateAssetBundleScript = FindObjectOfType<UpdateAssetBundleScript>();
			Hashtable localAssetConfigJson = AssetBundleManager.GetLocalAssetConfigJson();
			Hashtable updateSong = (Hashtable)localAssetConfigJson["updateSong"];
			if(updateSong != null && updateSong.ContainsKey(bmsCoreName))
			{
				updateSong[bmsCoreName] = updateAssetBundleScript.GetSongUpdateInt(bmsCoreName);
			}
			AssetBundleManager.SaveLocalJson();
		}
	}

	IEnumerator downloadAssetAndCreatFile(WWW wwwInstance, string path, string MD5Code)
	{
		// The target file mirrors the config path under the persistent data folder.
		string filePath = Application.persistentDataPath + path;

		yield return StartCoroutine(downloadAssetWithDetailProgress(wwwInstance));

		if(string.IsNullOrEmpty(wwwInstance.error))
		{
			CreateDownloadFile(filePath, wwwInstance.bytes, wwwInstance.bytes.Length);
			fileDownloadSuccess = true;
		}
		else
		{
			Debug.LogError(wwwInstance.error);
			fileDownloadSuccess = false;
		}

		yield return new WaitForEndOfFrame();

		// The size is added even when the download fails, so the progress keeps advancing.
		downloadedSize += currentDownloadSize;
		if(fileDownloadSuccess)
		{
			// Both hashes are compared in upper case, so the case of the config's MD5 does not
			// matter.
			if(FileMD5Helper.GenerateFileMD5Upper(filePath) != MD5Code.ToUpper())
			{
				fileDownloadSuccess = false;
				Debug.Log("MD5Code not match " + path);
			}
		}
		else
		{
			Debug.Log("download File " + path + " fail");
		}
	}

	/// <summary>
	/// The do-while yields at least one frame and polls progress until the request is done.
	/// </summary>
	IEnumerator downloadAssetWithDetailProgress(WWW wwwInstance)
	{
		fileDownloadSuccess = false;
		do
		{
			yield return 0;

			if(totalDownloadSize != 0)
			{
				currentProgress = (downloadedSize + currentDownloadSize * wwwInstance.progress) / totalDownloadSize;
			}
		}while(!wwwInstance.isDone);

		fileDownloadSuccess = string.IsNullOrEmpty(wwwInstance.error);
	}

	void Update() {
		if(startNetworkReachability != Application.internetReachability) 
		{
			// Only a switch to carrier data acts. The snapshot is then updated, so the dialog
			// appears once per switch.
			if(Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork)
			{
				AssetBundleManager.SaveLocalJson();
				startNetworkReachability = Application.internetReachability;
				RetryDialog();
			}
		}
		#region 显示进度
		// Two decimals, e.g. 0.5 shows as "50.00%".
		currentProgressText.text = currentTextPrefix + " " + (currentProgress * 100).ToString("F2") + "%";
		totalCountText.text = downloadedCount + " / " + totalWillDownloadCount;
		#endregion
	}
	#endregion

	#region 方法
	/// <summary>
	/// Builds the list of song cores that are neither bundled locally nor in Resources, and that
	/// are purchased or flagged 0.
	/// </summary>
	public void GetAllWillDownloadConfig()
	{		
		string songListConfig = MultilingualText.GetText("Text/songList");
		// The text has the payload on its first line and the data checked by RSAVerifySongList on
		// its second; a failed check yields null.
		string[] encryptStrings = MultilingualText.GetText("Text/songList_encrypt").Split('\n');
		songListConfig = EncryptTool.RSAVerifySongList(encryptStrings[0], encryptStrings[1]) ? encryptStrings[0] : null;

		// A downloaded song-list bundle replaces the built-in text if it verifies; otherwise its
		// file is deleted.
		string songList_encrypt = "/Text/songList_encrypt.assetbundle";				//源文件版管理songList
		AssetBundle songListBundle = AssetBundleManager.GetAssetBundleAtPath(songList_encrypt);
		if(songListBundle)
		{
			encryptStrings = (songListBundle.mainAsset as TextAsset).text.Split('\n');
			if(EncryptTool.RSAVerifySongList(encryptStrings[0], encryptStrings[1]))
			{
				songListConfig = encryptStrings[0];
			}
			else
			{
				AssetBundleManager.DeleteFile(songList_encrypt);
				Debug.LogWarning("songList.assetbundle RSAVerify fail and delete it");
			}
			AssetBundleManager.UnloadAssetBundle(songListBundle);
		}

		songListConfig = EncryptTool.DESDecrypt(songListConfig);

		string[] songListConfigStrings = null;
		if(!string.IsNullOrEmpty(songListConfig))
		{
			// Entries are separated by "\n--++--\n", and an entry with fewer than 11 lines is
			// skipped.
			songListConfigStrings = songListConfig.Split(new string[]{"\n--++--\n"}, StringSplitOptions.None);
		}

		for(int i=0; songListConfigStrings!=null && i<songListConfigStrings.Length; ++i)
		{
			string[] strings = songListConfigStrings[i].Split('\n');
			if(strings.Length < 11)
				continue;
			string[] SYIdArr = strings[0].Split('_');
			string SongIdStr = SYIdArr[0];
			int isSong = 0;
			// A failed TryParse leaves isSong at 0.
			Int32.TryParse(SYIdArr[1], out isSong);
			string matchBmsBasePath = strings[3].Substring(0, strings[3].LastIndexOf("_"));
			string audioName = strings[3].Replace(matchBmsBasePath + "_", string.Empty).Replace("IN", string.Empty);
			string songPath = "Song/" + matchBmsBasePath + "_ios/" + matchBmsBasePath + "_" + audioName;
			songPath = songPath + "_encrypt";

			if(AssetBundleManager.HasWholeSongAssetBundle(matchBmsBasePath, strings[7]) || Resources.Load(songPath) != null)
			{
				continue;
			}

			// This skips duplicates, including the core already added in Start.
			if(willDownloadBmsCores.Contains(matchBmsBasePath))
				continue;

			if(UserMemory.HasPurchaseId(SongIdStr, false) || isSong == 0)
			{
				willDownloadBmsCores.Add(matchBmsBasePath);
			}
		}

		totalWillDownloadCount = willDownloadBmsCores.Count;
	}

	/// <summary>
	/// Stops the download chain, then counts the available songs in list order to pick a starting
	/// index for the selection scene.
	/// </summary>
	public void SkipButton() {
		StopAllCoroutines();

		int liZhiSongIndex = -1;
		List<string> songList = new List<string>();
		string songListConfig = MultilingualText.GetText("Text/songList");
		string[] encryptStrings = MultilingualText.GetText("Text/songList_encrypt").Split('\n');
		songListConfig = EncryptTool.RSAVerifySongList(encryptStrings[0], encryptStrings[1]) ? encryptStrings[0] : null;

		songListConfig = EncryptTool.DESDecrypt(songListConfig);

		string[] songListConfigStrings = null;
		if(!string.IsNullOrEmpty(songListConfig))
		{
			songListConfigStrings = songListConfig.Split(new string[]{"\n--++--\n"}, StringSplitOptions.None);
		}

		for(int i=0; songListConfigStrings!=null && i<songListConfigStrings.Length; ++i)
		{
			string[] strings = songListConfigStrings[i].Split('\n');
			if(strings.Length < 11)
				continue;
			string matchBmsBasePath = strings[3].Substring(0, strings[3].LastIndexOf("_"));
			string audioName = strings[3].Replace(matchBmsBasePath + "_", string.Empty).Replace("IN", string.Empty);
			string songPath = "Song/" + matchBmsBasePath + "_ios/" + matchBmsBasePath + "_" + audioName;
			songPath = songPath + "_encrypt";
			if(songList.Contains(matchBmsBasePath))
				continue;
			if(AssetBundleManager.HasWholeSongAssetBundle(matchBmsBasePath, strings[7]) || Resources.Load(songPath) != null)
			{
				songList.Add(matchBmsBasePath);
				liZhiSongIndex++;

				// If the first pending core is found, for example available a, b, c with the
				// pending core b, the index becomes 1 and the list is cleared, so no +1 is added.
				if(willDownloadBmsCores.Count > 0 && willDownloadBmsCores[0] == matchBmsBasePath)
				{
					songList.Clear();
					break;
				}
			}
		}

		// If the pending core is never matched, three available songs give 2 + 1 = 3.
		PlayerPrefs.SetInt("SongIndex", liZhiSongIndex + (songList.Count>0 ? 1 : 0));

		StartCoroutine(SkipingToSelectSongScene(0.5f));
	}

	/// <summary>
	/// Waits one frame, then raises the overlay alpha linearly; for example, at 0.25 s of 0.5 s the
	/// alpha is 0.5.
	/// </summary>
	IEnumerator SkipingToSelectSongScene(float time)
	{
		yield return null;

		exitBlackImage.enabled = true;
		for(float timeShift = 0f; timeShift < time; timeShift += Time.deltaTime)
		{
			float progress = timeShift / time;

			exitBlackImage.color = new Color(1f, 1f, 1f, progress);

			yield return 0;
		}
		exitBlackImage.color = Color.white;

		SceneManager.LoadScene("SelectSongScene");
	}

	void CreateDownloadFile(string path, byte[] bytes, int length)
	{
		// Empty data is only logged, and no file is written.
		if(length <= 0)
		{
			Debug.LogWarning("downloadFile bytes length is 0");
			return;
		}

		// The parent directory is the path up to its last '/', and it is created when missing.
		string dir = path.Substring(0, path.LastIndexOf('/'));

		if(!Directory.Exists(dir))
		{
			Directory.CreateDirectory(dir);
		}

		FileInfo tmpFileInfo = new FileInfo(path);
		// Any existing file is deleted first, so the new bytes fully replace it.
		if(tmpFileInfo.Exists)
		{
			Debug.Log("delete exists temp file " + tmpFileInfo.FullName);
			File.Delete(tmpFileInfo.FullName);
		}

		using(Stream stream = tmpFileInfo.Create())
		{
			stream.Write(bytes, 0, length);

			stream.Close();
			stream.Dispose();
		}
	}

	void RetryDialog()
	{
		// A single button that answers "reOpen", routed through DialogCallBack to SkipButton.
		MusyncAndroidPluginScript.AndroidDialog(name, "提示", "文件无法下载！\no(TωT)o", "重试", "reOpen");
	}

	void OnApplicationFocus(bool focusStatus)
	{
		// The local JSON is saved when focus is lost, except when running in the Windows editor.
		if(focusStatus == false)
		{
			if(Application.platform != RuntimePlatform.WindowsEditor)
			{
				AssetBundleManager.SaveLocalJson();
			}
		}
		Debug.Log("OnApplicationFocus focusStatus = " + focusStatus);
	}

	void OnApplicationQuit()
	{
		// Same save rule on quit.
		if(Application.platform != RuntimePlatform.WindowsEditor)
		{
			AssetBundleManager.SaveLocalJson();
		}
		Debug.Log("OnApplicationQuit");
	}
	#endregion
}
