/*
 * Decrypts DES-encrypted song lists and charts, derives a key from an account and a device, and
 * checks song-list signatures against the embedded RSA public key. DESDecrypt and
 * RSAVerifySongList turn format and cryptographic errors into null or false, so callers test the
 * result instead of catching exceptions. The cipher text, the content and the signature are
 * trimmed first, so whitespace or newlines around them don't change the result.
 */
using System;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// 加密工具：曲目列表与谱面的DES解密、曲目列表的RSA签名校验、按账号与设备生成的密钥
/// </summary>
public static class EncryptTool
{
    /// <summary>
    /// 内置DES密钥（曲目列表、谱面）
    /// </summary>
    const string DefaultKey = "MusyncKy";

    /// <summary>
    /// 曲目列表签名公钥（私钥不在游戏中）
    /// </summary>
    const string SongListPublicKey =
        "-----BEGIN PUBLIC KEY-----\n"
        + "MIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEAtcMx5p7L88rczhgJAzJu\n"
        + "vsr93pL+RH5xHZ8cULCraKsBOiWout0FLEKerb+iPuOdWS77TVmokrcLYt/L9RJd\n"
        + "ukWkk4uaQJJIcFxwP0k7duOtyKKyL6uLXEdgLzDtD1FoF5kDIsrq9DYLPZ/8pehj\n"
        + "/Yz9451vHR2Bu7yolXmvMOhErYuV8QFis4ER+JsxzSNxD4fLQQtWv4mi7a2GjV+P\n"
        + "pF/NqN791A6eQNOGN0USBWE1pyEUtik530mZsNsgv+dUUpGjSdSO8r1SYAXbLsTQ\n"
        + "SGBXuH3a4YMbewTivlv0zxQKCqpiLHTmpwrIKjMbZLjnY0QG1BpldI6rFDGJ4S5i\n"
        + "CwIDAQAB\n"
        + "-----END PUBLIC KEY-----\n";

    public static string DESDecrypt(string cipher)
    {
        return DESDecrypt(cipher, DefaultKey);
    }

    /// <summary>
    /// Base64密文按DES-CBC（向量同密钥）解密为UTF-8文本；空、格式错误或密钥不对时返回null
    /// </summary>
    public static string DESDecrypt(string cipher, string key)
    {
        if (string.IsNullOrEmpty(cipher) || string.IsNullOrEmpty(key))
        {
            return null;
        }
        try
        {
            byte[] keyBytes = KeyBytes(key);
            using (var des = DES.Create())
            {
                // The same eight bytes serve as key and IV, so the data only decrypts if the
                // encrypting side used them for both.
                des.Key = keyBytes;
                des.IV = keyBytes;
                byte[] data = Convert.FromBase64String(cipher.Trim());
                // A wrong key or damaged data usually shows up as a padding error here, which the
                // CryptographicException handler turns into null.
                byte[] plain = des.CreateDecryptor().TransformFinalBlock(data, 0, data.Length);
                // UTF-8 decoding does not throw on invalid bytes; they come back as replacement
                // characters.
                return Encoding.UTF8.GetString(plain);
            }
        }
        catch (FormatException)
        {
            return null;
        }
        catch (CryptographicException)
        {
            return null;
        }
    }

    static byte[] KeyBytes(string key)
    {
        // The key's UTF-8 bytes are cut or zero-padded to eight: "abc" becomes its three bytes
        // followed by five zeros, and a multibyte character counts as several bytes.
        byte[] keyBytes = new byte[8];
        byte[] source = Encoding.UTF8.GetBytes(key);
        Array.Copy(source, keyBytes, Math.Min(8, source.Length));
        return keyBytes;
    }

    /// <summary>
    /// 账号与设备的密钥：二者MD5的前8位
    /// </summary>
    public static string GetOpenIdKey(string openId, string deviceId)
    {
        using (var md5 = MD5.Create())
        {
            // A null id counts as empty, and the two are joined with nothing between them before
            // hashing.
            byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes((openId ?? string.Empty) + (deviceId ?? string.Empty)));
            // BitConverter writes uppercase hex with dashes, so once they are removed the eight
            // characters are the first four bytes of the hash.
            return BitConverter.ToString(hash).Replace("-", string.Empty).Substring(0, 8);
        }
    }

    /// <summary>
    /// 校验曲目列表密文的签名（SHA256，PKCS#1，Base64）
    /// </summary>
    public static bool RSAVerifySongList(string content, string signature)
    {
        if (string.IsNullOrEmpty(content) || string.IsNullOrEmpty(signature))
        {
            return false;
        }
        try
        {
            using (var rsa = RSA.Create())
            {
                rsa.ImportFromPem(SongListPublicKey);
                // The signature is checked over the trimmed content's UTF-8 bytes, so the signer
                // must have signed text without surrounding whitespace.
                return rsa.VerifyData(Encoding.UTF8.GetBytes(content.Trim()), Convert.FromBase64String(signature.Trim()),
                    HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            }
        }
        catch (FormatException)
        {
            return false;
        }
        catch (CryptographicException)
        {
            return false;
        }
    }
}
