namespace Gallerel.Model.Api.v4.Status;

/// <summary>
/// A monitor view's status, by the values of MonitorStatusCode.
/// </summary>
public enum MonitorViewStatusCodes
{
    OK = 0,
    Warning = 1,
    Error = 2,
    Unavailable = 3,
    ConnectionError = 4
}
