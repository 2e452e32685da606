using System;

namespace IBSS.Libraries.Models.Generic.Base.Time
{
    /// <summary>
    /// A span of time from Start to End.
    /// </summary>
    public class DateTimeRange
    {
        public DateTimeRange(DateTime start, DateTime end)
        {
            Start = start;
            End = end;
        }

        public DateTime Start { get; set; }

        public DateTime End { get; set; }
    }
}
