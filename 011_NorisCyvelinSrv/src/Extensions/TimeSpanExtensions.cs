/*
 * Formats a TimeSpan as total hours and minutes: 1 day, 3 hours and 5 minutes gives "27:05".
 * Math.Abs drops the sign of the hours.
 */
using System;

namespace Noris.Cyvelin.Srv.Extensions
{
    public static class TimeSpanExtensions
    {
        public static string ToHoursMinutesString(this TimeSpan source)
        {
            string totalHours = "00" + Math.Abs(source.Days * 24 + source.Hours).ToString();
            // Keeps at least two hour digits, with no upper limit: "005" gives "05", and "00123"
            // gives "123".
            int length = totalHours.Length - 2 > 2 ? totalHours.Length - 2 : 2;
            return totalHours.Right(length) + ":" + source.ToString("mm");
        }
    }
}
