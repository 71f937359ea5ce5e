/*
 * Converts between DateTime values and RFC 1123 GMT strings or Unix epoch counts. Conversions to a
 * string or count first move the value to UTC and truncate to whole units, and the reverse adds
 * milliseconds to the epoch and returns local time.
 */
using System;

namespace System
{
    internal static class DateExtensions
    {
        /// <summary>
        /// 转GMT格式日期
        /// </summary>
        public static string ToRFC1123DateStr(this DateTime dt)
            => dt.ToUniversalTime().ToString("ddd, dd MMM yyyy HH:mm:ss \\G\\M\\T", System.Globalization.CultureInfo.InvariantCulture);

        /// <summary>
        /// datetime to unixTimestamp
        /// </summary>
        public static long ToUnixMilliseconds(this DateTime dt)
           => (long)dt.ToUniversalTime().Subtract(new DateTime(1970, 1, 1)).TotalMilliseconds;

        /// <summary>
        /// datetime to unixTimestamp
        /// </summary>
        public static long ToUnixSeconds(this DateTime dt)
            => (long)dt.ToUniversalTime().Subtract(new DateTime(1970, 1, 1)).TotalSeconds;

        /// <summary>
        /// unixTimestamp to DateTime
        /// </summary>
        public static DateTime ToDateTime(this long unixTimestamp)
        {
            // The epoch has Unspecified kind, which ToLocalTime treats as UTC, so 86400000 gives 2
            // January 1970 00:00 UTC shown in local time.
            DateTime start = new DateTime(1970, 1, 1);
            start = start.AddMilliseconds(unixTimestamp);
            return start.ToLocalTime();
        }
    }
}
