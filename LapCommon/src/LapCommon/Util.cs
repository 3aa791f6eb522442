/*
 * Converts between DateTime and Unix time. It works in ms or whole seconds, measured from the UTC
 * epoch.
 */
using System;

namespace LapCommon
{
    public class Util
    {
        static DateTime dt1970 = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc); 
        public static double getUnixtimeMs(DateTime dt)
        {
            // ToUniversalTime treats Unspecified kinds as local time before the epoch ticks are
            // subtracted.
            TimeSpan tsSpan = new TimeSpan(dt.ToUniversalTime().Ticks - dt1970.Ticks);
            return tsSpan.TotalMilliseconds;
        }
        public static DateTime GetDateTimeFromUnixTimeMs(long unixtime_ms)
        {
            TimeSpan tsSpan = new TimeSpan(unixtime_ms * TimeSpan.TicksPerMillisecond);
            // The result is expressed in local time.
            return (dt1970+ tsSpan).ToLocalTime();
        }
        public static long GetUnixTime(DateTime targetTime)
        {
            targetTime = targetTime.ToUniversalTime();
            // Fractional seconds are truncated toward zero by the cast.
            return (long)(targetTime - dt1970).TotalSeconds;
        }
    }
}
