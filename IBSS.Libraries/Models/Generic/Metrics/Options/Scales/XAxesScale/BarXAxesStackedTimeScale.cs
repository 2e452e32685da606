using IBSS.Libraries.Models.Generic.Metrics.Interfaces;

namespace IBSS.Libraries.Models.Generic.Metrics.Options.Scales.XAxesScale
{
    /// <summary>
    /// A time axis of a (stacked) bar chart.
    /// </summary>
    public class BarXAxesStackedTimeScale : IXAxesScale
    {
        public string type => "time";

        public bool stacked { get; set; }

        public TimeScale time { get; set; }
    }
}
