using IBSS.Libraries.Models.Generic.Metrics.Interfaces;

namespace IBSS.Libraries.Models.Generic.Metrics.Options.Scales.YAxesScale
{
    /// <summary>
    /// A vertical axis with a label whose ticks start at zero.
    /// </summary>
    public class LineYAxesStackedLableTicksBeginAtZeroScale : IYAxesScale
    {
        public LineYAxesStackedLableTicksBeginAtZeroScale(string label)
        {
            scaleLabel = new { display = true, labelString = label };
        }

        public bool stacked { get; set; }

        public object scaleLabel { get; }

        public object ticks => new { beginAtZero = true };
    }
}
