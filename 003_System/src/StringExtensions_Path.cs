/*
 * String helpers for URLs and filesystem paths. UrlCombine and PathCombine return the other
 * argument when one side is empty. The folder helpers return null when there is no result:
 * GetParentFolder when no parent exists, CreateFolderIfNotExist after logging a failure.
 */
using System;
using System.IO;
using selleVik;

namespace System
{
    internal static partial class StringExtensions
    {
        /// <summary>
        /// 获得网页前部分，如http://tools.example:8299/api/tools/item/get，获取到http://tools.example:8299。
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public static string GetPrefixUrl(this string val)
        {
            if (val.Length < 9)
            {
                return val;
            }
            int start = val.IndexOf('/', 8);
            if (start < 0)
            {
                return val;
            }
            return val.Substring(0, start);
        }

        /// <summary>
        /// 拼接两个Url，第一个url末尾的/和第二个url前导的/会被去除后再以/连接。如http://tools.example:8299和api/tools/item/get，返回http://tools.example:8299/api/tools/item/get
        /// </summary>
        /// <param name="val"></param>
        /// <param name="append"></param>
        /// <returns></returns>
        public static string UrlCombine(this string val, string append)
        {
            if(string.IsNullOrEmpty(val))
            {
                return append;
            }
            if (string.IsNullOrEmpty(append))
            {
                return val;
            }
            // TrimEnd and TrimStart remove every repeated slash, so "a//" and "/b" give "a/b".
            return $"{val.TrimEnd('/')}/{append.TrimStart('/')}";
        }

        /// <summary>
        /// 拼接两个路径，val文件夹路径，append文件夹或者文件路径
        /// </summary>
        /// <param name="val"></param>
        /// <param name="append"></param>
        /// <returns></returns>
        public static string PathCombine(this string val, string append)
        {
            if (string.IsNullOrEmpty(val))
            {
                return append;
            }
            if (string.IsNullOrEmpty(append))
            {
                return val;
            }
            // Path.Combine returns append alone when append is rooted, discarding val.
            return Path.Combine(val, append);
        }

        public static string CreateFolderIfNotExist(this string val)
        {
            try
            {
                if(string.IsNullOrEmpty(val))
                {
                    return null;
                }
                if (!Directory.Exists(val))
                {
                    // CreateDirectory also creates any missing intermediate folders. Returning val
                    // lets calls be chained.
                    Directory.CreateDirectory(val);
                }
                return val;
            }
            catch (Exception ex)
            {
                // Errors are written through Log<Default>.Error and null is returned, so callers
                // must check for null rather than catch.
                Log<Default>.Error(ex.ToString());
                return null;
            }
        }

        public static string GetParentFolder(this string val)
        {
            // Goes up two levels: C:\a\b\c.txt gives C:\a\b here, then C:\a from GetParent,
            // returned as "C:\a\" with a trailing backslash. A root path gives null.
            var valFolder = Path.GetDirectoryName(val);
            if(valFolder == null)
            {
                return null;
            }
            DirectoryInfo folder = Directory.GetParent(valFolder);
            if (folder == null)
            {
                return null;
            }
            return $"{folder.FullName}\\";
        }
    }
}
