using IBSS.Libraries.Models.Generic.Metrics.Interfaces;

namespace IBSS.Libraries.Models.Generic.Metrics.Options
{
    /// <summary>
    /// The options of a chart: whether it resizes, its tooltips and its axes.
    /// </summary>
    public class ScalesResponsiveTooltipsOptions
    {
        public bool responsive { get; set; }

        public object tooltips { get; set; }

        public IScales scales { get; set; }
    }
}
