using System;

namespace IBSS.Libraries.Common.Generic
{
    /// <summary>
    /// Date and time helpers.
    /// </summary>
    public static class DateTimes
    {
        public enum Unit
        {
            Second,
            Minute,
            Hour,
            Day
        }

        /// <summary>
        /// The first tick of the unit the time is in, e.g. 10:20 gives 10:00 for an hour.
        /// </summary>
        public static DateTime StartOf(this DateTime time, Unit unit)
        {
            return unit == Unit.Second ? new DateTime(time.Year, time.Month, time.Day, time.Hour, time.Minute, time.Second, time.Kind)
                : unit == Unit.Minute ? new DateTime(time.Year, time.Month, time.Day, time.Hour, time.Minute, 0, time.Kind)
                : unit == Unit.Hour ? new DateTime(time.Year, time.Month, time.Day, time.Hour, 0, 0, time.Kind)
                : time.Date;
        }

        /// <summary>
        /// The last tick of the unit the time is in, e.g. 10:20 gives 10:59:59.9999999 for an hour.
        /// </summary>
        public static DateTime EndOf(this DateTime time, Unit unit)
        {
            var start = StartOf(time, unit);
            var length = unit == Unit.Second ? TimeSpan.FromSeconds(1) : unit == Unit.Minute ? TimeSpan.FromMinutes(1) : unit == Unit.Hour ? TimeSpan.FromHours(1) : TimeSpan.FromDays(1);
            return start + length - TimeSpan.FromTicks(1);
        }

        /// <summary>
        /// The date in the culture's short date pattern, e.g. 2026-12-18 for sv-SE.
        /// </summary>
        public static string ToFormatedShortDate(this DateTime time, string cultureName)
        {
            return time.ToString("d", System.Globalization.CultureInfo.GetCultureInfo(cultureName));
        }
    }
}
