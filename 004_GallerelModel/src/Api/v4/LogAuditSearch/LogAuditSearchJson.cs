namespace Gallerel.Model.Api.v4.LogAuditSearch;

/// <summary>
/// A search of the audit log: entries logged in the window (either end open), of one level when
/// given, a page of them, newest first.
/// </summary>
public class LogAuditSearchJson
{
    public DateTimeOffset? From { get; set; }
    public DateTimeOffset? To { get; set; }
    public Gallerel.Model.Log.LogAuditLevel? Level { get; set; }
    public int Page { get; set; } = 1;
    public int NumberOfItems { get; set; } = 25;
}
