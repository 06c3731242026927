/*
 * Makes this singleton Unity's log handler, so every Debug message and exception is appended to
 * one string and also forwarded to the previous handler, which CleanUp puts back. OnGUI draws that
 * string in a scrollable label with a clear button, and an extra panel adds, removes or clears
 * purchase ids through UserMemory.
 */
using System;
using System.Reflection;
using UnityEngine;

public class MyLogger : MonoSingleton<MyLogger>, ILogHandler
{
	/// <summary>
	/// Reading Instance creates the logger if needed; each message is followed by a blank line.
	/// </summary>
	public static void Log(string msg)
	{
		Instance.msg += msg + "\n\n";
	}

	string msg = string.Empty;
	bool isShow = true;
    string inputFiekdStr = string.Empty;
	ILogHandler defaultLogHandler;

	protected override void Init()
	{
		DontDestroyOnLoad(gameObject);
		Debug.Log(Screen.height);
		// The old handler is saved before the swap so messages can still be forwarded to it and
		// CleanUp can restore it.
		defaultLogHandler = Debug.unityLogger.logHandler;
		Debug.unityLogger.logHandler = this;
	}

	public void LogException(Exception exception, UnityEngine.Object context)
	{
		Log("Exception!!!:  " + exception.Message + " at " + (context != null ? context.name : string.Empty));
		if (defaultLogHandler != null)
			defaultLogHandler.LogException(exception, context);
	}
	public void LogFormat(LogType logType, UnityEngine.Object context, string format, params object[] args)
	{
		Log(string.Format(format, args));
		if (defaultLogHandler != null)
			defaultLogHandler.LogFormat(logType, context, format, args);
	}

	GUIStyle style;
	float sliderPostion;
	int loggerLableHeight
	{
		// Ten times the screen width, e.g. 10800 for a 1080-wide screen, which leaves the text
		// room to scroll.
		get { return 10 * Screen.width; }
	}
	bool isShowAdvTools = false;
	void OnGUI()
	{

		if (style == null)
		{
			// Built lazily because GUI.skin is only usable inside OnGUI; the skin's textArea style
			// is changed in place.
			style = GUI.skin.textArea;
			style.normal.textColor = Color.red;
			style.fontSize = 20;
		}
		isShow = GUI.Toggle(new Rect(320, Screen.height - 30, 70, 70), isShow, "显示Log");


		if (isShow)
		{
            isShowAdvTools = GUI.Toggle(new Rect(400,Screen.height - 30, 70, 70),isShowAdvTools,"更多");
            if (isShowAdvTools)
            {
                if (GUI.Button(new Rect(400, Screen.height - 80, 70, 50), "添加物品"))
                {
                    MyLogger.Log("Add:" + inputFiekdStr);
                    UserMemory.AddPurchaseId(inputFiekdStr);
                    inputFiekdStr = string.Empty;
                }
                if (GUI.Button(new Rect(480, Screen.height - 80, 70, 50), "删除物品"))
                {
                    MyLogger.Log("Remove:" + inputFiekdStr);
                    UserMemory.RemovePurchaseId(inputFiekdStr);
                    inputFiekdStr = string.Empty;
                }
                if (GUI.Button(new Rect(560, Screen.height - 80, 70, 50), "删除所有"))
                {
                    UserMemory.RemoveAllPurchaseId();
                    MyLogger.Log("ReoveAll");
                }
                inputFiekdStr = GUI.TextField(new Rect(400, Screen.height - 120, 140, 30), inputFiekdStr);
            }
            // The label is shifted up by the slider value, so moving the slider scrolls the text.
            GUI.Label(new Rect(10, -sliderPostion, 300, loggerLableHeight), msg, style);

			if (GUI.Button(new Rect(500, Screen.height - 80, 50, 50), "清空"))
				msg = string.Empty;

			// The range runs from 0 to the label height minus the screen height, the furthest the
			// label can shift.
			sliderPostion = GUI.VerticalSlider(new Rect(320, 40, 30, Screen.height - 125), sliderPostion, 0, loggerLableHeight - Screen.height, style, style);
		}
	}

    public static void PrintStackTrace()
	{
		System.Diagnostics.StackTrace trace = new System.Diagnostics.StackTrace();
		System.Diagnostics.StackFrame[] frames = trace.GetFrames();
		Log("=======PrintStackTrace==========");
		// Frame 0 is this method, so frame 1 is the caller and the loop starts there.
		Log("Caller:" + frames[1].GetMethod().Name);
		for (int i = 1; i < frames.Length; i++)
		{
			Log(frames[i].GetMethod().Name);
		}
		Log("======= Over ==========");
	}

	protected override void CleanUp()
	{
		base.CleanUp();
		Debug.unityLogger.logHandler = defaultLogHandler;
	}
}
