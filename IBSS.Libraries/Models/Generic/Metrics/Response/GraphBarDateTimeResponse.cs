using IBSS.Libraries.Models.Generic.Metrics.DataSet;
using IBSS.Libraries.Models.Generic.Metrics.Options;
using System;
using System.Collections.Generic;

namespace IBSS.Libraries.Models.Generic.Metrics.Response
{
    /// <summary>
    /// A bar chart over time: one label per interval and the series of values.
    /// </summary>
    public class GraphBarDateTimeResponse
    {
        public List<DateTime> Labels { get; } = new List<DateTime>();

        public List<BarLongDataSet> Datasets { get; } = new List<BarLongDataSet>();

        public ScalesResponsiveTooltipsOptions Options { get; set; }

        public void AddLabel(DateTime label) => Labels.Add(label);
    }
}
