namespace IBSS.Libraries.Api.Extensions
{
    /// <summary>
    /// How readily an entry of Cache may be evicted under memory pressure.
    /// </summary>
    public enum CachePriority
    {
        Default,
        Normal
    }
}
