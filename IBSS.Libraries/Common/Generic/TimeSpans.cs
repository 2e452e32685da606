using System;
using System.Collections.Generic;

namespace IBSS.Libraries.Common.Generic
{
    /// <summary>
    /// Time span helpers.
    /// </summary>
    public static class TimeSpans
    {
        /// <summary>
        /// The span cut down to its largest units, e.g. 1 day 3 hours 5 minutes with 1 unit gives 1 day.
        /// </summary>
        public static TimeSpan Floor(TimeSpan span, int units)
        {
            long[] sizes = { TimeSpan.TicksPerDay, TimeSpan.TicksPerHour, TimeSpan.TicksPerMinute, TimeSpan.TicksPerSecond, TimeSpan.TicksPerMillisecond };
            long ticks = span.Ticks, kept = 0;
            foreach (long size in sizes)
            {
                if (units <= 0)
                    break;
                long part = ticks / size * size;
                if (part != 0 || kept != 0)
                    units--;
                kept += part;
                ticks -= part;
            }

            return new TimeSpan(kept);
        }

        /// <summary>
        /// The span in words, e.g. "1 day 3 hours 5 minutes 2 seconds 10 ms" ("0 ms" when empty).
        /// </summary>
        public static string ToReadableString(this TimeSpan span)
        {
            var parts = new List<string>();
            if (span < TimeSpan.Zero)
            {
                parts.Add("-");
                span = span.Negate();
            }

            void Add(int value, string unit)
            {
                if (value != 0)
                    parts.Add(value + " " + unit + (value == 1 || unit == "ms" ? "" : "s"));
            }

            Add(span.Days, "day");
            Add(span.Hours, "hour");
            Add(span.Minutes, "minute");
            Add(span.Seconds, "second");
            Add(span.Milliseconds, "ms");
            return parts.Count == 0 || (parts.Count == 1 && parts[0] == "-") ? "0 ms" : string.Join(" ", parts);
        }
    }
}
