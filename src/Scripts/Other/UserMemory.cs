/*
 * Holds purchases, per-song best sync numbers and per-song speed stalls in memory, and stores them
 * as one signed string in PlayerPrefs. Every public accessor first calls Load, which reads the
 * save once, on first use, through SwitchUserMemory. Calling SwitchUserMemory again rereads it.
 * Each change except UpdateSpeedStall calls Save, which writes a new signature line followed by
 * the three record lines. CheckDamage recomputes that signature from the stored body and compares
 * the two.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

/// <summary>
/// 存档：已购买的商品、各曲目最佳同步率与速度档位，保存在 PlayerPrefs "saveContent"（带签名，改动过的存档不被读取）
/// </summary>
public static class UserMemory
{
    const string SaveKey = "saveContent";
    const string SignKey = "MusyncUserMemory";

    static List<string> purchaseIds = new List<string>();
    static Dictionary<int, int> syncNumbers = new Dictionary<int, int>();
    static Dictionary<int, int> speedStalls = new Dictionary<int, int>();
    /// <summary>
    /// This is set before the save is read, so an empty or damaged save still counts as loaded and
    /// leaves the records empty; the next Save then writes over it.
    /// </summary>
    static bool loaded;

    /// <summary>
    /// 版本号去掉点（如 1.9.6 为 196）
    /// </summary>
    public static int AppVersion
    {
        get
        {
            int version;
            // Example: "1.9.6" gives 196. A version string that does not parse gives 0.
            int.TryParse(Application.version.Replace(".", string.Empty), out version);
            return version;
        }
    }

    /// <summary>
    /// 按键数：4 为四键布局，其余为六键
    /// </summary>
    public static int ButtonNumber = 6;

    public static bool PlayVsync = false;

    #region 存取
    /// <summary>
    /// 登录或切换账号后读取当前存档
    /// </summary>
    public static void SwitchUserMemory()
    {
        purchaseIds = new List<string>();
        syncNumbers = new Dictionary<int, int>();
        speedStalls = new Dictionary<int, int>();
        loaded = true;
        string content = PlayerPrefs.GetString(SaveKey, string.Empty);
        if (string.IsNullOrEmpty(content))
        {
            return;
        }
        if (CheckDamage())
        {
            Debug.LogWarning("saveContent damaged, not loaded");
            return;
        }
        // lines[0] is the signature, and CheckDamage has already ensured there are exactly four
        // lines.
        string[] lines = content.Split('\n');
        foreach (var id in lines[1].Split('\t'))
        {
            if (!string.IsNullOrEmpty(id)) purchaseIds.Add(id);
        }
        ReadRecords(lines[2], syncNumbers);
        ReadRecords(lines[3], speedStalls);
    }

    static void Load()
    {
        if (!loaded) SwitchUserMemory();
    }

    /// <summary>
    /// Each field is "songId:value", so "12:9850" stores 9850 under song 12. Malformed fields are
    /// skipped, and a repeated song id keeps its last value.
    /// </summary>
    static void ReadRecords(string line, Dictionary<int, int> records)
    {
        foreach (var record in line.Split('\t'))
        {
            var pair = record.Split(':');
            int songId, value;
            if (pair.Length == 2 && int.TryParse(pair[0], out songId) && int.TryParse(pair[1], out value)) records[songId] = value;
        }
    }

    static string WriteRecords(Dictionary<int, int> records)
    {
        var parts = new List<string>();
        foreach (var pair in records) parts.Add(pair.Key + ":" + pair.Value);
        return string.Join("\t", parts.ToArray());
    }

    static string Sign(string body)
    {
        using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(SignKey)))
        {
            return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(body)));
        }
    }

    /// <summary>
    /// 存档格式：首行签名，其后为购买记录、最佳同步率、速度档位各一行
    /// </summary>
    public static void Save()
    {
        Load();
        string body = string.Join("\t", purchaseIds.ToArray()) + "\n" + WriteRecords(syncNumbers) + "\n" + WriteRecords(speedStalls);
        // The signature goes on the first line, and the body after it is exactly the text
        // CheckDamage hashes, so both must be built from the same string.
        PlayerPrefs.SetString(SaveKey, Sign(body) + "\n" + body);
    }

    /// <summary>
    /// 存档损坏或被改动
    /// </summary>
    public static bool CheckDamage()
    {
        string content = PlayerPrefs.GetString(SaveKey, string.Empty);
        int split = content.IndexOf('\n');
        // A save with no newline, or with anything other than one signature line plus three record
        // lines, counts as damaged; an empty save does too.
        if (split < 0 || content.Split('\n').Length != 4)
        {
            return true;
        }
        return content.Substring(0, split) != Sign(content.Substring(split + 1));
    }
    #endregion

    #region 购买记录
    /// <summary>
    /// exact 只认存档中的这一记录；否则整包（记录是它的前缀，如曲包之于其中曲目、HOUSE0 之于 HOUSE01）
    /// 与服务器的限时试用也算拥有
    /// </summary>
    public static bool HasPurchaseId(string productId, bool exact = false)
    {
        Load();
        if (string.IsNullOrEmpty(productId))
        {
            return false;
        }
        if (purchaseIds.Contains(productId))
        {
            return true;
        }
        if (exact)
        {
            return false;
        }
        // Prefix match: owning "ABC" also makes "ABC01" owned.
        foreach (var id in purchaseIds)
        {
            if (productId.StartsWith(id)) return true;
        }
        // Last of all, an id listed in SongInfoCore.limitTryProductIds counts as owned when that
        // array is set.
        return SongInfoCore.limitTryProductIds != null && Array.IndexOf(SongInfoCore.limitTryProductIds, productId) >= 0;
    }

    public static bool HasAPurchaseId()
    {
        Load();
        return purchaseIds.Count > 0;
    }

    /// <summary>
    /// 拥有任一主题场景
    /// </summary>
    public static bool HasPurchaseTheme()
    {
        // Each of these checks can also succeed through a prefix or a limited trial.
        return HasPurchaseId("HOUSE01") || HasPurchaseId("UNIVERSE01") || HasPurchaseId("JAPAN01") || HasPurchaseId("STAGE01");
    }

    /// <summary>
    /// 以优惠买过主题（00SP 标记）而未拥有 00 时，00 可打折
    /// </summary>
    public static bool CanDiscountFriend()
    {
        Load();
        return !purchaseIds.Contains("00") && purchaseIds.Exists(id => id.StartsWith("00SP"));
    }

    public static void AddPurchaseId(string productId)
    {
        Load();
        // Empty and duplicate ids return without saving.
        if (string.IsNullOrEmpty(productId) || purchaseIds.Contains(productId))
        {
            return;
        }
        purchaseIds.Add(productId);
        Save();
    }

    public static void RemovePurchaseId(string productId)
    {
        Load();
        // Removes only the first exact match, and saves even when nothing was removed.
        purchaseIds.Remove(productId);
        Save();
    }

    public static void RemoveAllPurchaseId()
    {
        Load();
        purchaseIds.Clear();
        Save();
    }
    #endregion

    #region 成绩与设置
    public static int GetSyncNumber(int songId)
    {
        Load();
        int syncNumber;
        return syncNumbers.TryGetValue(songId, out syncNumber) ? syncNumber : 0;
    }

    public static void SaveSyncNumber(int songId, int syncNumber)
    {
        Load();
        // Overwrites any stored value, so the caller must decide whether the new number is better.
        syncNumbers[songId] = syncNumber;
        Save();
    }

    /// <summary>
    /// 没有记录时为 0
    /// </summary>
    public static int GetSpeedStall(int songId)
    {
        Load();
        int speedStall;
        return speedStalls.TryGetValue(songId, out speedStall) ? speedStall : 0;
    }

    public static void UpdateSpeedStall(int songId, int speedStall)
    {
        Load();
        // Changes memory only; the value reaches PlayerPrefs with the next Save made by any other
        // change.
        speedStalls[songId] = speedStall;
    }
    #endregion
}
