/*
 * Encrypts text to Base64 and decrypts it back with AES, using a key and IV fixed in the class, so
 * AesDecrypt can reverse only output that AesEncrypt made with these same bytes. Null or empty
 * input gives empty output in both directions, and AesDecrypt also gives empty output for input
 * that is not Base64 or does not decrypt.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace JX3NetAssist
{
    /// <summary>
    /// AES of the account and zone remembered in the registry: UTF-8 text in, Base64 text out.
    /// </summary>
    public static class Crypto
    {
        /// <summary>
        /// These are 32 ASCII bytes, so Aes runs as AES-256. CreateEncryptor and CreateDecryptor
        /// use this key instead of the random key that Aes.Create makes.
        /// </summary>
        private static readonly byte[] key = Encoding.ASCII.GetBytes("JX3NetAssist.RememberMe.Key.2026");
        /// <summary>
        /// This is 16 bytes, the AES block size, which an IV must match in the default CBC mode.
        /// </summary>
        private static readonly byte[] iv = Encoding.ASCII.GetBytes("JX3NetAssist.IV.");

        public static string AesEncrypt(string text)
        {
            if (String.IsNullOrEmpty(text))
            {
                return "";
            }
            using (Aes aes = Aes.Create())
            using (ICryptoTransform encryptor = aes.CreateEncryptor(key, iv))
            {
                // With the default PKCS7 padding, the output is a whole number of 16-byte blocks.
                // For example, "玩家alice" is 11 UTF-8 bytes, which pads to 16 bytes and becomes 24
                // Base64 characters.
                byte[] data = Encoding.UTF8.GetBytes(text);
                return Convert.ToBase64String(encryptor.TransformFinalBlock(data, 0, data.Length));
            }
        }

        // empty where the text is null, empty or does not decrypt
        public static string AesDecrypt(string text)
        {
            if (String.IsNullOrEmpty(text))
            {
                return "";
            }
            try
            {
                using (Aes aes = Aes.Create())
                using (ICryptoTransform decryptor = aes.CreateDecryptor(key, iv))
                {
                    byte[] data = Convert.FromBase64String(text);
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, 0, data.Length));
                }
            }
            catch (Exception)
            {
                return "";
            }
        }
    }
}
