namespace Gallerel.Model.Config;

/// <summary>
/// Notification levels 0, 1, 2, 4 and 8; the enum has no Flags attribute.
/// </summary>
public enum UserNotificationStatus
{
    Ok = 0,
    Information = 1,
    Warning = 2,
    Error = 4,
    Critical = 8
}
