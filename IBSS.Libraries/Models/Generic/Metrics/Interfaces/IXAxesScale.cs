namespace IBSS.Libraries.Models.Generic.Metrics.Interfaces
{
    /// <summary>
    /// A horizontal axis.
    /// </summary>
    public interface IXAxesScale
    {
    }
}
