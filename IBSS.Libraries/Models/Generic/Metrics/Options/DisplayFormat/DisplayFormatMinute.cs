using IBSS.Libraries.Models.Generic.Metrics.Interfaces;

namespace IBSS.Libraries.Models.Generic.Metrics.Options.DisplayFormat
{
    /// <summary>
    /// The format of a time axis counted in minutes (moment.js tokens).
    /// </summary>
    public class DisplayFormatMinute : IDisplayFormat
    {
        public string minute { get; set; }
    }
}
