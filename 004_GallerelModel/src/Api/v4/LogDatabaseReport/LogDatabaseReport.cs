namespace Gallerel.Model.Api.v4.LogDatabaseReport;

/// <summary>
/// What a log database holds: the rows of each of its tables and the span of its events.
/// </summary>
[Serializable]
public class LogDatabaseReport
{
    public int LogDatabaseId { get; set; }
    public string Database { get; set; }
    public DateTime? FirstEvent { get; set; }
    public DateTime? LastEvent { get; set; }
    public Dictionary<string, long> RowsPerTable { get; set; } = new Dictionary<string, long>();
}
