namespace IBSS.Libraries.Models.Generic.Metrics.Interfaces
{
    /// <summary>
    /// How a time axis shows its unit.
    /// </summary>
    public interface IDisplayFormat
    {
    }
}
