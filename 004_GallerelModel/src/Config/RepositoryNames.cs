namespace Gallerel.Model.Config;

/// <summary>
/// Repository names as string consts. Some are plural and some singular, so callers must use the
/// exact text.
/// </summary>
public static class RepositoryNames
{
    public const string Integrations = "Integrations";
    public const string Services = "Services";
    public const string Contracts = "Contracts";
    public const string MessageType = "MessageType";
    public const string EndPoint = "EndPoint";
    public const string Systems = "Systems";
}
