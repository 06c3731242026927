/*
 * Loads asset bundles from files under persistentDataPath and shares each one through
 * assetBundleMap with a reference count. Each GetAssetBundleAtPath needs a matching unload, and a
 * bundle is unloaded when its count reaches zero. A cached local config read from AssetConfig.json
 * records verified downloads in its files table. AddFileMD5 and DeleteFile change only that cached
 * table until SaveLocalJson writes it. HasWholeSongAssetBundle checks the table and the files on
 * disk together.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// 资源包管理：按路径加载并计数引用下载的资源包，解密谱面，记录已下载文件（本地配置 AssetConfig.json）
/// </summary>
public static class AssetBundleManager
{
    /// <summary>
    /// 一个已加载的资源包及其引用数
    /// </summary>
    public class AssetBundleReference
    {
        public AssetBundle assetBundle;
        public int referenceCount;

        public void RetainReference()
        {
            referenceCount++;
        }
    }

    /// <summary>
    /// Keyed by the path exactly as passed, so one file loaded once by relative path and once by
    /// full path gets two entries; a load and its unload must use the same form.
    /// </summary>
    public static Dictionary<string, AssetBundleReference> assetBundleMap = new Dictionary<string, AssetBundleReference>();

    static Hashtable localAssetConfigJson;
    static string localAssetConfigPath;

    /// <summary>
    /// 路径可以是 persistentDataPath 下的相对路径（以 / 开头），也可以是完整路径；不存在时返回 null
    /// </summary>
    public static AssetBundle GetAssetBundleAtPath(string path)
    {
        AssetBundleReference reference;
        if (assetBundleMap.TryGetValue(path, out reference))
        {
            reference.RetainReference();
            return reference.assetBundle;
        }
        var bundle = AssetBundle.LoadFromFile(FullPath(path));
        if (bundle == null)
        {
            return null;
        }
        reference = new AssetBundleReference { assetBundle = bundle };
        // A newly loaded bundle starts with a count of 1.
        reference.RetainReference();
        assetBundleMap[path] = reference;
        return bundle;
    }

    static string FullPath(string path)
    {
        // Example: "/Song/song_a.assetbundle" becomes persistentDataPath +
        // "/Song/song_a.assetbundle". Relative paths need the leading slash because no separator
        // is inserted.
        return path.StartsWith(Application.persistentDataPath) ? path : Application.persistentDataPath + path;
    }

    public static void UnloadAssetBundleAtPath(string path)
    {
        AssetBundleReference reference;
        if (!assetBundleMap.TryGetValue(path, out reference))
        {
            return;
        }
        if (--reference.referenceCount <= 0)
        {
            // Unload(false) frees the bundle but leaves the objects already loaded from it in
            // place.
            reference.assetBundle.Unload(false);
            assetBundleMap.Remove(path);
        }
    }

    public static void UnloadAssetBundle(AssetBundle bundle)
    {
        if (bundle == null)
        {
            return;
        }
        foreach (var pair in assetBundleMap)
        {
            if (pair.Value.assetBundle == bundle)
            {
                UnloadAssetBundleAtPath(pair.Key);
                // Returns at once because the unload can remove this entry, and continuing the
                // foreach over a changed dictionary would throw.
                return;
            }
        }
    }

    /// <summary>
    /// 谱面解密；没有谱面或无法解密时返回 null
    /// </summary>
    public static string GetBmsText(TextAsset chart)
    {
        return chart == null ? null : EncryptTool.DESDecrypt(chart.text);
    }

    /// <summary>
    /// 安卓分包时游戏包内的文件不能直接读取，需先复制出来
    /// </summary>
    public static bool UseObb()
    {
        return Application.platform == RuntimePlatform.Android;
    }

    public static void CopyForObb(string src, string dst)
    {
        // An existing destination is never overwritten, and a missing source is skipped without
        // error.
        if (File.Exists(dst) || !File.Exists(src))
        {
            return;
        }
        Directory.CreateDirectory(Path.GetDirectoryName(dst));
        File.Copy(src, dst);
    }

    #region 下载配置
    /// <summary>
    /// 服务器的资源配置：baseSource 与 assetBundles（path、type、size、MD5）
    /// </summary>
    public static Hashtable GetAssetConfigJsonByText(string json)
    {
        return MiniJSON.jsonDecode(json) as Hashtable;
    }

    /// <summary>
    /// 本地配置：files（已校验的文件路径与MD5）、updateSong（曲目已下载的版本）
    /// </summary>
    public static Hashtable GetLocalAssetConfigJson()
    {
        string path = Application.persistentDataPath + "/AssetConfig.json";
        // Reloads when nothing is cached or persistentDataPath has changed. An absent or
        // unparsable file gives an empty table, and both sub-tables are created when missing, so
        // Files and callers can cast without checks.
        if (localAssetConfigJson == null || localAssetConfigPath != path)
        {
            localAssetConfigPath = path;
            localAssetConfigJson = File.Exists(path) ? MiniJSON.jsonDecode(File.ReadAllText(path)) as Hashtable : null;
            localAssetConfigJson = localAssetConfigJson ?? new Hashtable();
            if (!(localAssetConfigJson["files"] is Hashtable)) localAssetConfigJson["files"] = new Hashtable();
            if (!(localAssetConfigJson["updateSong"] is Hashtable)) localAssetConfigJson["updateSong"] = new Hashtable();
        }
        return localAssetConfigJson;
    }

    public static void SaveLocalJson()
    {
        File.WriteAllText(Application.persistentDataPath + "/AssetConfig.json", MiniJSON.jsonEncode(GetLocalAssetConfigJson()));
    }

    static Hashtable Files
    {
        get { return (Hashtable)GetLocalAssetConfigJson()["files"]; }
    }

    public static void AddFileMD5(string path, string md5)
    {
        Files[path] = md5;
    }

    public static void DeleteFile(string path)
    {
        Files.Remove(path);
        if (File.Exists(FullPath(path)))
        {
            File.Delete(FullPath(path));
        }
    }

    /// <summary>
    /// 曲目的谱面包与音频（以及有场景资源名时的场景包）都已下载并校验。
    /// 此时保持谱面包加载：各演奏场景先以 Resources.Load 读谱面、后才加载谱面包，谱面须在已加载的包中找到
    /// </summary>
    public static bool HasWholeSongAssetBundle(string bmsCoreName, string sceneAssetName)
    {
        var paths = new List<string> { "/Song/song_" + bmsCoreName + ".assetbundle", "/SongAcb/song_" + bmsCoreName + ".acb" };
        if (!string.IsNullOrEmpty(sceneAssetName))
        {
            paths.Add("/Scene/" + sceneAssetName + ".assetbundle");
        }
        foreach (var path in paths)
        {
            // Each file needs both a record in the files table and the file itself on disk.
            if (!Files.ContainsKey(path) || !File.Exists(FullPath(path))) return false;
        }
        // The chart bundle is loaded here only if it is not yet in the map; an already loaded
        // bundle is not retained again.
        if (!assetBundleMap.ContainsKey(paths[0]))
        {
            GetAssetBundleAtPath(paths[0]);
        }
        return true;
    }
    #endregion
}
