/*
 * Swaps the song select's current hard entry for its IN-difficulty entry and back. InModeEnter
 * remembers the hard entry and the package it changed, and InModeEndPrepare puts that entry back.
 * While inPackage is set IN mode is on, so a second enter is ignored, and an end without an enter
 * only hides the hint. PlayerPrefs "IsHard" is 2 in IN mode and 1 after leaving it.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// IN 难度：选曲界面 hard 列表之上的一层。有 IN 难度的 hard 曲目显示提示；进入后当前曲目换成它的 IN 难度，
/// 移开这首曲目即退出
/// </summary>
public class INModeScript : MonoBehaviour
{
    public SelectSongController selectSongController;
    public INModeLightScript inModeLightScript;
    /// <summary>
    /// 有 IN 难度时显示的提示
    /// </summary>
    public GameObject inModeHint;

    /// <summary>
    /// Filled from outside; entries are matched to hard entries by bmsCoreName only.
    /// </summary>
    internal List<SongInfoCore> songInfoCoreInList = new List<SongInfoCore>();
    SongInfoPackageScript inPackage;
    SongInfoCore hardCore;

    public void InModePrepare()
    {
        // The hint shows only while IN mode is off.
        inModeHint.SetActive(inPackage == null);
    }

    public void InModeEndPrepare()
    {
        inModeHint.SetActive(false);
        if (inPackage == null)
        {
            return;
        }
        inPackage.Reset(hardCore);
        inPackage = null;
        inModeLightScript.ExitInModeLight();
        PlayerPrefs.SetInt("IsHard", 1);
    }

    /// <summary>
    /// 进入 IN 难度（从结算返回时，回到刚玩过的 IN 曲目）
    /// </summary>
    public void InModeEnter(bool fromSettlement)
    {
        if (fromSettlement)
        {
            selectSongController.BackFromSettlement();
        }
        // BackFromSettlement runs first, so the songIndex read here reflects what it restored.
        var package = selectSongController.GetSongInfoPackageByIndex(selectSongController.songIndex);
        var inCore = songInfoCoreInList.Find(core => core.bmsCoreName == package.songInfoCore.bmsCoreName);
        // A song with no IN entry, or IN mode already on, leaves everything unchanged.
        if (inCore == null || inPackage != null)
        {
            return;
        }
        inModeHint.SetActive(false);
        hardCore = package.songInfoCore;
        inPackage = package;
        package.Reset(inCore);
        package.ShowSongInfoImmediately();
        // IN 的云层与音效在进入 IN 难度前未激活
        inModeLightScript.gameObject.SetActive(true);
        inModeLightScript.EnterInModeLight();
        PlayerPrefs.SetInt("IsHard", 2);
        Debug.Log("IN mode " + inCore.RealName);
    }

    public void InModeSelectCurrentSong()
    {
        inModeLightScript.InModeSelectCurrentSong();
    }

    public void InModeSelectCurrentSongBack()
    {
        inModeLightScript.InModeSelectCurrentSongBack();
    }

    public void StartSong()
    {
        // Disabling the behaviour stops Unity from calling its Update once the song starts.
        inModeLightScript.enabled = false;
    }
}
