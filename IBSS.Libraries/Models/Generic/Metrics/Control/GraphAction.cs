namespace IBSS.Libraries.Models.Generic.Metrics.Control
{
    /// <summary>
    /// A chart asked for: its kind and options.
    /// </summary>
    public class GraphAction
    {
        public GraphType GraphType { get; set; }

        public GraphOptions Options { get; set; }
    }
}
