using IBSS.Libraries.Models.Generic.Metrics.Interfaces;

namespace IBSS.Libraries.Models.Generic.Metrics.Options.DisplayFormat
{
    /// <summary>
    /// The format of a time axis counted in months (moment.js tokens).
    /// </summary>
    public class DisplayFormatMonth : IDisplayFormat
    {
        public string month { get; set; }
    }
}
