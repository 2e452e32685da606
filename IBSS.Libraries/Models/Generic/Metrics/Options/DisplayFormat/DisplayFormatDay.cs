using IBSS.Libraries.Models.Generic.Metrics.Interfaces;

namespace IBSS.Libraries.Models.Generic.Metrics.Options.DisplayFormat
{
    /// <summary>
    /// The format of a time axis counted in days (moment.js tokens).
    /// </summary>
    public class DisplayFormatDay : IDisplayFormat
    {
        public string day { get; set; }
    }
}
