namespace IBSS.Libraries.Models.Generic.Metrics.Interfaces
{
    /// <summary>
    /// A vertical axis.
    /// </summary>
    public interface IYAxesScale
    {
    }
}
