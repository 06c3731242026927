/*
 * Maps the system language to a suffix, loads the matching text resource of key:value entries into
 * a static dictionary, and translates strings by lookup. lt, gL and GetTextWithMl start this
 * lazily while the suffix is empty. lt returns its input when no entry exists.
 */
using System.Collections.Generic;//Provides interfaces and classes that define generic collections, allowing users to create strongly typed collections that provide better type safety and performance than non-generic strongly typed collections.
using UnityEngine;
using System;

//多语言适配控制，默认语言为英文
public class MultilingualText 
{
	/// <summary>
	/// Empty means not yet initialized. InitLanguage always sets a non-empty suffix, so lazy
	/// initialization happens once.
	/// </summary>
	static string languageSuffix = string.Empty;
	
	static Dictionary<string, string> localString2String;
	
	/// <summary>
	/// 设置语言匹配在Start中运行
	/// </summary>
	public static void InitLanguage()
	{
		switch(Application.systemLanguage)
		{
			case SystemLanguage.Chinese:
				languageSuffix = "cn";
				break;
			case SystemLanguage.ChineseSimplified:
				languageSuffix = "cn";
				break;
			case SystemLanguage.ChineseTraditional:
				languageSuffix = "cnTr";
				break;
			case SystemLanguage.Japanese:
				languageSuffix = "jp";
				break;
			default:
				languageSuffix = "en";
				break;
		}

		var textAsset = Resources.Load("Text/multilingualText_" + languageSuffix) as TextAsset;
		// Falls back to the unsuffixed file. If neither loads, the dictionary stays empty and lt
		// echoes its input.
		textAsset = textAsset != null ? textAsset : Resources.Load("Text/multilingualText") as TextAsset;

		string textData = textAsset != null ? textAsset.text : null;

		localString2String = new Dictionary<string, string>();

		if(textData == null)
		{			
			return;
		}

		// Entries are separated by a line holding only --++--. Each entry splits at its first
		// colon, so "Title:a:b" gives key Title and value "a:b".
		string[] textDataStrs = textData.Split(new string[]{"\n--++--\n"}, System.StringSplitOptions.None);

		for(int i = 0; i < textDataStrs.Length; i++)
		{
			var textDataStr = textDataStrs[i];

			var splitIndex = textDataStrs[i].IndexOf(':');
			if(splitIndex > 0 && splitIndex < textDataStr.Length)
			{
				string key = textDataStr.Substring(0, splitIndex);
				string value = textDataStr.Substring(splitIndex + 1);
				// Entries with an empty value are skipped. The first entry for a key wins over
				// later duplicates.
				if(!string.IsNullOrEmpty(key) && !string.IsNullOrEmpty(value) && !localString2String.ContainsKey(key))
				{
					localString2String.Add(key, value);
				}
			}
		}
	}

	public static string gL()
	{
		if(string.IsNullOrEmpty(languageSuffix))
		{
			InitLanguage();
		}
		
		return languageSuffix;
	}
	
	/// <summary>
	/// Language translation
	/// 1.如果初始化变量languageSuffix为空，则为其进行初始化
	/// 2.根据当前语言环境返回相应的翻译
	/// 
	/// </summary>
	/// <param name="s1">The 1st item.</param>
	public static string lt(string s1)
	{
		if(string.IsNullOrEmpty(languageSuffix))
		{
			InitLanguage();
		}
		
		if(localString2String.ContainsKey(s1))
		{
			return localString2String[s1];
		}
		else
		{
			return s1;	
		}
	}
	
	public static string GetText(string path)
	{
		var textAsset = Resources.Load(path) as TextAsset;
		return textAsset != null ? textAsset.text : null;
	}
	
	/// <summary>
	/// Tries path_suffix first, then the bare path, and returns null if neither loads.
	/// </summary>
	public static string GetTextWithMl(string path)
	{
		var textAsset = Resources.Load(path + "_" + gL()) as TextAsset;
		if(textAsset)
		{
			return textAsset.text;
		}
		
		textAsset = Resources.Load(path) as TextAsset;
		if(textAsset)
		{
			return textAsset.text;
		}
		
		return null;
	}
}
