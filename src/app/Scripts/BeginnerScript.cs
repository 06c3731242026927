/*
 * Shows the tutorial canvas and steps through the pages, enabling one at a time for pageTime
 * seconds each. When finishedWillLogin is set, it then hides the canvas through GoingToLogin.
 * Overing fades blackImage to opaque black.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// 新手教程：依次显示教程页，结束后（由登录界面打开时）回到登录
/// </summary>
public class BeginnerScript : MonoBehaviour
{
    public GameObject canvasObject;
    public EventSystem eventSystem;
    public Image[] pages;
    public Image blackImage;
    public float pageTime = 3f;
    internal bool finishedWillLogin;

    public IEnumerator Entering()
    {
        canvasObject.SetActive(true);
        for (int i = 0; i < pages.Length; i++)
        {
            for (int j = 0; j < pages.Length; j++)
            {
                // Only page i is shown, and the last page stays enabled after the loop ends.
                pages[j].enabled = j == i;
            }
            Debug.Log("beginner page " + (i + 1) + " / " + pages.Length);
            yield return new WaitForSeconds(pageTime);
        }
        if (finishedWillLogin)
        {
            yield return StartCoroutine(GoingToLogin());
        }
    }

    public IEnumerator GoingToLogin()
    {
        canvasObject.SetActive(false);
        // Clearing the flag means the next showing ends without going to login unless the flag is
        // set again.
        finishedWillLogin = false;
        yield return null;
    }

    /// <summary>
    /// 画面渐黑
    /// </summary>
    public IEnumerator Overing(float time)
    {
        // Input is blocked for the whole fade and re-enabled once the screen is fully black.
        eventSystem.enabled = false;
        for (float timeShift = 0; timeShift < time; timeShift += Time.deltaTime)
        {
            blackImage.color = new Color(0, 0, 0, timeShift / time);
            yield return null;
        }
        blackImage.color = Color.black;
        eventSystem.enabled = true;
    }
}
