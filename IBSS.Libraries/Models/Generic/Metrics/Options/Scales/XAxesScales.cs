using IBSS.Libraries.Models.Generic.Metrics.Interfaces;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace IBSS.Libraries.Models.Generic.Metrics.Options.Scales
{
    /// <summary>
    /// The horizontal axes of a chart.
    /// </summary>
    public class XAxesScales : IScales
    {
        [JsonProperty("xAxes")]
        public List<IXAxesScale> XAxes { get; set; }
    }
}
