/*
 * Prepares the app at launch: it initializes the latency estimator and the Android plugin, caps
 * the frame rate at 60, and keeps the screen awake. It then plays a language-dependent opening
 * movie, leaves a persistent "ComeFromSplash" object and loads SelectSongScene 0.1 s later.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;

public class SplashController : MonoBehaviour
{

    // Use this for initialization
    void Start()
    {
        CriAtomExLatencyEstimator.InitializeModule();
        Application.targetFrameRate = 60;
		Screen.sleepTimeout=-1;
		CameraAdapter.SetTargetResolution();
        MusyncAndroidPluginScript.Init();

        string fileName = "musync_op.mp4";

        if (Application.systemLanguage == SystemLanguage.English)
        {
            fileName = "musynx_op_en.mp4";
        }

        Handheld.PlayFullScreenMovie(fileName, Color.black, FullScreenMovieControlMode.CancelOnInput);

        DontDestroyOnLoad(new GameObject("ComeFromSplash"));
        StartCoroutine(WaitingToFinish());
    }

    IEnumerator WaitingToFinish()
    {
        yield return new WaitForSeconds(0.1f);
        UnityEngine.SceneManagement.SceneManager.LoadScene("SelectSongScene");
    }

}
