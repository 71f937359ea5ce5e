/*
 * Extension helpers that convert between strings, UTF-8 bytes, hex and Base64 text, and that hash,
 * HMAC, gzip-compress and AES-encrypt byte arrays. The string overloads chain through ToUTF8Bytes
 * and use ?. so that an empty or null string gives null instead of a hash of zero bytes.
 * ToAESEncryptBytes and the CBC ToAESDecryptBytes overloads build the same IV from the MD5 of the
 * key, so data round-trips only when both sides get the same key. The ECB decryptor uses no IV and
 * a different padding, so it cannot read output of ToAESEncryptBytes.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using selleVik;

namespace System
{
    internal static partial class StringExtensions
    {
        /// <summary>
        /// 转换为UTF8字节，空字符串返回null
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public static byte[] ToUTF8Bytes(this string val)
        {
            // Empty and null both yield null, and the string hash overloads pass that null
            // through, so "".ToSHA256Bytes() returns null rather than the SHA-256 of empty input.
            if (!string.IsNullOrEmpty(val))
            {
                return Encoding.UTF8.GetBytes(val);
            }
            return null;
        }

        /// <summary>
        /// 将字节数组转换成UTF8字符串，空字节数组返回null
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static string ToUTF8String(this byte[] bytes)
        {
            if (bytes != null && bytes.Length > 0)
            {
                return Encoding.UTF8.GetString(bytes);
            }
            return null;
        }

        /// <summary>
        /// 字节数组转16进制字符串
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static string ToHexString(this byte[] bytes)
        {
            if (bytes != null && bytes.Length > 0)
            {
                // BitConverter gives uppercase pairs joined by dashes, e.g. {0x0A, 0xFF} becomes
                // "0A-FF", and stripping the dashes leaves "0AFF".
                string val = BitConverter.ToString(bytes);
                return val.Replace("-", "");
            }
            return null;
        }

        /// <summary>
        /// 将字节数组转换成小写16进制字符串
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static string ToLHexString(this byte[] bytes)
        {
            // Lowercases the uppercase result of ToHexString, e.g. "0AFF" becomes "0aff"; null
            // input stays null through ?.
            return bytes.ToHexString()?.ToLower();
        }

        /// <summary>
        /// 将字节数组转换成大写16进制字符串
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static string ToUHexString(this byte[] bytes)
        {
            return bytes.ToHexString()?.ToUpper();
        }

        /// <summary>
        /// 16进制字符串转字节数组
        /// </summary>
        /// <param name="hexStr"></param>
        /// <returns></returns>
        public static byte[] HexStringToBytes(this string hexStr)
        {
            if(string.IsNullOrEmpty(hexStr))
            {
                return null;
            }
            // Integer division drops a trailing odd character, so "ABC" gives one byte 0xAB.
            // Either letter case is accepted, and a non-hex pair makes Convert.ToByte throw
            // FormatException.
            int byteLen = hexStr.Length / 2;
            var res = new byte[byteLen];
            for (int i = 0; i < byteLen; i++)
            {
                res[i] = Convert.ToByte(hexStr.Substring(i * 2, 2), 16);
            }
            return res;
        }


        /// <summary>
        /// 将字节数组转换为SHA256字节数组。
        /// </summary>
        /// <param name="bytes">字节数组。</param>
        /// <returns>SHA256字节数组。</returns>
        public static byte[] ToSHA256Bytes(this byte[] bytes)
        {
            // Unlike the MD5 overload there is no empty check here: a zero-length array is hashed
            // to a 32-byte digest.
            using (var sha256 = new SHA256Managed())
            {
                return sha256.ComputeHash(bytes);
            }
        }

        /// <summary>
        /// 将字符串转换为SHA256字节数组，空字符串返回null。
        /// </summary>
        /// <param name="str">待转换的字符串。</param>
        /// <returns>SHA256字节数组。</returns>
        public static byte[] ToSHA256Bytes(this string str)
        {
            return str.ToUTF8Bytes()?.ToSHA256Bytes();
        }

        /// <summary>
        /// 将字节数组转换为MD5字节数组。
        /// </summary>
        /// <param name="bytes">字节数组。</param>
        /// <returns>MD5字节数组。</returns>
        public static byte[] ToMD5Bytes(this byte[] bytes)
        {
            // Null or empty input returns null. Otherwise the digest is 16 bytes, which is the
            // length the AES methods below rely on for their IV.
            if (bytes != null && bytes.Length > 0)
            {
                MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
                return md5.ComputeHash(bytes);
            }
            return null;
        }

        /// <summary>
        /// 将字符串转换为MD5字节数组，空字符串返回null。
        /// </summary>
        /// <param name="str">字符串。</param>
        /// <returns>MD5字节数组。</returns>
        public static byte[] ToMD5Bytes(this string str)
        {
            return str.ToUTF8Bytes()?.ToMD5Bytes();
        }

        /// <summary>
        /// 将字节数组转换成Base64编码字符串
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static string ToBase64String(this byte[] bytes)
        {
            // No null guard: Convert.ToBase64String throws ArgumentNullException for null.
            return Convert.ToBase64String(bytes);
        }

        /// <summary>
        /// 从Base64编码字符串转换成字节数组
        /// </summary>
        /// <param name="base64Str"></param>
        /// <returns></returns>
        public static byte[] ToBase64Bytes(this string base64Str)
        {
            // Throws FormatException when the text is not valid Base64, and ArgumentNullException
            // for null.
            return Convert.FromBase64String(base64Str);
        }


        /// <summary>
        /// 将字节数组转换为HMACSHA1字节数组
        /// </summary>
        /// <param name="bytes"></param>
        /// <param name="secretKey"></param>
        /// <returns></returns>
        public static byte[] ToHMACSHA1(this byte[] bytes, byte[] secretKey)
        {
            // HMAC accepts a key of any length; the result is 20 bytes here and 32 bytes for the
            // SHA-256 variant below.
            using (var hmac = new System.Security.Cryptography.HMACSHA1(secretKey))
            {
                return hmac.ComputeHash(bytes);
            }
        }

        /// <summary>
        /// 将字节数组转换为HMACSHA256字节数组
        /// </summary>
        /// <param name="bytes"></param>
        /// <param name="secretKey"></param>
        /// <returns></returns>
        public static byte[] ToHMACSHA256(this byte[] bytes, byte[] secretKey)
        {
            using (var hmac = new System.Security.Cryptography.HMACSHA256(secretKey))
            {
                return hmac.ComputeHash(bytes);
            }
        }

        /// <summary>
        /// 读取文件的MD5字节数组，文件不存在将返回null
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static byte[] ToFileMD5Bytes(this string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return null;
            }

            byte[] resultBytes = null;
            // The file is hashed as a stream, so it is not loaded whole into memory; the using
            // closes it before the digest is returned.
            using (var file = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
                resultBytes = md5.ComputeHash(file);
            }

            return resultBytes;
        }

        public static byte[] ToCompressBytes(this byte[] bytes)
        {
            using (var outputStream = new MemoryStream())
            {
                // leaveOpen is true so that Close can flush the gzip trailer into outputStream
                // without disposing it; ToArray must come after Close or the output would lack
                // that trailer. Null input throws at bytes.Length.
                GZipStream compress = new GZipStream(outputStream, CompressionMode.Compress, true);
                compress.Write(bytes, 0, bytes.Length);
                compress.Close();
                return outputStream.ToArray();
            }
        }

        public static byte[] ToDecompressBytes(this byte[] compressBytes)
        {
            byte[] bytes = null;
            using (var outputStream = new MemoryStream())
            {
                // This constructor is outside the try, so null input throws ArgumentNullException
                // instead of returning null.
                using (var memoryStream = new MemoryStream(compressBytes))
                {
                    try
                    {
                        GZipStream decompress = new GZipStream(memoryStream, CompressionMode.Decompress);
                        decompress.CopyTo(outputStream);
                        decompress.Close();
                        bytes = outputStream.ToArray();
                    }
                    catch (Exception)
                    {
                        // Any failure while decompressing, such as data that is not gzip, is
                        // reported as a null result rather than an exception.
                        bytes = null;
                    }
                }
            }
            return bytes;
        }

        /// <summary>
        /// AES加密算法 （CBC模式 + ISO10126填充）
        /// </summary>
        public static byte[] ToAESEncryptBytes(this byte[] bytes, byte[] aesKey)
        {
            byte[] encryptedBytes = null;
            try
            {
                using (Aes myAes = Aes.Create())
                {
                    // The key must be 16, 24 or 32 bytes, otherwise this setter throws. Its
                    // 16-byte MD5 digest matches the AES block size, so it is valid as the IV.
                    myAes.Key = aesKey;
                    myAes.IV = aesKey.ToMD5Bytes();
                    myAes.Mode = CipherMode.CBC;
                    // ISO10126 padding fills the last block with random bytes ending in the pad
                    // count, so output is always the next multiple of 16 above the input length:
                    // 20 bytes give 32, 16 bytes give 32.
                    myAes.Padding = PaddingMode.ISO10126;
                    // Create an encryptor to perform the stream transform.
                    var encryptor = myAes.CreateEncryptor(myAes.Key, myAes.IV);

                    // Create the streams used for encryption.
                    using (MemoryStream msEncrypt = new MemoryStream())
                    {
                        using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                        {
                            //Write all data to the stream.
                            csEncrypt.Write(bytes, 0, bytes.Length);
                        }
                        // Disposing the CryptoStream at the end of the inner using writes the
                        // final padded block, which is why ToArray is read only after it.
                        encryptedBytes = msEncrypt.ToArray();
                    }
                }
            }
            catch
            {
                throw;
            }
            return encryptedBytes;
        }

        public static byte[] ToAESDecryptBytes(this byte[] encryptBytes, byte[] aesKey)
        {
            // Decrypts the whole array; null input throws at encryptBytes.Length.
            return ToAESDecryptBytes(encryptBytes, aesKey, 0, encryptBytes.Length);
        }

        /// <summary>
        /// AES解密算法 （CBC模式 + ISO10126填充）
        /// </summary>
        public static byte[] ToAESDecryptBytes(this byte[] encryptBytes, byte[] aesKey, int index, int count)
        {
            // Uses the same key-derived IV, mode and padding as ToAESEncryptBytes, so it reverses
            // that method only for the same key. The index and count window lets callers decrypt a
            // slice without copying it first.
            byte[] decryptedBytes = null;
            try
            {
                using (Aes myAes = Aes.Create())
                {
                    myAes.Key = aesKey;
                    myAes.IV = aesKey.ToMD5Bytes();
                    myAes.Mode = CipherMode.CBC;
                    myAes.Padding = PaddingMode.ISO10126;
                    // Create a decryptor to perform the stream transform.
                    var decryptor = myAes.CreateDecryptor(myAes.Key, myAes.IV);

                    // Create the streams used for decryption.
                    using (MemoryStream msDecrypt = new MemoryStream())
                    {
                        using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Write))
                        {
                            csDecrypt.Write(encryptBytes, index,count);
                        }
                        // Padding is checked and stripped when the CryptoStream is disposed above,
                        // so decryption errors surface there, and the result is read afterwards.
                        decryptedBytes = msDecrypt.ToArray();
                    }
                }
            }
            catch
            {
                throw;
            }
            return decryptedBytes;
        }

        /// <summary>
        /// AESDecrypt  解密算法  -- 无向量ECB
        /// </summary>
        public static byte[] ToAESDecryptECB_PKCS7(this byte[] enBytes, byte[] keyBytes)
        {
            byte[] resultBytes = null;
            try
            {
                // ECB needs no IV. The key must again be 16, 24 or 32 bytes, and enBytes must be a
                // whole number of 16-byte blocks.
                using (RijndaelManaged rm = new RijndaelManaged { Key = keyBytes, Mode = CipherMode.ECB, Padding = PaddingMode.PKCS7 })
                {
                    ICryptoTransform cTransform = rm.CreateDecryptor();
                    // TransformFinalBlock decrypts everything in one call and removes the PKCS7
                    // padding, checking it as it does so.
                    resultBytes = cTransform.TransformFinalBlock(enBytes, 0, enBytes.Length);
                }
            }
            catch
            {
                throw;
            }
            return resultBytes;
        }
    }
}
