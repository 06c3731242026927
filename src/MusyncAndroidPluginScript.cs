/*
 * Wraps one Java plugin object for audio latency, dialogs, toasts and clipboard copy. Init creates
 * it only on Android and only once. Until then every call returns early and latency falls back to
 * 45.
 */
using UnityEngine;

public class MusyncAndroidPluginScript {

	static bool inited = false;

	static AndroidJavaObject musyncAndroidPluginObj;
	
	public static void Init()
	{
		if(inited)
		{
			return;
		}

		// On other platforms inited stays false, so later Init calls check again and still create
		// nothing.
		if(Application.platform == RuntimePlatform.Android)
		{
			musyncAndroidPluginObj = new AndroidJavaObject("com.welnovo.musync.android.UnityMusyncAndroidPlugin");
			inited = true;
		}
	}
	
	/// <summary>
	/// Returns 45 when the plugin is absent.
	/// </summary>
	public static int GetAndroidAudioLatency()
	{
		if(!inited)
		{
			return 45;
		}
		return musyncAndroidPluginObj.Call<int>("GetAndroidAudioLatency");
	}
	
	public static void AndroidDialog(string callBackObjectName, string title, string message, 
	                                 string positiveText, string positiveResult, 
	                                 string negativeText, string negativeResult, bool cancelable)
	{
		if(!inited)
		{			
			return;
		}

		// Forwards all eight arguments to the plugin method in this order.
		musyncAndroidPluginObj.Call("UnityCallBackDialog", callBackObjectName, 
		                            title, message, 
		                            positiveText, positiveResult, 
		                            negativeText, negativeResult, cancelable);
	}

	/// <summary>
	/// Shorter overloads fill in defaults: cancelable false, and null negative text and result.
	/// </summary>
	public static void AndroidDialog(string callBackObjectName, string title, string message, 
	                                 string positiveText, string positiveResult, 
	                                 string negativeText, string negativeResult)
	{
		AndroidDialog(callBackObjectName, title, message, 
		              positiveText, positiveResult, 
		              negativeText, negativeResult, false);
	}

	public static void AndroidDialog(string callBackObjectName, string title, string message, 
	                                 string positiveText, string positiveResult, bool cancelable)
	{		

		AndroidDialog(callBackObjectName, title, message, 
		              positiveText, positiveResult, 
		              null, null, cancelable);
	}

	public static void AndroidDialog(string callBackObjectName, string title, string message, 
	                                 string positiveText, string positiveResult)
	{
		AndroidDialog(callBackObjectName, title, message, 
		              positiveText, positiveResult, false);
	}
	
	public static void AndroidToast(string tostMessage) {
		if(!inited)
		{
			return;
		}
		musyncAndroidPluginObj.Call("AndroidToast", tostMessage);
	}
	
	public static void AndroidCopyToClipboard(string copyText)
	{
		if(!inited)
		{
			return;
		}

		musyncAndroidPluginObj.Call("CopyTextToClipboard", copyText);
	}
}
