namespace Gallerel.Model.Api.v4.Status;

/// <summary>
/// The status of a part. Information, Warning, Error and Critical share their values with
/// UserNotificationStatus, so a user notification keeps its status on the board.
/// </summary>
public enum PartStatusCode
{
    OK = 0,
    Information = 1,
    Warning = 2,
    Attention = 3,
    Error = 4,
    Unavailable = 5,
    NoMonitorView = 6,
    RelationsError = 7,
    Critical = 8
}
