namespace Gallerel.Model.Api.v4.MessageControl;

/// <summary>
/// An event picked in a log database, with a comment on what was done to it.
/// </summary>
public class EventItem
{
    public EventItem() { }
    public EventItem(Guid eventId, int logDatabaseId) { EventId = eventId; LogDatabaseId = logDatabaseId; }

    public Guid EventId { get; set; }
    public int LogDatabaseId { get; set; }
    public string Comment { get; set; }
}

public class RequestStatus
{
    public bool StatusOk { get; set; }
    public string Message { get; set; }
}
