/*
 * Converts strings to Base64 ciphertext and back with DES, using the same key string for both the
 * key and the IV. Encrypt passes the UTF-8 bytes through a CryptoStream into a MemoryStream and
 * Base64-encodes the result. Decrypt undoes these steps in reverse order, so text round-trips only
 * when both calls get the same key.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace Cyrofen.GoldenGate.Share.Email
{
    /// <summary>
    /// 加密工具
    /// </summary>
    class Encryptor
    {
        /// <summary>
        /// 加密
        /// </summary>
        /// <param name="pToEncrypt"></param>
        /// <param name="sKey"></param>
        /// <returns></returns>
        public static string Encrypt(string pToEncrypt, string sKey)
        {
            using (DESCryptoServiceProvider provider = new DESCryptoServiceProvider())
            {
                // 把字符串放到byte数组中
                byte[] inputByteArray = Encoding.UTF8.GetBytes(pToEncrypt);

                // 建立加密对象的密钥和偏移量
                provider.Key = ASCIIEncoding.ASCII.GetBytes(sKey);
                // The key and IV both come from the ASCII bytes of sKey. DES needs exactly 8 bytes
                // for each, so sKey must be 8 ASCII characters or these setters throw.
                provider.IV = ASCIIEncoding.ASCII.GetBytes(sKey);
                MemoryStream ms = new MemoryStream();
                using (CryptoStream cs = new CryptoStream(ms, provider.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    cs.Write(inputByteArray, 0, inputByteArray.Length);
                    // FlushFinalBlock writes the last padded block. For example, "0" is 1 byte,
                    // padded to one 8-byte block, giving 12 Base64 characters; without this call
                    // that block would never reach ms.
                    cs.FlushFinalBlock();
                    cs.Close();
                }
                // MemoryStream.ToArray still returns the bytes after the CryptoStream has closed
                // ms.
                string EncryptedString = Convert.ToBase64String(ms.ToArray());
                ms.Close();
                return EncryptedString;
            }
        }

        /// <summary>
        /// 解密
        /// </summary>
        /// <param name="pToDecrypt"></param>
        /// <param name="sKey"></param>
        /// <returns></returns>
        public static string Decrypt(string pToDecrypt, string sKey)
        {
            // Input that is not valid Base64 throws FormatException here, before any crypto object
            // is created; null throws ArgumentNullException.
            byte[] inputByteArray = Convert.FromBase64String(pToDecrypt);
            using (DESCryptoServiceProvider provider = new DESCryptoServiceProvider())
            {
                provider.Key = ASCIIEncoding.ASCII.GetBytes(sKey);
                provider.IV = ASCIIEncoding.ASCII.GetBytes(sKey);
                MemoryStream ms = new MemoryStream();
                using (CryptoStream cs = new CryptoStream(ms, provider.CreateDecryptor(), CryptoStreamMode.Write))
                {
                    cs.Write(inputByteArray, 0, inputByteArray.Length);
                    // While decrypting, FlushFinalBlock checks and removes the padding, so a wrong
                    // key or damaged text usually fails here with CryptographicException.
                    cs.FlushFinalBlock();
                    cs.Close();
                }
                string decryptedString = Encoding.UTF8.GetString(ms.ToArray());
                ms.Close();
                return decryptedString;
            }
        }
    }
}
