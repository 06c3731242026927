/*
 * Start prepares the screen, registers this script with MsdkObjectScript, stops the intro music
 * and goes straight to SplashScene. Login results arrive through LoginSuccess, while guest and
 * tutorial buttons start beginnerScript coroutines. Each route to the next scene ends in
 * LoadAssetBundleSceneAndGoToNextScene, which switches UserMemory before loading SplashScene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class LoginSceneScript : MonoBehaviour {

	#region 字段
	public BeginnerScript beginnerScript;
	public BeginnerBgmScript beginnerBgmScript;
	public GameObject loginCanvasObject;
	public Button[] buttons;
	public Image[] images;
	public Sprite[] loginBgs;
	#endregion

	#region 生命周期
	void Start () 
	{
		Screen.sleepTimeout = SleepTimeout.NeverSleep;

		Screen.orientation = ScreenOrientation.AutoRotation;

		CameraAdapter.SetTargetResolution();

		loginCanvasObject.SetActive(false);

		MsdkObjectScript msdkObjectScript = FindObjectOfType<MsdkObjectScript>();
		// A MsdkObjectScript must already exist in the scene, or this line throws.
		msdkObjectScript.loginSceneScript = this;

		SelectSongController.isGuest = false;

		MusyncAndroidPluginScript.Init();

		beginnerBgmScript.StopBgm();
		beginnerBgmScript.HiddenImage();
		beginnerScript.canvasObject.SetActive(false);
		LoadAssetBundleSceneAndGoToNextScene();
	}
	#endregion

	#region 协程
	internal IEnumerator ShowingLoginBg()
	{
		loginCanvasObject.SetActive(true);

		StartCoroutine(beginnerBgmScript.EnteringImage(0.7f));

		yield return StartCoroutine(beginnerScript.GoingToLogin());
	}

	public void LoginQQ()
	{
		// Only clears the auto-login flag, so a later LoginSuccess takes the faded path instead of
		// leaving at once.
		MsdkObjectScript._WillAutoLogin = false;
	}

	public void LoginWX()
	{
		MsdkObjectScript._WillAutoLogin = false;
	}

	IEnumerator WaitingToStopBgmLogin(string result)
	{
		// Input is blocked while the music fades and turned back on afterwards.
		beginnerScript.eventSystem.enabled = false;
		yield return StartCoroutine(beginnerBgmScript.DimingBgm(0.5f));
		beginnerScript.eventSystem.enabled = true;
	}

	public void LoginGuest()
	{
		SelectSongController.isGuest = true;
		StartCoroutine(GoingToNextScene());
	}

	public void BeginnerHelp()
	{
		beginnerScript.finishedWillLogin = true;
		StartCoroutine(beginnerScript.Entering());
	}

	public void FollowUsButton()
	{
		Application.OpenURL("http://social.example/follow");
	}
	#endregion

	#region 方法
	internal void LoginSuccess () {
		// An auto-login leaves at once with the music and tutorial hidden; a manual login first
		// fades the music and plays the closing animation.
		if(MsdkObjectScript._WillAutoLogin)
		{
			beginnerBgmScript.StopBgm();
			beginnerBgmScript.HiddenImage();
			beginnerScript.canvasObject.SetActive(false);
			LoadAssetBundleSceneAndGoToNextScene();
		}
		else
		{
			StartCoroutine(GoingToNextScene());
		}
	}

	IEnumerator GoingToNextScene () {
		float dimingBgmTime = 0.5f;
		// The music fade runs alongside; only the 0.5-second closing animation is awaited before
		// loading.
		StartCoroutine(beginnerBgmScript.DimingBgm(dimingBgmTime));
		yield return StartCoroutine(beginnerScript.Overing(0.5f));

		LoadAssetBundleSceneAndGoToNextScene();
	}

	void LoadAssetBundleSceneAndGoToNextScene () {
		UserMemory.SwitchUserMemory();

		SceneManager.LoadScene("SplashScene");
	}

	void OnApplicationFocus(bool focusStatus)
	{
		if(focusStatus)
		{
			if(Application.platform != RuntimePlatform.WindowsEditor)
			{
				// The music restarts whenever the app regains focus, except in the Windows editor.
				beginnerBgmScript.StartBgm();
			}
		}
		Debug.Log("OnApplicationFocus focusStatus = " + focusStatus);
	}

	void OnApplicationQuit()
	{
		Debug.Log("OnApplicationQuit");
	}
	#endregion
}
