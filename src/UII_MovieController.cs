/*
 * Sets up and controls the background movie during play. SetBmsName picks the file. The "uiipv"
 * name gets its own movie, prepared with its renderer hidden and seeking to 12 when PlayBga starts
 * it. Any other name, including null when noPV or bgaFreeze is set, loops the default movie,
 * starts it at once and slows it for long songs. When the app uses an OBB, the movie is copied
 * into persistent data and played from there. Update pauses frozen playback and hides a finished
 * movie, and Resume leaves a frozen movie paused.
 */
using UnityEngine;
using CriMana;
using System.IO;

/// <summary>
/// 游戏中的背景视频
/// </summary>
public class UII_MovieController : MonoBehaviour
{
    public Transform movieParentTrans;
    public CriManaMovieController moviePlayer;
    public MeshRenderer moviePlayerRenderer;

    /// <summary>
    /// Both must be set before SetBmsName, which reads them.
    /// </summary>
    internal bool noPV;
    internal bool bgaFreeze;
    /// <summary>
    /// Seek position used by PlayBga: 12 after the named branch, otherwise whatever it last held,
    /// which is 0 at first.
    /// </summary>
    int pvSeekPosition;

    internal void SetBmsName(string bmsCoreName, int songLength)
    {
        string usmPath = "UII_movie/UII_backgroundVideo0.usm";

        // A null name matches no case below and so takes the default movie.
        bmsCoreName = noPV || bgaFreeze ? null : bmsCoreName;

        // The two wide ratio types enlarge the movie parent by 1.53.
        if (CameraAdapter.GetRatioTypeWithRegular() == CameraAdapter.ScreenRatioType.Quan
            || CameraAdapter.GetRatioTypeWithRegular() == CameraAdapter.ScreenRatioType.IPad_20_9)
        {
            movieParentTrans.localScale = new Vector3(1.53f, 1.53f, 1.0f);
        }
        else
        {
             movieParentTrans.localScale = Vector3.one;
        }

        switch (bmsCoreName)
        {
            case "uiipv":
                usmPath = "UII_movie/UII_backgroundVideo_altros.usm";
                moviePlayer.player.SetFile(null, usmPath);

                if (AssetBundleManager.UseObb())
                {
                    string obbPath = Application.persistentDataPath + "/" + usmPath;
                    AssetBundleManager.CopyForObb(Application.streamingAssetsPath + "/" + usmPath, obbPath);
                    moviePlayer.player.SetFile(null, obbPath);
                }

                moviePlayerRenderer.enabled = false;

                pvSeekPosition = 12;

                moviePlayer.player.Prepare();

                // Ratio types not listed keep the existing scale.
                switch (CameraAdapter.GetRatioTypeWithRegular())
                {
                    case CameraAdapter.ScreenRatioType.IPad_43:
                        moviePlayer.transform.localScale = new Vector3(-2669f, 1f, -1500f);
                        break;
                    case CameraAdapter.ScreenRatioType.IPhone4_32:
                        moviePlayer.transform.localScale = new Vector3(-2311f, 1f, -1300f);
                        break;
                    case CameraAdapter.ScreenRatioType.MIX_189:
                        moviePlayer.transform.localScale = new Vector3(-2192f, 1f, -1233f);
                        break;
                    case CameraAdapter.ScreenRatioType.IPhoneX_199:
                        moviePlayer.transform.localScale = new Vector3(-2368f, 1f, -1332f);
                        break;
                }
                break;
            default:
                moviePlayer.player.SetFile(null, usmPath);

                if (AssetBundleManager.UseObb())
                {
                    try
                    {
                        // Goes three directories up from persistentDataPath and joins a fixed
                        // relative path. The default movie is copied only when no file of that
                        // name is found there.
                        string obbFilesPath = Path.GetDirectoryName(Path.GetDirectoryName(Path.GetDirectoryName(Application.persistentDataPath)));
                        obbFilesPath = Path.Combine(obbFilesPath, "data/com.welnovo.musync.googleplay/files/UII_movie");
                        string obbPath = Application.persistentDataPath + "/" + usmPath;
                        if (Directory.GetFiles(obbFilesPath, "UII_backgroundVideo0.usm").Length == 0)
                        {
                            AssetBundleManager.CopyForObb(Application.streamingAssetsPath + "/" + usmPath, obbPath);
                        }
                        moviePlayer.player.SetFile(null, obbPath);
                    }
                    catch
                    {
                        string obbPath = Application.persistentDataPath + "/" + usmPath;
                        AssetBundleManager.CopyForObb(Application.streamingAssetsPath + "/" + usmPath, obbPath);
                        moviePlayer.player.SetFile(null, obbPath);
                    }
                }

                moviePlayer.loop = true;
                moviePlayer.player.Start();

                // A songLength of 300 gives a speed of 0.5; 150 or less plays at normal speed.
                moviePlayer.player.SetSpeed(songLength > 150 ? 150f / songLength : 1f);
                
                // Ratio types not listed keep the current position and scale.
                switch (CameraAdapter.GetRatioTypeWithRegular())
                {
                    case CameraAdapter.ScreenRatioType.IPad_43:
                        moviePlayer.transform.localPosition = new Vector3(0f, -6649f, 0f);
                        moviePlayer.transform.localScale = new Vector3(-3500f, 1f, -1969f);
                        break;
                    case CameraAdapter.ScreenRatioType.IPhone4_32:
                        moviePlayer.transform.localPosition = new Vector3(0f, -6600f, 0f);
                        moviePlayer.transform.localScale = new Vector3(-3200f, 1f, -1800f);
                        break;
                    case CameraAdapter.ScreenRatioType.MIX_189:
                        moviePlayer.transform.localPosition = new Vector3(0f, -4449f, 0f);
                        moviePlayer.transform.localScale = new Vector3(-2300f, 1f, -1230f);
                        break;
                    case CameraAdapter.ScreenRatioType.IPhoneX_199:
                        moviePlayer.transform.localPosition = new Vector3(0f, -7280f, 0f);
                        moviePlayer.transform.localScale = new Vector3(-3200f, 1f, -1800f);
                        break;
                }
                break;
        }
    }

    private void Update()
    {
        if (bgaFreeze && moviePlayer.player.status == Player.Status.Playing)
        {
            moviePlayer.player.Pause(true);
        }

        // A finished movie is hidden by zero scale; PlayBga restores the scale on the next start.
        if (moviePlayer.player.status == Player.Status.PlayEnd)
        {
            movieParentTrans.localScale = Vector3.zero;
        }
    }

    internal void PlayBga(long playTicks)
    {
        // Restarts only when the movie is not already playing, then seeks to pvSeekPosition.
        if (moviePlayer.player.status != Player.Status.Playing)
        {
            movieParentTrans.localScale = Vector3.one;
            moviePlayer.player.Start();
            moviePlayer.player.SetSeekPosition(pvSeekPosition);
        }
    }

    internal void Pause(long playTicks)
    {
        moviePlayer.player.Pause(true);
    }

    internal void Resume(long playTicks)
    {
        // A frozen movie stays paused.
        if (!bgaFreeze)
        {
            moviePlayer.player.Pause(false);
        }
    }
}
