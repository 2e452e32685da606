using IBSS.Libraries.Models.Generic.Metrics.Interfaces;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace IBSS.Libraries.Models.Generic.Metrics.Options.Scales
{
    /// <summary>
    /// The horizontal and vertical axes of a chart.
    /// </summary>
    public class XYAxesScales : IScales
    {
        [JsonProperty("xAxes")]
        public List<IXAxesScale> XAxes { get; set; }

        [JsonProperty("yAxes")]
        public List<IYAxesScale> YAxes { get; set; }
    }
}
