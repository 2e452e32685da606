using IBSS.Libraries.Models.Generic.Metrics.Interfaces;

namespace IBSS.Libraries.Models.Generic.Metrics.Options.DisplayFormat
{
    /// <summary>
    /// The format of a time axis counted in seconds (moment.js tokens).
    /// </summary>
    public class DisplayFormatSecond : IDisplayFormat
    {
        public string second { get; set; }
    }
}
