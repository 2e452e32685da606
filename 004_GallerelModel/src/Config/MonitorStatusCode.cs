namespace Gallerel.Model.Config;

/// <summary>
/// Resource status, rising in severity from OK at 0.
/// </summary>
[Serializable]
public enum MonitorStatusCode
{
    OK = 0,
    WARNING = 1,
    ERROR = 2,
    UNAVAILABLE = 3,
    CONNECTION_ERROR = 4,
    /// <summary>
    /// A view whose status nothing has set yet.
    /// </summary>
    NoOutboundErrors = 5
}
