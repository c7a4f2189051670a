/*
 * DES encryption of the values kept in the registration ini (the install time), keyed by Key,
 * which SoftwareInfo sets to the hard-disk ID; the result is Base64 text.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace ToolsHelper.RegisterInfo
{
    public static class CustomDESEncode
    {
        private static string _key = "";

        public static string Key
        {
            get { return _key; }
            set { _key = value ?? ""; }
        }

        public static string DesEncrypt(string text)
        {
            // DES takes an 8-byte key: the first 8 characters of Key, padded with '0'; it is the IV too.
            byte[] keyBytes = Encoding.ASCII.GetBytes(_key.PadRight(8, '0').Substring(0, 8));
            using (DESCryptoServiceProvider des = new DESCryptoServiceProvider())
            using (MemoryStream ms = new MemoryStream())
            {
                using (CryptoStream cs = new CryptoStream(ms, des.CreateEncryptor(keyBytes, keyBytes), CryptoStreamMode.Write))
                {
                    byte[] data = Encoding.UTF8.GetBytes(text);
                    cs.Write(data, 0, data.Length);
                }
                return Convert.ToBase64String(ms.ToArray());
            }
        }
    }
}
