/*
 * Chooses and plays the background video behind a song. SetBmsName points the CriMana player at a
 * looping default clip or at a per-song clip, copying the file out of streaming assets when
 * AssetBundleManager reports OBB use, and sizes it for the screen ratio. The per-song clip is only
 * prepared and kept hidden; PlayBga later starts it and seeks to pvSeekPosition. Enter runs a
 * scale-in animation, Update keeps the video paused while bgaFreeze is set and hides it when it
 * ends, and Pause and Resume follow the game's pause.
 */
using UnityEngine;
using System.Collections;

public class UIH_MovieController : MonoBehaviour
{
	public Transform movieParentTrans;
	public CriManaMovieController moviePlayer;
	public MeshRenderer moviePlayerRenderer;
	public SpriteRenderer bgRenderer;
	internal bool noPV;
	internal bool bgaFreeze;
    /// <summary>
    /// Seek target used by PlayBga; stays 0 unless the per-song clip sets it.
    /// </summary>
    int pvSeekPosition = 0;
	internal void SetBmsName(string bmsCoreName)
	{
		string filepath = "UIH_movie/UIH_backgroundVideo0.usm";
		bgRenderer.enabled = false;
		// With no PV or a frozen BGA the name is dropped, so the switch falls through to the
		// default looping clip.
		bmsCoreName = noPV || bgaFreeze ? null : bmsCoreName;
		switch (bmsCoreName) {
			case "altros":
				filepath = "UIH_movie/UIH_backgroundVideo_altros.usm";
				moviePlayer.player.SetFile (null, filepath);
				if (AssetBundleManager.UseObb ()) {
					try{
						var obbfilepath = Application.persistentDataPath + "/" + filepath;
						AssetBundleManager.CopyForObb (Application.streamingAssetsPath+"/" + filepath, obbfilepath);
						moviePlayer.player.SetFile(null, obbfilepath);
					}catch{
						var obbfilepath = Application.persistentDataPath + "/" + filepath;
						AssetBundleManager.CopyForObb (Application.streamingAssetsPath+"/" + filepath, obbfilepath);
						moviePlayer.player.SetFile(null, obbfilepath);
					}
				}
				// Kept invisible until PlayBga restores the scale; Prepare loads the clip without
				// starting it.
				movieParentTrans.localScale = Vector3.zero;
				moviePlayerRenderer.enabled = false;
				pvSeekPosition = 12;
				moviePlayer.player.Prepare ();
				switch (CameraAdapter.GetRatioTypeWithRegular ()) {
				case CameraAdapter.ScreenRatioType.IPad_43:
					moviePlayer.transform.localScale = new Vector3 (2669, 1, 1500);
					break;
				case CameraAdapter.ScreenRatioType.IPhone4_32:
					moviePlayer.transform.localScale = new Vector3 (2311, 1, 1300);
					break;
				case CameraAdapter.ScreenRatioType.MIX_189:
					moviePlayer.transform.localScale = new Vector3 (2192, 1, 1233);
					break;
				case CameraAdapter.ScreenRatioType.IPhoneX_199:
					moviePlayer.transform.localScale = new Vector3 (2368, 1, 1332);
					break;
				case CameraAdapter.ScreenRatioType.Quan:
					moviePlayer.transform.localScale = new Vector3 (2970, 1, 1800);
					break;
				}
				break;
			default:
			moviePlayer.player.SetFile (null, filepath);
			if (AssetBundleManager.UseObb ()) {
				try{
					// Looks three directory levels above the persistent data path for .usm files
					// already present; the copy runs only if none are found or the target file is
					// missing, and any exception falls back to an unconditional copy.
					string obbDirectory = System.IO.Path.GetDirectoryName (System.IO.Path.GetDirectoryName (System.IO.Path.GetDirectoryName(Application.persistentDataPath)));
					obbDirectory = System.IO.Path.Combine (obbDirectory, "data/com.welnovo.musync.googleplay/files/UIH_movie");
					var searchFiles = System.IO.Directory.GetFiles(obbDirectory, "*.usm");
					var obbfilepath = Application.persistentDataPath + "/" + filepath;
					if(searchFiles.Length == 0 || !System.IO.File.Exists(obbfilepath))
					{
						AssetBundleManager.CopyForObb (Application.streamingAssetsPath+"/" + filepath, obbfilepath);
					}
					moviePlayer.player.SetFile(null, obbfilepath);
				}catch{
					var obbfilepath = Application.persistentDataPath + "/" + filepath;
					AssetBundleManager.CopyForObb (Application.streamingAssetsPath+"/" + filepath, obbfilepath);
					moviePlayer.player.SetFile(null, obbfilepath);
				}
			}
			moviePlayer.loop = true;
			moviePlayer.player.Start ();
				// Screen ratios not listed here keep the current position and scale.
				switch (CameraAdapter.GetRatioTypeWithRegular ()) {
				case CameraAdapter.ScreenRatioType.IPad_43:
					moviePlayer.transform.localPosition = new Vector3 (0, -8200, 0);
					moviePlayer.transform.localScale = new Vector3 (4088, 1, 2300);
					break;
				case CameraAdapter.ScreenRatioType.IPhone4_32:
					moviePlayer.transform.localPosition = new Vector3 (0, -6600, 0);
					moviePlayer.transform.localScale = new Vector3 (3200, 1, 1800);
					break;
				case CameraAdapter.ScreenRatioType.MIX_189:
					moviePlayer.transform.localPosition = new Vector3 (0, -4449, 0);
					moviePlayer.transform.localScale = new Vector3 (2300, 1, 1230);
					break;
				case CameraAdapter.ScreenRatioType.IPhoneX_199:
					moviePlayer.transform.localPosition = new Vector3 (0, -6600, 0);
					moviePlayer.transform.localScale = new Vector3 (3200, 1, 1800);
					break;
				}
				break;
		}
	}

	internal void Enter()
	{
		StartCoroutine (EnteringEffectMovie (2.7f));
	}
	/// <summary>
	/// Multiplies two tween factors each frame: the first applies only during the first half of the
	/// time, the second over the whole time. On Quan screens x is widened by 1.53. Time.deltaTime
	/// does not advance while timeScale is 0, so the animation holds during a pause.
	/// </summary>
	IEnumerator EnteringEffectMovie(float time)
	{
		float timeShift = 0;
		while (timeShift < time) {
			float scale = 1;
			float progress1 = timeShift / (time / 2);
			if (progress1 < 1) {
				scale = 2 - 1 * Musync.SimpleTween.PowFastInSlowOut (5, progress1);
			}
			float progress2 = timeShift / time;
			scale *= 2 - Musync.SimpleTween.SinFastInSlowOut (progress2);
			if (CameraAdapter.GetRatioTypeWithRegular () == CameraAdapter.ScreenRatioType.Quan) {
				movieParentTrans.localScale = new Vector3 (1.53f * scale, 1 * scale, 1 * scale);
			} else {
				movieParentTrans.localScale = Vector3.one * scale;
			}
			yield return null;
			timeShift += Time.deltaTime;
		}
		// The loop stops on a frame whose progress was still below 1, so the final scale is set
		// exactly here.
		if (CameraAdapter.GetRatioTypeWithRegular () == CameraAdapter.ScreenRatioType.Quan) {
			movieParentTrans.localScale = new Vector3 (1.53f, 1, 1);
		} else {
			movieParentTrans.localScale = Vector3.one;
		}
	}


	// Update is called once per frame
	void Update ()
	{
		// Pauses again on every frame it finds the clip playing, so a clip started while frozen is
		// halted at once.
		if (bgaFreeze) {
			if (moviePlayer.player.status == CriMana.Player.Status.Playing) {
				moviePlayer.player.Pause (true);
			}
		}
		if (moviePlayer.player.status == CriMana.Player.Status.PlayEnd) {
			movieParentTrans.localScale = Vector3.zero;
		}
	}
	internal void PlayBga(long playTicks)
	{
		// Only a clip that is not already playing is started, so repeated calls do not seek back
		// to pvSeekPosition.
		if (moviePlayer.player.status != CriMana.Player.Status.Playing) {
			movieParentTrans.localScale = Vector3.one;
			moviePlayer.player.Start ();
			moviePlayer.player.SetSeekPosition (pvSeekPosition);
		}
	}
	internal void Pause(long playTicks)
	{
		moviePlayer.player.Pause(true);
	}
	internal void Resume(long playTicks)
	{
		// A frozen BGA stays paused when the game resumes.
		if (!bgaFreeze) {
			moviePlayer.player.Pause (false);
		}
	}
}
