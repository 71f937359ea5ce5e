/*
 * Typed get, set and remove over the application-wide Properties dictionary, keyed by any object.
 */
using System.Collections.Generic;

namespace System.Windows
{
    public static class ApplicationExtensions
    {
        /// <summary>
        /// 获取
        /// </summary>
        public static T Get<T>(this Application application, object key, T defaultValue = default)
        {
            // A missing key yields null, which fails the pattern, as does a value of another type
            // or a stored null, so all three return defaultValue.
            if (application.Properties[key] is T t)
            {
                return t;
            }
            else
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// 设置
        /// </summary>
        public static void Set<T>(this Application application, object key, T value)
             => application.Properties[key] = value;


        /// <summary>
        /// 移除
        /// </summary>
        public static void Remove(this Application application, object key)
          => application.Properties.Remove(key);

    }
}
