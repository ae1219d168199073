/*
 * Converts DateTime values to and from ISO 8601 strings and Unix milliseconds. Strings are read
 * back as UTC, and milliseconds are measured from the UTC epoch.
 */
using System;
using System.Globalization;

namespace TelreVo.Extensions
{
    public static class DateTimeExtension
    {
        // Look up [u]niversal [s]ortable [d]ate/[t]ime.
        public static DateTime FromIso8601String(this string dateStr)
        {
            // AdjustToUniversal converts a string that carries an offset to UTC, so 01:00+01:00
            // parses as 00:00 UTC.
            DateTime d = DateTime.Parse(dateStr, CultureInfo.InvariantCulture,
                DateTimeStyles.AdjustToUniversal);
            return d;
        }

        public static string ToIso8601String(this DateTime date)
        {
            // Return the ISO8601 "round-trip" format.
            return date.ToString("o", CultureInfo.InvariantCulture);
        }

        public static DateTime FromUnixTimeMs(this long unixTime)
        {
            DateTime unixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            var d = unixEpoch.AddMilliseconds(unixTime);
            return d;
        }

        public static long ToUnixTimeMs(this DateTime date)
        {
            var unixEpoch = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
            // Only Local values are converted; Unspecified is treated as UTC. Convert.ToInt64
            // rounds fractional milliseconds to the nearest whole number.
            long unixTime = System.Convert.ToInt64(((date.Kind == System.DateTimeKind.Local ? date.ToUniversalTime() : date) - unixEpoch).TotalMilliseconds);
            return unixTime;
        }
    }
}
