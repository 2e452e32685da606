namespace Gallerel.Model.Config;

/// <summary>
/// Each value is a power of two that matches the same kind in CustomMetaDataRepositoryTypes, for
/// example Integration and Integrations are both 1. Folder is 0.
/// </summary>
public enum RepositoryTypes
{
    Folder = 0,
    Integration = 1,
    Service = 2,
    MessageType = 4,
    EndPoint = 8,
    System = 16,
    Contract = 32,
    Application = 64
}
