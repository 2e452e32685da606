namespace IBSS.Libraries.Models.Generic.Metrics.Interfaces
{
    /// <summary>
    /// The axes of a chart.
    /// </summary>
    public interface IScales
    {
    }
}
