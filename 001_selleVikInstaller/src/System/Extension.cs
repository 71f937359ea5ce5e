/*
 * Extension methods for conversion, hashing, symmetric encryption, file and path handling, screen
 * scaling, WMI property reads and registry access. Most string and byte helpers return null on
 * null or empty input, so they chain with ?. without throwing; for example, the string hash
 * overloads go from text to UTF-8 bytes to digest. The two AES methods share one scheme: CBC with
 * PKCS7 padding and an IV taken from the MD5 of the key, so the same key both encrypts and
 * decrypts with nothing else passed along. Folder creation logs failures through the installer's
 * Log and yields null instead of throwing.
 */
using Microsoft.Win32;
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Management;
using System.Net.Http;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows;

namespace System
{
    // 日期扩展
    public static class DateExtensions
    {
        // 日期转unix秒
        public static long ToUnixSeconds(this DateTime dt) => (long)dt.ToUniversalTime().Subtract(new DateTime(1970, 1, 1)).TotalSeconds;
    }

    // 字符串扩展
    public static class StringExtensions
    {
        // url拼接
        public static string UrlCombine(this string val, string append)
        {
            // If either side is empty the other comes back unchanged, so no stray slash is added.
            if (string.IsNullOrEmpty(val)) return append;
            if (string.IsNullOrEmpty(append)) return val;
            // Slashes are trimmed at the join so exactly one separator remains: "a/b/" with "/c"
            // gives "a/b/c".
            return val.TrimEnd('/') + "/" + append.TrimStart('/');
        }

        // bytes转utf8字符串
        public static string ToUTF8String(this byte[] bytes) => (bytes == null || bytes.Length == 0) ? null : Encoding.UTF8.GetString(bytes);

        // utf8字符串转bytes
        public static byte[] ToUTF8Bytes(this string val) => string.IsNullOrEmpty(val) ? null : Encoding.UTF8.GetBytes(val);

        // bytes转16进制大写字符串
        public static string ToHexString(this byte[] bytes) => (bytes == null || bytes.Length == 0) ? null : BitConverter.ToString(bytes).Replace("-", "");

        // bytes转16进制小写字符串
        public static string ToLHexString(this byte[] bytes) => bytes.ToHexString()?.ToLower();

        // 转SHA256（bytes）
        public static byte[] ToSHA256Bytes(this byte[] bytes) => new SHA256Managed().ComputeHash(bytes);

        // 转SHA256（string）
        public static byte[] ToSHA256Bytes(this string str) => str.ToUTF8Bytes()?.ToSHA256Bytes();

        // 转MD5（bytes）
        public static byte[] ToMD5Bytes(this byte[] bytes) => (bytes == null || bytes.Length == 0) ? null : new MD5CryptoServiceProvider().ComputeHash(bytes);

        // 转MD5（string）
        public static byte[] ToMD5Bytes(this string str) => str.ToUTF8Bytes()?.ToMD5Bytes();


        // aes解密为bytes
        public static byte[] ToAESDecryptBytes(this byte[] encryptBytes, byte[] aesKey) => encryptBytes.ToAESDecryptBytes(aesKey, 0, encryptBytes.Length);
        // aes解密为bytes
        public static byte[] ToAESDecryptBytes(this byte[] encryptBytes, byte[] aesKey, int index, int count)
        {
            // Decrypts count bytes starting at index, so ciphertext inside a larger buffer is read
            // in place; with CBC and PKCS7, count must be a multiple of 16 or disposing the stream
            // throws.
            byte[] bytes = null;
            try
            {
                using (Aes aes = Aes.Create())
                {
                    // The key must be 16, 24 or 32 bytes long or this setter throws.
                    aes.Key = aesKey;
                    // The IV is the 16-byte MD5 digest of the key, which matches the AES block
                    // size; encryption derives it the same way, and that is what lets the pair
                    // round-trip.
                    aes.IV = aesKey.ToMD5Bytes();
                    aes.Mode = CipherMode.CBC;
                    aes.Padding = PaddingMode.PKCS7;
                    var transform = aes.CreateDecryptor(aes.Key, aes.IV);
                    using (MemoryStream output = new MemoryStream())
                    {
                        using (var writer = new CryptoStream(output, transform, CryptoStreamMode.Write))
                        {
                            writer.Write(encryptBytes, index, count);
                        }
                        // Read only after the CryptoStream is disposed, because disposal processes
                        // the final block and strips the PKCS7 padding.
                        bytes = output.ToArray();
                    }
                }
            }
            catch
            {
                throw;
            }
            return bytes;
        }

        /// <summary>
        /// Converts a byte count to mebibytes rounded to n decimals: 1572864 with n = 1 gives 1.5.
        /// </summary>
        public static double ToSizeM(this long size,int n)
        {
            return Math.Round((size / 1024.0) / 1024, n);
        }

        // 获取文件md5
        public static byte[] ToFileMD5Bytes(this string path)
        {
            // Returns null rather than throwing for an empty path or a missing file.
            if (string.IsNullOrEmpty(path)||!File.Exists(path))
                return null;

            byte[] bytes = null;
            using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                // Hashes straight from the stream, so a large file is never loaded into memory
                // whole.
                bytes = new MD5CryptoServiceProvider().ComputeHash(fs);
            }
            return bytes;
        }

        // path拼接
        public static string PathCombine(this string val, string append)
        {
            // These guards avoid Path.Combine throwing on null; Path.Combine itself returns append
            // alone when append is a rooted path.
            if (string.IsNullOrEmpty(val)) return append;
            if (string.IsNullOrEmpty(append)) return val;
            return Path.Combine(val, append);
        }

        // 文件夹不存在则创建，并返回本文件夹
        public static string CreateFolderIfNotExist(this string val)
        {
            try
            {
                if (string.IsNullOrEmpty(val)) return null;
                // CreateDirectory also creates any missing parent folders.
                if (!Directory.Exists(val)) Directory.CreateDirectory(val);
                return val;
            }
            catch (Exception ex)
            {
                // Errors such as denied access or an invalid path are logged and turned into null,
                // so callers must treat null as failure.
                selleVik.Installer.Log.Error(ex.ToString());
                return null;
            }
        }


        // aes加密为bytes
        public static byte[] ToAESEncryptBytes(this byte[] bytes, byte[] aesKey)
        {
            byte[] encryptedBytes = null;
            try
            {
                using (Aes aes = Aes.Create())
                {
                    aes.Key = aesKey;
                    // Uses the same key-derived IV as decryption.
                    aes.IV = aesKey.ToMD5Bytes();
                    aes.Mode = CipherMode.CBC;
                    aes.Padding = PaddingMode.PKCS7;
                    var transform = aes.CreateEncryptor(aes.Key, aes.IV);
                    using (MemoryStream output = new MemoryStream())
                    {
                        using (var writer = new CryptoStream(output, transform, CryptoStreamMode.Write))
                        {
                            writer.Write(bytes, 0, bytes.Length);
                        }
                        // Read only after the CryptoStream is disposed, which writes the padded
                        // final block; 20 plaintext bytes yield 32 ciphertext bytes.
                        encryptedBytes = output.ToArray();
                    }
                }
            }
            catch
            {
                throw;
            }
            return encryptedBytes;
        }
    }

    // 缩放扩展
    public static class ScreenSizeExtension
    {
        // 获取屏幕缩放比
        public static float DpiX
        {
            get
            {
                // A Graphics over the desktop handle (IntPtr.Zero) reports the system's horizontal
                // DPI; a new one is created and disposed on every read.
                using (System.Drawing.Graphics g = System.Drawing.Graphics.FromHwnd(IntPtr.Zero))
                {
                    return g.DpiX;
                }
            }
        }
        public static double ToScreenLX(this int x)
        {
            // Converts physical pixels to WPF device-independent units, where 96 DPI is scale 1:
            // at a DpiX of 144, 150 pixels gives 100.
            return x * 96.0 / DpiX;
        }
    }
}


namespace System.Management
{
    // Mo对象扩展
    public static class ManagementObjectExtension
    {
        // 获取属性值
        public static string Get(this ManagementObject mo, string key)
        {
            try
            {
                // Looking up a name the object lacks throws; that and any other failure become
                // null.
                return mo.Properties[key]?.Value?.ToString()?.Trim();
            }
            catch
            {
                return null;
            }
        }
    }
}

namespace Microsoft.Win32
{
    // 注册表扩展
    public static class RegistryKeyExtensions
    {

        public static T GetValue<T>(this RegistryKey registryKey, string name, T defaultValue = default(T))
        {
            // Returns defaultValue when the name is absent; a stored value of another type, such
            // as a DWORD read as string, makes the cast throw.
            return (T)registryKey.GetValue(name, defaultValue);
        }

        public static RegistryKey OpenOrCreateSubKey(this RegistryKey registryKey, string name, bool writable)
        {
            // An existing key opens with the requested access; a missing one is created, and
            // CreateSubKey opens it writable whatever the flag says.
            return registryKey.OpenSubKey(name, writable) ?? registryKey.CreateSubKey(name);
        }
    }
}
