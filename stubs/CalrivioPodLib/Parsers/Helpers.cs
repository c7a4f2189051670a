// Stand-in for the maker's device library and the device: conversions of the device's time stamps and texts.
using System;

namespace CalrivioPodLib.Parsers
{
    public static class Helpers
    {
        private static readonly DateTime Epoch1970 = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        private static readonly DateTime Epoch2001 = new DateTime(2001, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>Seconds since 1970 (UTC) plus the device's offset from UTC in seconds.</summary>
        public static DateTime GetDateTimeFromTimeStamp1970(long timeStamp, long offsetFromUtc)
        {
            return DateTime.SpecifyKind(Epoch1970.AddSeconds(timeStamp + offsetFromUtc), DateTimeKind.Local);
        }

        /// <summary>Seconds since 2001 (UTC), as local time.</summary>
        public static DateTime GetDateTimeFromTimeStamp2001(long timeStamp)
        {
            return Epoch2001.AddSeconds(timeStamp).ToLocalTime();
        }

        /// <summary>A tag text as stored: the device folder holds Unicode text, so it is only trimmed of NULs.</summary>
        public static string CheckEncode(string text)
        {
            return text == null ? null : text.Trim('\0');
        }

        /// <summary>Seconds as hh:mm:ss.</summary>
        public static string GetTimeString(long seconds)
        {
            return GetTimeString(seconds, true);
        }

        /// <summary>Seconds as hh:mm:ss, or as mm:ss under an hour when withHours is false.</summary>
        public static string GetTimeString(long seconds, bool withHours)
        {
            TimeSpan span = TimeSpan.FromSeconds(Math.Max(0, seconds));
            if (!withHours && span.TotalHours < 1)
                return string.Format("{0:00}:{1:00}", span.Minutes, span.Seconds);
            return string.Format("{0:00}:{1:00}:{2:00}", (int)span.TotalHours, span.Minutes, span.Seconds);
        }

        /// <summary>Remaining seconds of a job as hh:mm:ss.</summary>
        public static string GetProgressTimeString(long seconds)
        {
            return GetTimeString(seconds, true);
        }
    }
}
