using Gallerel.Model.Config;

namespace Gallerel.Model.Log.NotificationSearch;

/// <summary>
/// A search of distributed notifications: the window (UTC), the page, the log databases to search
/// and, when given, the alarms and monitor views the notifications must come from.
/// </summary>
public class SearchParameters
{
    public DateTime From { get; set; }
    public DateTime To { get; set; }
    public Guid CorrelationId { get; set; }
    public int Page { get; set; }
    public int NumberOfItems { get; set; }
    public List<LogDatabase> LogDatabases { get; set; }
    public List<Alarm> Alarms { get; set; }
    public List<MonitorView> MonitorViews { get; set; }
}
