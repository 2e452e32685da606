namespace IBSS.Libraries.Models.Generic.Metrics.Control
{
    /// <summary>
    /// What a chart shows and over which time range ("hourly", "monthly", ...).
    /// </summary>
    public class GraphOptions
    {
        public string Name { get; set; }

        public string TimeRange { get; set; }
    }
}
