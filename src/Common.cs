using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace ElriVik
{
    public static class Common
    {
        // AES-256-CBC key and IV of the passwords that dbinfo.dat and the profiles store.
        private static readonly byte[] Key = Encoding.ASCII.GetBytes("ElriVikDsrsCentralDbPasswordKey1");
        private static readonly byte[] IV = Encoding.ASCII.GetBytes("ElriVikDsrsIV016");

        /// <summary>
        /// The folder that holds ElriVik.exe, without a trailing separator.
        /// </summary>
        public static string GetCurrentPath
        {
            get
            {
                return Path.GetDirectoryName(typeof(Common).Assembly.Location);
            }
        }

        /// <summary>
        /// Base64 of AES-CBC/PKCS7 ciphertext back to its UTF-8 text. Null or empty gives empty.
        /// </summary>
        public static string DecryptString(string cipherText)
        {
            if (string.IsNullOrEmpty(cipherText))
            {
                return string.Empty;
            }
            byte[] cipherBytes = Convert.FromBase64String(cipherText);
            using (Aes aes = Aes.Create())
            {
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                using (ICryptoTransform decryptor = aes.CreateDecryptor(Key, IV))
                {
                    byte[] plainBytes = decryptor.TransformFinalBlock(cipherBytes, 0, cipherBytes.Length);
                    return Encoding.UTF8.GetString(plainBytes);
                }
            }
        }
    }
}
