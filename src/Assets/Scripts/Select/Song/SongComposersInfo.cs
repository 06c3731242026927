/*
 * Loads and caches each song's intro: the font line, the song title and the composer credits. Get
 * first looks in the cache by asset path. On a miss it reads the text through MultilingualText,
 * falling back to the main TextAsset of a downloaded asset bundle, and parses the first three
 * lines. When there is no text or fewer than three lines, null is cached, so later calls return
 * null without reading again. Init replaces the cache, so the next Get reads every intro afresh.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 曲目介绍：作者信息、曲名与字体。每首一个文本（游戏包 Resources 或下载的 /SongInfo/ 资源包）：
/// 首行“字体名\t字号\t行距[\t新闻地址]”，第二行曲名，第三行作者信息（文中的 \n 为换行）
/// </summary>
public class SongComposersInfo
{
    /// <summary>
    /// Shared by every caller and keyed by the asset path passed to Get; Init swaps in a new
    /// dictionary rather than clearing this one.
    /// </summary>
    static Dictionary<string, SongComposersInfo> infos = new Dictionary<string, SongComposersInfo>();

    public string composersInfo;
    public string songNameInfo;
    public string fontName;
    public int fontSize;
    public float lineSpacing;
    public string newsAddressPath;
    public string infoAssetPath;

    /// <summary>
    /// 重新读取曲目介绍
    /// </summary>
    public static void Init()
    {
        infos = new Dictionary<string, SongComposersInfo>();
    }

    internal static SongComposersInfo Get(string infoAssetPath)
    {
        SongComposersInfo info;
        if (infos.TryGetValue(infoAssetPath, out info))
        {
            return info;
        }
        string text = MultilingualText.GetText(infoAssetPath);
        if (text == null)
        {
            var bundle = AssetBundleManager.GetAssetBundleAtPath("/" + infoAssetPath + ".assetbundle");
            text = bundle ? (bundle.mainAsset as TextAsset).text : null;
        }
        string[] lines = text == null ? new string[0] : text.Split('\n');
        if (lines.Length >= 3)
        {
            string[] header = lines[0].Split('\t');
            info = new SongComposersInfo();
            info.infoAssetPath = infoAssetPath;
            info.fontName = header[0];
            // A missing field parses an empty string, which fails and leaves 0: a header
            // "Arial\t32" gives fontSize 32, lineSpacing 0 and newsAddressPath null.
            int.TryParse(header.Length > 1 ? header[1] : string.Empty, out info.fontSize);
            // Invariant culture, so "1.2" parses the same whatever the device's locale.
            float.TryParse(header.Length > 2 ? header[2] : string.Empty, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out info.lineSpacing);
            info.newsAddressPath = header.Length > 3 && header[3] != string.Empty ? header[3] : null;
            // The file holds a two-character backslash-n, and it becomes a real newline here.
            info.songNameInfo = lines[1].Replace("\\n", "\n");
            info.composersInfo = lines[2].Replace("\\n", "\n");
        }
        // Stored even when info is still null, so a text that failed to parse is not looked up
        // again.
        infos[infoAssetPath] = info;
        return info;
    }
}
