/*
 * Adds timeline chart settings to BasePart; ListOfTimelineControllers defaults to empty and both
 * flags to false.
 */
using Gallerel.WebClient.Models.Parts.Base;

namespace Gallerel.WebClient.Models.Parts
{
    public class MonitorTimelineChartPart : BasePart
    {
        public string ListOfTimelineControllers { get; set; } = "";
        public bool ShowCustomizeButton { get; set; }
        public bool StartCollapsed { get; set; }
    }
}
