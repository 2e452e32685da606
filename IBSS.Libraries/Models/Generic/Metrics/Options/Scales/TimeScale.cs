using IBSS.Libraries.Models.Generic.Metrics.Interfaces;

namespace IBSS.Libraries.Models.Generic.Metrics.Options.Scales
{
    /// <summary>
    /// A time axis: its unit, the step between ticks and the formats of labels and tooltips.
    /// </summary>
    public class TimeScale
    {
        public string unit { get; set; }

        public int unitStepSize { get; set; }

        public IDisplayFormat displayFormats { get; set; }

        public string tooltipFormat { get; set; }
    }
}
