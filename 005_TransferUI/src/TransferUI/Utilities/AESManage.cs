using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace TransferUI.Utilities
{
    /// <summary>
    /// AES (256 bit, CBC) of the short texts the program keeps in its config files: the trial
    /// counters and flags, and the check text of the affiliate file. The key comes from a password
    /// text: DefaultKey until SetAESPasswordKey is called with another one.
    /// </summary>
    public static class AESManage
    {
        private static string _defaultKey = "YOUR_AES_KEY_PLACEHOLDER";
        private static byte[] _key = null;
        private static byte[] _iv = null;

        /// <summary>
        /// 默认密码
        /// </summary>
        public static string DefaultKey
        {
            get { return _defaultKey; }
            set { _defaultKey = value; }
        }

        /// <summary>
        /// 设置加密密码
        /// </summary>
        /// <param name="passwordKey">密码</param>
        public static void SetAESPasswordKey(string passwordKey)
        {
            if (string.IsNullOrEmpty(passwordKey))
            {
                passwordKey = DefaultKey;
            }
            byte[] key = new byte[32];
            byte[] iv = new byte[16];
            Array.Copy(Encoding.UTF8.GetBytes(passwordKey.PadRight(key.Length)), key, key.Length);
            Array.Copy(Encoding.UTF8.GetBytes(passwordKey.PadRight(iv.Length)), iv, iv.Length);
            _key = key;
            _iv = iv;
        }

        /// <summary>
        /// AES加密
        /// </summary>
        /// <param name="plainText">明文</param>
        /// <param name="isBase64">true:返回Base64串  false:返回16进制串</param>
        /// <returns>密文，失败返回空串</returns>
        public static string AESEncrypt(string plainText, bool isBase64)
        {
            if (plainText == null)
            {
                return "";
            }
            try
            {
                if (_key == null)
                {
                    SetAESPasswordKey(DefaultKey);
                }
                byte[] data = Encoding.UTF8.GetBytes(plainText);
                byte[] cryptograph = null;
                using (Aes aes = Aes.Create())
                using (MemoryStream memory = new MemoryStream())
                {
                    using (CryptoStream encryptor = new CryptoStream(memory, aes.CreateEncryptor(_key, _iv), CryptoStreamMode.Write))
                    {
                        encryptor.Write(data, 0, data.Length);
                        encryptor.FlushFinalBlock();
                        cryptograph = memory.ToArray();
                    }
                }
                if (isBase64)
                {
                    return Convert.ToBase64String(cryptograph);
                }
                return BitConverter.ToString(cryptograph).Replace("-", "");
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.Error);
                return "";
            }
        }

        /// <summary>
        /// AES解密
        /// </summary>
        /// <param name="cipherText">密文</param>
        /// <param name="isBase64">true:密文为Base64串  false:密文为16进制串</param>
        /// <returns>明文，失败返回空串</returns>
        public static string AESDecrypt(string cipherText, bool isBase64)
        {
            if (string.IsNullOrEmpty(cipherText))
            {
                return "";
            }
            try
            {
                if (_key == null)
                {
                    SetAESPasswordKey(DefaultKey);
                }
                byte[] data;
                if (isBase64)
                {
                    data = Convert.FromBase64String(cipherText);
                }
                else
                {
                    data = new byte[cipherText.Length / 2];
                    for (int i = 0; i < data.Length; i++)
                    {
                        data[i] = Convert.ToByte(cipherText.Substring(i * 2, 2), 16);
                    }
                }
                using (Aes aes = Aes.Create())
                using (MemoryStream memory = new MemoryStream(data))
                using (CryptoStream decryptor = new CryptoStream(memory, aes.CreateDecryptor(_key, _iv), CryptoStreamMode.Read))
                using (StreamReader reader = new StreamReader(decryptor, Encoding.UTF8))
                {
                    return reader.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.Error);
                return "";
            }
        }
    }
}
