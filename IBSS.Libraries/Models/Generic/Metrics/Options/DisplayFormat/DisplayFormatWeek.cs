using IBSS.Libraries.Models.Generic.Metrics.Interfaces;

namespace IBSS.Libraries.Models.Generic.Metrics.Options.DisplayFormat
{
    /// <summary>
    /// The format of a time axis counted in weeks (moment.js tokens).
    /// </summary>
    public class DisplayFormatWeek : IDisplayFormat
    {
        public string week { get; set; }
    }
}
