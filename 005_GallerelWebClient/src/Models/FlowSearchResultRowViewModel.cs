/*
 * Describes one row of a flow search result: its index, the event, the columns to show, its
 * group-by values and visualization, plus print mode and nullable collapse and lazy-loading flags.
 */
using System.Collections.Generic;
using Gallerel.Model.Api.v4.FlowSearchResult;
using Gallerel.Model.Config;
using Gallerel.WebClient.Models.FlowSearch;

namespace Gallerel.WebClient.Models
{
    public class FlowSearchResultRowViewModel
    {
        public int Index { get; set; }
        public LogView LogView { get; set; }
        public List<DisplayField> Columns { get; set; }
        public FlowSearchResultEvent Event { get; set; }
        public long FlowSearchGroup { get; set; }
        public bool IsPrintMode { get; set; }
        public bool? DisplayCollapsed { get; set; }
        public bool? GroupByLazyLoading { get; set; }
        public List<FlowSearchGroupByWithValue> GroupByValues { get; set; }
        public FlowSearchResultVisualizationViewModel Visualization { get; set; }
    }
}
