using System;
using System.Collections.Generic;

namespace IBSS.Libraries.Common.Generic
{
    /// <summary>
    /// Time span helpers: a span as text in its units (days, hours, minutes, seconds, milliseconds).
    /// </summary>
    public static class TimeSpans
    {
        /// <summary>
        /// The span as its non-zero units, largest first, e.g. "1d 2h 5m" or "3s 250ms"; "0ms" when
        /// empty, a leading "-" when negative.
        /// </summary>
        public static string ToReadableString(this TimeSpan timeSpan)
        {
            var span = timeSpan.Duration();
            var parts = new List<string>();
            Add(parts, span.Days, "d");
            Add(parts, span.Hours, "h");
            Add(parts, span.Minutes, "m");
            Add(parts, span.Seconds, "s");
            Add(parts, span.Milliseconds, "ms");

            return (timeSpan < TimeSpan.Zero ? "-" : "") + (parts.Count == 0 ? "0ms" : string.Join(" ", parts));
        }

        /// <summary>
        /// The span cut down to its largest `units` non-zero units, e.g. 2h 3m 4s to 2h with 1.
        /// </summary>
        public static TimeSpan Floor(TimeSpan timeSpan, int units)
        {
            long[] sizes = { TimeSpan.TicksPerDay, TimeSpan.TicksPerHour, TimeSpan.TicksPerMinute, TimeSpan.TicksPerSecond, TimeSpan.TicksPerMillisecond };
            long ticks = Math.Abs(timeSpan.Ticks), kept = 0;

            foreach (long size in sizes)
            {
                if (units <= 0)
                    break;

                long whole = ticks / size;
                if (whole > 0 || kept > 0)
                {
                    kept += whole * size;
                    ticks -= whole * size;
                    units--;
                }
            }

            return TimeSpan.FromTicks(timeSpan.Ticks < 0 ? -kept : kept);
        }

        private static void Add(List<string> parts, int value, string unit)
        {
            if (value > 0)
                parts.Add(value + unit);
        }
    }
}
