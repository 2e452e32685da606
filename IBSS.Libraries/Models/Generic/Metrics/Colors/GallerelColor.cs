namespace IBSS.Libraries.Models.Generic.Metrics.Colors
{
    /// <summary>
    /// The color palettes of charts.
    /// </summary>
    public enum GallerelColor
    {
        StockExchangeMix33
    }
}
