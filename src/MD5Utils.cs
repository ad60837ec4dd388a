/*
 * Hashes UTF-8 text with MD5 and returns the digest as an uppercase hex string, and also parses
 * hex strings back into bytes. EncryptMd5Hex passes the hash bytes to BytesToHexStr, and
 * HexStrToBytes reverses that conversion after dropping whitespace.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.IO;
using System.Text.RegularExpressions;

namespace HotFix_Project
{
    //•MD5Util工具类
    public class MD5Utils
    {
        public static string EncryptMd5Hex(string plaintext)
        {
            MD5 md5 = MD5.Create();
            byte[] Bytes_En = Encoding.UTF8.GetBytes(plaintext);
            return BytesToHexStr(md5.ComputeHash(Bytes_En));
        }

        /// <summary>
        /// 字节数组转成16进制表示格式的字符串
        /// </summary>
        public static string BytesToHexStr(byte[] Bytes)
        {
            string returnStr = "";
            if (Bytes == null)
            {
                return null;
            }
            for (int i = 0; i < Bytes.Length; i++)
            {
                // X2 gives two uppercase digits per byte, so 0x0A becomes "0A" and a 16-byte MD5
                // digest becomes 32 characters.
                returnStr += Bytes[i].ToString("X2");
            }
            return returnStr;
        }

        /// <summary>
        /// 16进制表示的字符串转成字节数组
        /// </summary>
        public static byte[] HexStrToBytes(string HexString)
        {
            HexString = Regex.Replace(HexString, @"\s", "");
            // After whitespace is removed, "A B C" becomes "ABC"; its odd length returns null,
            // while non-hex pairs make Convert.ToByte throw.
            if (HexString.Length % 2 == 1)
            {
                return null;
            }
            Byte[] returnBytes = new Byte[HexString.Length / 2];
            for (int i = 0; i < returnBytes.Length; i++)
            {
                returnBytes[i] = Convert.ToByte(HexString.Substring(i * 2, 2), 16);
            }
            return returnBytes;
        }
    }
}
