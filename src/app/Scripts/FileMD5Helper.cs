/*
 * Hashes a file with MD5 and returns the digest as 32 uppercase hex digits; a missing file gives
 * an empty string.
 */
using System;
using System.IO;
using System.Security.Cryptography;

/// <summary>
/// 文件MD5（大写十六进制）
/// </summary>
public static class FileMD5Helper
{
    public static string GenerateFileMD5Upper(string filePath)
    {
        if (!File.Exists(filePath))
        {
            return string.Empty;
        }
        using (var md5 = MD5.Create())
        using (var stream = File.OpenRead(filePath))
        {
            // BitConverter writes the bytes as dash-separated pairs such as "0A-1B", and the
            // dashes are removed here.
            return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", string.Empty).ToUpper();
        }
    }
}
