/*
 * Provides byte-array AES helpers in two classes that use different schemes and cannot decrypt
 * each other's output. AESEncryptDecrypt uses the Rijndael.Create defaults, CBC mode with PKCS7
 * padding. It takes a 16-byte key from the ASCII key string and an IV either from the static _iV
 * table or from a caller string, and it returns null on failure instead of throwing. AESEncDecCode
 * uses ECB with the raw UTF-8 key bytes, PKCS7 padding to encrypt and no padding to decrypt, and
 * lets exceptions reach the caller.
 */
using System;

using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace iTunesAnalyze.Util.AES
{
   public class AESEncryptDecrypt
    {
        /// <summary>
        /// The fixed 16-byte IV shared by the two-argument overloads. Data encrypted with the
        /// two-argument AESEncrypt decrypts only with the two-argument AESDecrypt and the same key
        /// string.
        /// </summary>
        private static byte[] _iV ={ 0x55, 0x3C, 0x0C, 0x74, 0x63, 0xBD, 0xAD, 0x13, 0x8A, 0xB7, 0xE8, 0xF8,
                                 0x52, 0xE8, 0xC8, 0xF2 };

        public static byte[] AESEncrypt(byte[] Data, String Key)
        {
            // The key is padded with spaces to 16 characters and only its first 16 ASCII bytes are
            // kept, giving AES-128. For example, "abc" becomes "abc" followed by 13 spaces, and a
            // 20-character key loses its last 4 characters. ASCII encoding turns non-ASCII
            // characters into '?'. This step runs outside the try, so a null Key throws instead of
            // returning null.
            Byte[] bKey = new Byte[16];
            Array.Copy(Encoding.ASCII.GetBytes(Key.PadRight(bKey.Length)),
                       bKey, bKey.Length);

            Byte[] bVector = new Byte[16];
            Array.Copy(_iV, bVector, bVector.Length);

            Byte[] Cryptograph = null; // 加密后的密文

            Rijndael Aes = Rijndael.Create();
            try
            {
                // 开辟一块内存流
                using (MemoryStream Memory = new MemoryStream())
                {
                    // 把内存流对象包装成加密流对象
                    using (CryptoStream Encryptor = new CryptoStream(Memory, Aes.CreateEncryptor(bKey, bVector), CryptoStreamMode.Write))
                    {
                        // 明文数据写入加密流
                        Encryptor.Write(Data, 0, Data.Length);
                        // FlushFinalBlock writes the final padded block before the buffer is
                        // copied out. With PKCS7 padding, a 16-byte input yields 32 bytes and an
                        // empty input yields 16.
                        Encryptor.FlushFinalBlock();
                        Cryptograph = Memory.ToArray();
                    }
                }
            }
            catch
            {
                // Any failure inside the try, including a null Data, yields null, so callers must
                // check the result.
                Cryptograph = null;
            }
            return Cryptograph;
        }
        public static byte[] AESEncrypt(byte[] Data, String Key, string Vector)
        {
            Byte[] bKey = new Byte[16];
            Array.Copy(Encoding.ASCII.GetBytes(Key.PadRight(bKey.Length)),
                       bKey, bKey.Length);

            Byte[] bVector = new Byte[16];
            // The IV string follows the same rule as the key: it is padded to 16 characters and
            // cut to 16 ASCII bytes.
            Array.Copy(Encoding.ASCII.GetBytes(Vector.PadRight(bVector.Length)), bVector, bVector.Length);

            Byte[] Cryptograph = null; // 加密后的密文

            Rijndael Aes = Rijndael.Create();
            try
            {
                // 开辟一块内存流
                using (MemoryStream Memory = new MemoryStream())
                {
                    // 把内存流对象包装成加密流对象
                    using (CryptoStream Encryptor = new CryptoStream(Memory, Aes.CreateEncryptor(bKey, bVector), CryptoStreamMode.Write))
                    {
                        // 明文数据写入加密流
                        Encryptor.Write(Data, 0, Data.Length);
                        Encryptor.FlushFinalBlock();
                        Cryptograph = Memory.ToArray();
                    }
                }
            }
            catch
            {
                Cryptograph = null;
            }
            return Cryptograph;
        }
        
        public static byte[] AESDecrypt(byte[] Data, String Key)
        {
            Byte[] bKey = new Byte[16];
            Array.Copy(Encoding.ASCII.GetBytes(Key.PadRight(bKey.Length)), bKey, bKey.Length);

            Byte[] bVector = new Byte[16];
            Array.Copy(_iV,  bVector, bVector.Length);

            Byte[] original = null; // 解密后的明文

            Rijndael Aes = Rijndael.Create();
            try
            {
                // 开辟一块内存流，存储密文
                using (MemoryStream Memory = new MemoryStream(Data))
                {
                    // 把内存流对象包装成加密流对象
                    using (CryptoStream Decryptor = new CryptoStream(Memory, Aes.CreateDecryptor(bKey, bVector), CryptoStreamMode.Read))
                    {
                        // 明文存储区
                        using (MemoryStream originalMemory = new MemoryStream())
                        {
                            Byte[] Buffer = new Byte[1024];
                            Int32 readBytes = 0;
                            // Reads 1024-byte chunks until Read returns 0. A padding-check
                            // failure, such as one caused by a different key or IV, throws during
                            // a read, and the catch turns it into null.
                            while ((readBytes = Decryptor.Read(Buffer, 0, Buffer.Length)) > 0)
                            {
                                originalMemory.Write(Buffer, 0, readBytes);
                            }

                            original = originalMemory.ToArray();
                        }
                    }
                }
            }
            catch
            {
                original = null;
            }

            return original;
        }
        public static byte[] AESDecrypt(byte[] Data, String Key, string Vector)
        {
            Byte[] bKey = new Byte[16];
            Array.Copy(Encoding.ASCII.GetBytes(Key.PadRight(bKey.Length)), bKey, bKey.Length);

            Byte[] bVector = new Byte[16];
            Array.Copy(Encoding.ASCII.GetBytes(Vector.PadRight(bVector.Length)), bVector, bVector.Length);

            Byte[] original = null; // 解密后的明文

            Rijndael Aes = Rijndael.Create();
            try
            {
                // 开辟一块内存流，存储密文
                using (MemoryStream Memory = new MemoryStream(Data))
                {
                    // 把内存流对象包装成加密流对象
                    using (CryptoStream Decryptor = new CryptoStream(Memory, Aes.CreateDecryptor(bKey, bVector), CryptoStreamMode.Read))
                    {
                        // 明文存储区
                        using (MemoryStream originalMemory = new MemoryStream())
                        {
                            Byte[] Buffer = new Byte[1024];
                            Int32 readBytes = 0;
                            while ((readBytes = Decryptor.Read(Buffer, 0, Buffer.Length)) > 0)
                            {
                                originalMemory.Write(Buffer, 0, readBytes);
                            }

                            original = originalMemory.ToArray();
                        }
                    }
                }
            }
            catch
            {
                original = null;
            }

            return original;
        }
    }

    /// <summary>
    /// AES编解码类
    /// </summary>
    public class AESEncDecCode
    {
        #region encrypt
        /// <summary>
        /// AES加密方法
        /// </summary>
        /// <param name="key">Key</param>
        /// <param name="toEncrypt">要加密的字节数组</param>
        /// <returns>加密后的字节数组</returns>
        public static byte[] Encrypt(string key, byte[] toEncrypt)
        {
            // The key is used as raw UTF-8 bytes with no padding, so it must encode to exactly 16,
            // 24 or 32 bytes. Any other length makes the Key assignment throw, and nothing here
            // catches it.
            byte[] keyArray = UTF8Encoding.UTF8.GetBytes(key);
            RijndaelManaged rDel = new RijndaelManaged();
            rDel.Key = keyArray;
            // ECB uses no IV, so identical 16-byte plaintext blocks give identical ciphertext
            // blocks. PKCS7 adds 1 to 16 bytes, so a 20-byte input becomes 32 bytes.
            rDel.Mode = CipherMode.ECB;
            rDel.Padding = PaddingMode.PKCS7;
            ICryptoTransform cTransform = rDel.CreateEncryptor();
            byte[] resultArray = cTransform.TransformFinalBlock(toEncrypt, 0, toEncrypt.Length);
            return resultArray;
        }
        #endregion

        #region decode
        /// <summary>
        /// AES解码方法
        /// </summary>
        /// <param name="key">Key</param>
        /// <param name="toDecrypt">要解码的字节数组</param>
        /// <returns>解码后的字节数组</returns>
        public static byte[] Decrypt(string key, byte[] toDecrypt)
        {
            byte[] keyArray = UTF8Encoding.UTF8.GetBytes(key);
            RijndaelManaged rDel = new RijndaelManaged();
            rDel.Key = keyArray;
            rDel.Mode = CipherMode.ECB;
            // With no padding, the input length must be a multiple of 16 or TransformFinalBlock
            // throws. The result is exactly as long as the input, because no trailing bytes are
            // removed.
            rDel.Padding = PaddingMode.None;
            ICryptoTransform cTransform = rDel.CreateDecryptor();
            byte[] resultArray = cTransform.TransformFinalBlock(toDecrypt, 0, toDecrypt.Length);
            return resultArray;
        }
        #endregion
    }
}
