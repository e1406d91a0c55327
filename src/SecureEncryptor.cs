/*
 * Stores strings in PlayerPrefs as the Base64 of their AES-CBC ciphertext, under the key and iv
 * given to the constructor; ints go through their decimal text, so GetInt and SetInt reuse the
 * string pair.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

/// <summary>
/// Keeps values in PlayerPrefs, AES-encrypted with the key and iv it is given.
/// </summary>
public class SecureEncryptor
{
    private Aes aes = Aes.Create();

    public SecureEncryptor(string key, byte[] iv)
    {
        // The key's UTF-8 bytes must number 16, 24 or 32, the AES key sizes, or setting Key
        // throws.
        aes.Key = Encoding.UTF8.GetBytes(key);
        aes.IV = iv;
    }

    public string GetString(string key, string defaultValue)
    {
        string stored = PlayerPrefs.GetString(key, null);
        if (stored == null)
            return defaultValue;
        return Encoding.UTF8.GetString(aes.DecryptCbc(Convert.FromBase64String(stored), aes.IV));
    }

    public void SetString(string key, string value)
    {
        PlayerPrefs.SetString(key, Convert.ToBase64String(aes.EncryptCbc(Encoding.UTF8.GetBytes(value), aes.IV)));
    }

    public int GetInt(string key, int defaultValue)
    {
        // A missing key returns the default's text, which parses back to the default.
        return int.Parse(GetString(key, defaultValue.ToString()));
    }

    public void SetInt(string key, int value)
    {
        SetString(key, value.ToString());
    }
}
