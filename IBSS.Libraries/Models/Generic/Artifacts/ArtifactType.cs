namespace IBSS.Libraries.Models.Generic.Artifacts
{
    /// <summary>
    /// The product's programs.
    /// </summary>
    public enum ArtifactType
    {
        WebAPI,
        Web,
        SqlServer
    }
}
