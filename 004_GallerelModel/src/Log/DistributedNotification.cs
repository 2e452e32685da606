namespace Gallerel.Model.Log;

/// <summary>
/// A notification that the Monitoring Service sent (e.g. by an alarm), as a log database keeps it.
/// </summary>
[Serializable]
public class DistributedNotification
{
    public long DistributedNotificationId { get; set; }
    public DateTime LogDateTime { get; set; }
    public NotificationStatusCode StatusCode { get; set; }
    public NotificationType NotificationType { get; set; }
    public string LogText { get; set; }
    public int? AlarmId { get; set; }
}
