namespace Gallerel.Model.Config;

/// <summary>
/// Field names for resource details. Each value equals its member name, so a key stays the same
/// text as its constant.
/// </summary>
public static class ResourceDetailNames
{
    public const string StatusCode = "StatusCode";
    public const string Name = "Name";

    public const string Description = "Description";

    public const string MonitorAgent = "MonitorAgent";

    public const string Category = "Category";

    public const string Application = "Application";

    public const string LogText = "LogText";

    public const string ErrorCode = "ErrorCode";
}
