/*
 * Fetches the server's table of song versions once, at Start, and compares it with the versions
 * recorded locally in updateSong.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// 曲目资源更新：启动时向资源服务器取各曲目的最新版本（UpdateSong：曲目名到版本号），
/// 与本地配置 updateSong 中已下载的版本比较
/// </summary>
public class UpdateAssetBundleScript : MonoBehaviour
{
    /// <summary>
    /// This stays empty until the request succeeds, and after a failed request, so every server
    /// version reads 0 and no song needs an update.
    /// </summary>
    Hashtable serverVersions = new Hashtable();

    IEnumerator Start()
    {
        WWW www = new WWW(DownloadSceneScript.downloadCloudUrl + Application.version + "/UpdateSong");
        yield return www;
        if (string.IsNullOrEmpty(www.error))
        {
            serverVersions = MiniJSON.jsonDecode(www.text) as Hashtable ?? new Hashtable();
        }
        else
        {
            Debug.LogWarning("UpdateSong: " + www.error);
        }
    }

    /// <summary>
    /// 服务器上的版本比已下载的新
    /// </summary>
    public bool SongNeedUpdateAssert(string bmsCoreName)
    {
        var updateSong = (Hashtable)AssetBundleManager.GetLocalAssetConfigJson()["updateSong"];
        // Only songs with a locally recorded version can need an update. Example: server 3 and
        // local 2 gives true; equal versions give false.
        return updateSong.ContainsKey(bmsCoreName) && GetSongUpdateInt(bmsCoreName) > System.Convert.ToInt32(updateSong[bmsCoreName]);
    }

    /// <summary>
    /// 服务器上的版本（没有时为 0）
    /// </summary>
    public int GetSongUpdateInt(string bmsCoreName)
    {
        return serverVersions.ContainsKey(bmsCoreName) ? System.Convert.ToInt32(serverVersions[bmsCoreName]) : 0;
    }
}
