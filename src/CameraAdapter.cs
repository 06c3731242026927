/*
 * Sorts the screen's aspect ratio into the nearest of seven classes and lets a scene override that
 * class; it also sets the orientation and suggests how a canvas should match. Once
 * RegularScreenRatio has been called, GetRatioTypeWithRegular returns that class from then on,
 * because nothing here clears the override. RatioType itself always measures the live screen.
 */
using UnityEngine;

/// <summary>
/// 屏幕比例适配：按屏幕宽高比归类，供各场景调整镜头与画布
/// </summary>
public static class CameraAdapter
{
    /// <summary>
    /// 屏幕比例：4:3、3:2、16:9、18:9、19.5:9、20:9、更宽的全面屏
    /// </summary>
    public enum ScreenRatioType
    {
        IPad_43,
        IPhone4_32,
        IPhone5_169,
        MIX_189,
        IPhoneX_199,
        IPad_20_9,
        Quan
    }

    /// <summary>
    /// The order matches the enum, since the index of the nearest entry is cast straight to
    /// ScreenRatioType.
    /// </summary>
    static readonly float[] ratios = { 4f / 3f, 3f / 2f, 16f / 9f, 18f / 9f, 19.5f / 9f, 20f / 9f, 21f / 9f };
    static bool regularSet;
    static ScreenRatioType regularType;

    /// <summary>
    /// 屏幕实际比例（取最接近的一类）
    /// </summary>
    public static ScreenRatioType RatioType
    {
        get
        {
            float ratio = (float)Screen.width / Screen.height;
            int nearest = 0;
            for (int i = 1; i < ratios.Length; i++)
            {
                // A strict less-than makes ties go to the narrower class. A ratio of 1.9 is 0.122
                // from 16:9 and 0.1 from 18:9, so it is MIX_189.
                if (Mathf.Abs(ratios[i] - ratio) < Mathf.Abs(ratios[nearest] - ratio)) nearest = i;
            }
            return (ScreenRatioType)nearest;
        }
    }

    /// <summary>
    /// 规整后的比例：被规整过则按规整的比例处理
    /// </summary>
    public static ScreenRatioType GetRatioTypeWithRegular()
    {
        return regularSet ? regularType : RatioType;
    }

    /// <summary>
    /// 把屏幕当作指定比例处理（如18:9按16:9排版）
    /// </summary>
    public static void RegularScreenRatio(ScreenRatioType type)
    {
        regularSet = true;
        regularType = type;
    }

    /// <summary>
    /// 画布匹配：比16:9宽的屏幕按高度匹配，否则按宽度匹配
    /// </summary>
    public static float SuggestMathWidthOrHeight()
    {
        // 1 matches by height and 0 by width; a screen of exactly 16:9 counts as wide.
        return (float)Screen.width / Screen.height >= 16f / 9f ? 1f : 0f;
    }

    /// <summary>
    /// 游戏中锁定横屏，其余界面自动旋转
    /// </summary>
    public static void FixScreenOrientation(bool fix)
    {
        Screen.orientation = fix ? ScreenOrientation.LandscapeLeft : ScreenOrientation.AutoRotation;
    }

    /// <summary>
    /// 设定目标分辨率（屏幕大小由平台决定，这里记录比例）
    /// </summary>
    public static void SetTargetResolution()
    {
        Debug.Log("CameraAdapter: " + Screen.width + "x" + Screen.height + " " + RatioType);
    }
}
