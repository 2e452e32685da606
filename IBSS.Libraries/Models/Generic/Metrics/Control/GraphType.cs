namespace IBSS.Libraries.Models.Generic.Metrics.Control
{
    /// <summary>
    /// The kind of chart.
    /// </summary>
    public enum GraphType
    {
        Bar,
        Line
    }
}
