namespace IBSS.Libraries.Models.Generic.Artifacts.Extensions
{
    /// <summary>
    /// The product's programs as the ProductArtifactsPath system parameter lists them.
    /// </summary>
    public enum ArtifactTypes
    {
        LogAPI,
        WebAPI,
        WebClient,
        LoggingService,
        MonitoringService
    }
}
