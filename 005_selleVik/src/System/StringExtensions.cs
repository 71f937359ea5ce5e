/*
 * Helpers on strings, byte arrays and sizes for UTF-8, hex and Base64 encoding, SHA256, MD5 and
 * HMAC hashing, GZip, AES, joining URLs and paths, host lookup and megabyte sizes. Several of the
 * encoding and hash helpers return null for null or empty input rather than throwing. The string
 * forms chain to the byte forms with ?., so a null passes through. The AES encrypt and decrypt
 * pair derive the IV from the key, so both sides need only the same key bytes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;

namespace System
{
    internal static class StringExtensions
    {

        /// <summary>
        /// 转UTF8编码字节数组
        /// </summary>
        public static byte[] ToUTF8Bytes(this string val)
            => string.IsNullOrEmpty(val) ? null : Encoding.UTF8.GetBytes(val);

        /// <summary>
        /// 转UTF8字符串
        /// </summary>
        public static string ToUTF8String(this byte[] bytes)
            => bytes is null || bytes.Length == 0 ? null : Encoding.UTF8.GetString(bytes);

        /// <summary>
        /// 转Hex 字符串
        /// </summary>
        public static string ToHexString(this byte[] bytes)
            => bytes is null || bytes.Length == 0 ? null : BitConverter.ToString(bytes).Replace("-", string.Empty);

        /// <summary>
        /// 转Hex小写 字符串
        /// </summary>
        public static string ToLHexString(this byte[] bytes) => bytes.ToHexString()?.ToLower();

        /// <summary>
        /// 转Hex大写 字符串
        /// </summary>
        public static string ToUHexString(this byte[] bytes) => bytes.ToHexString()?.ToUpper();

        /// <summary>
        /// 转字节数组
        /// </summary>
        public static byte[] HexStringToBytes(this string hexStr)
        {
            // Null or empty input gives null.
            if (string.IsNullOrEmpty(hexStr)) return null;
            // An odd length drops the last character, so "ABC" gives the single byte 0xAB.
            // Convert.ToByte accepts either case and throws FormatException on a non-hex pair.
            int charCount = hexStr.Length / 2;
            byte[] sumarry = new byte[charCount];
            for (int i = 0; i < charCount; i++)
            {
                sumarry[i] = Convert.ToByte(hexStr.Substring(i * 2, 2), 16);
            }
            return sumarry;
        }

        /// <summary>
        /// SHA256
        /// </summary>
        public static byte[] ToSHA256Bytes(this byte[] bytes)
            => new SHA256Managed().ComputeHash(bytes);

        /// <summary>
        /// SHA256
        /// </summary>
        public static byte[] ToSHA256Bytes(this string str)
          => str.ToUTF8Bytes()?.ToSHA256Bytes();

        /// <summary>
        /// MD5
        /// </summary>
        public static byte[] ToMD5Bytes(this byte[] bytes)
            => bytes is null || bytes.Length == 0 ? null : System.Security.Cryptography.MD5.Create().ComputeHash(bytes);

        /// <summary>
        /// MD5 获取byte[],编码方式为UTF8
        /// </summary>
        public static byte[] ToMD5Bytes(this string str)
            => str.ToUTF8Bytes()?.ToMD5Bytes();

        /// <summary>
        /// 获取Base64字符串
        /// </summary>
        public static string ToBase64String(this byte[] bytes) => Convert.ToBase64String(bytes);

        /// <summary>
        /// 字符串转Base64 byte[]
        /// </summary>
        public static byte[] ToBase64Bytes(this string base64Str) => Convert.FromBase64String(base64Str);

        /// <summary>
        /// HMACSHA1
        /// </summary>
        public static byte[] ToHMACSHA1(this byte[] bytes, byte[] secretKey)
        {
            using HMACSHA1 hMACSHA1 = new HMACSHA1(secretKey);
            // The result is always 20 bytes, whatever the key length.
            return hMACSHA1.ComputeHash(bytes);
        }

        /// <summary>
        /// HMACSHA256
        /// </summary>
        public static byte[] ToHMACSHA256(this byte[] bytes, byte[] secretKey)
        {
            using HMACSHA256 hMACSHA256 = new HMACSHA256(secretKey);
            // The result is always 32 bytes.
            return hMACSHA256.ComputeHash(bytes);
        }

        /// <summary>
        /// 获取文件MD5码
        /// </summary>
        public static byte[] ToFileMD5Bytes(this string path)
        {
            // A missing file gives null rather than an exception.
            if (string.IsNullOrEmpty(path) || !File.Exists(path)) return null;
            byte[] md5Byte = null;
            using (FileStream file = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
#pragma warning disable CA5351 // 不要使用损坏的加密算法
                // ComputeHash reads the stream to its end in chunks, so the file is never held in
                // memory as a whole.
                md5Byte = MD5.Create().ComputeHash(file);
#pragma warning restore CA5351 // 不要使用损坏的加密算法
            };
            return md5Byte;
        }

        /// <summary>
        /// GZip压缩字符
        /// </summary>
        public static byte[] ToCompressBytes(this byte[] bytes)
        {
            byte[] compressBytes;
            using (MemoryStream memSrcStream = new MemoryStream())
            {
                // leaveOpen keeps memSrcStream usable after Close, which writes the GZip footer.
                // ToArray must come after Close, or the output would be truncated.
                GZipStream gzSrcStream = new GZipStream(memSrcStream, CompressionMode.Compress, true);
                gzSrcStream.Write(bytes, 0, bytes.Length);
                gzSrcStream.Close();
                compressBytes = memSrcStream.ToArray();
            }

            return compressBytes;
        }

        /// <summary>
        /// GZip解压字符
        /// </summary>
        public static byte[] ToDecompressBytes(this byte[] compressBytes)
        {

            byte[] decompressBytes = null;
            using (MemoryStream memDesStream = new MemoryStream())
            {
                using (MemoryStream memSrcStream = new MemoryStream(compressBytes))
                {
                    try
                    {
                        // Any failure, such as data that is not GZip, gives null instead of
                        // throwing.
                        GZipStream gzSrcStream = new GZipStream(memSrcStream, CompressionMode.Decompress);
                        gzSrcStream.CopyTo(memDesStream);
                        gzSrcStream.Close();
                        decompressBytes = memDesStream.ToArray();
                    }
                    catch (Exception)
                    {
                        decompressBytes = null;
                    }
                }
            }
            return decompressBytes;
        }

        /// <summary>
        /// Aes数据加密
        /// </summary>
        public static byte[] ToAESEncryptBytes(this byte[] bytes, byte[] aesKey)
        {
            byte[] encryptBytes = null;
            try
            {
                using (Aes aes = Aes.Create())
                {
                    // The key must be 16, 24 or 32 bytes or the setter throws. The IV is the
                    // 16-byte MD5 of the key, the AES block size, and decryption derives it the
                    // same way, so no IV travels with the data.
                    aes.Key = aesKey;
                    aes.IV = aesKey.ToMD5Bytes();
                    aes.Mode = CipherMode.CBC;
                    // ISO10126 always adds padding, filling it with random bytes and ending in the
                    // pad length. A 20-byte input becomes 32 bytes, and an exact 16-byte input
                    // also becomes 32.
                    aes.Padding = PaddingMode.ISO10126;

                    ICryptoTransform encryptor = aes.CreateEncryptor(aes.Key, aes.IV);

                    using (MemoryStream ms = new MemoryStream())
                    {
                        using (CryptoStream cs = new CryptoStream(ms, encryptor, CryptoStreamMode.Write))
                        {
                            // Disposing the CryptoStream writes the final padded block. ToArray
                            // still works on the MemoryStream after it has been closed with it.
                            cs.Write(bytes, 0, bytes.Length);
                        }

                        encryptBytes = ms.ToArray();
                    }
                }
            }
            catch
            {
                throw;
            }

            return encryptBytes;
        }


        /// <summary>
        /// Aes数据解密
        /// </summary>
        public static byte[] ToAESDecryptBytes(this byte[] encryptBytes, byte[] aesKey)
            => encryptBytes.ToAESDecryptBytes(aesKey, 0, encryptBytes.Length);

    /// <summary>
    /// Aes数据解密
    /// </summary>
    public static byte[] ToAESDecryptBytes(this byte[] encryptBytes, byte[] aesKey,int index,int count)
        {
            byte[] decryptBytes = null;
            try
            {
                using (Aes aes = Aes.Create())
                {
                    aes.Key = aesKey;
                    aes.IV = aesKey.ToMD5Bytes();
                    aes.Mode = CipherMode.CBC;
                    aes.Padding = PaddingMode.ISO10126;

                    ICryptoTransform decryptor = aes.CreateDecryptor(aes.Key, aes.IV);
                    using (MemoryStream ms = new MemoryStream())
                    {
                        using (CryptoStream cs = new CryptoStream(ms, decryptor, CryptoStreamMode.Write))
                        {
                            // Only count bytes starting at index are decrypted. Disposing the
                            // stream strips the padding, using the last byte as its length.
                            cs.Write(encryptBytes, index, count);
                        }
                        decryptBytes = ms.ToArray();
                    }
                }
            }
            catch
            {
                throw;
            }

            return decryptBytes;
        }


        /// <summary>
        /// AES_ECB_PKCS7解密(ECB模式和PKCS7填充模式)
        /// </summary>
        public static byte[] ToAESDecryptECB_PKCS7(this byte[] enBytes, byte[] keyBytes)

        {
            byte[] deBytes = null;

            try
            {
                // ECB uses no IV, and the key length picks a 128, 192 or 256-bit key with the
                // default 128-bit block. TransformFinalBlock decrypts the whole array in one call
                // and removes the PKCS7 padding.
                RijndaelManaged RM = new RijndaelManaged() { Key = keyBytes, Mode = CipherMode.ECB, Padding = PaddingMode.PKCS7 };

                deBytes = RM.CreateDecryptor().TransformFinalBlock(enBytes, 0, enBytes.Length);
            }
            catch 
            {
                throw;
            }

            return deBytes;
        }



        #region url操作

        /// <summary>
        /// 获取地址前缀
        /// </summary>
        public static string GetPrefixUrl(this string val)
        {
            // Strings shorter than 9 characters are returned unchanged.
            if (val.Length < 9) return val;

            var index = val.IndexOf('/', 8);
            if (index < 0) return val;
            return val.Substring(0, index);
        }

        /// <summary>
        /// 地址拼接
        /// </summary>
        public static string UrlCombine(this string val, string append)
        {
            if (string.IsNullOrEmpty(val)) return append;
            if (string.IsNullOrEmpty(append)) return val;

            // Exactly one slash is kept at the join: "a/" and "/b" give "a/b".
            return val.TrimEnd('/') + "/" + append.TrimStart('/');
        }
        #endregion
        #region 文件路径

        /// <summary>
        /// 路径拼接
        /// </summary>
        public static string PathCombine(this string val, string append)
        {
            if (string.IsNullOrEmpty(val)) return append;
            if (string.IsNullOrEmpty(append)) return val;

            // Path.Combine drops val when append is rooted.
            return Path.Combine(val, append);
        }

        public static string CreateFolderIfNotExist(this string val)
        {
            try
            {
                // An existing folder is returned as it is. Null or empty input gives null, and a
                // creation failure is logged and also gives null.
                if (string.IsNullOrEmpty(val)) return null;
                if (!Directory.Exists(val)) Directory.CreateDirectory(val);
                return val;
            }
            catch (Exception e)
            {
                selleVik.Log<selleVik.Default>.Error(e.ToString());
                return null;
            }
        }

        public static string GetParentFolder(this string val)
        {
            // For a file path this yields the grandparent folder: "C:\a\b\f.txt" gives "C:\a\b",
            // then "C:\a", and the method returns "C:\a\".
            var directoryPath = Path.GetDirectoryName(val);
            var directoryInfo = Directory.GetParent(directoryPath);
            return directoryInfo.FullName + @"\";
        }
        #endregion
        /// <summary>
        /// 获取域名ip
        /// </summary>
        public static IPAddress GetIPAddress(this string val)
        {
            // A literal address is parsed without DNS. Otherwise the first IPv4 address from the
            // lookup is returned, or null if the host has none.
            if (IPAddress.TryParse(val, out IPAddress iPAddress)) return iPAddress;
            return Dns.GetHostEntry(val).AddressList.FirstOrDefault(a => a.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork);
        }

        /// <summary>
        /// 转M大小
        /// </summary>
        public static double ToSizeM(this long size, int n)
        {
            // 1572864 bytes with n = 2 gives 1.5. Math.Round rounds midpoints to even by default.
            return Math.Round((double)size / (1024 * 1024), n);
        }
    }
}
