namespace Gallerel.Model.Log;

/// <summary>
/// One entry of the audit log: what a user did, how it went and how long it took (milliseconds).
/// </summary>
[Serializable]
public class LogAudit
{
    public int LogAuditId { get; set; }
    public DateTime LogDateTime { get; set; }
    public string UserName { get; set; }
    public string Source { get; set; }
    public string Action { get; set; }
    public string Information { get; set; }
    public string Message { get; set; }
    public LogAuditStatus Status { get; set; }
    public LogAuditLevel Level { get; set; }
    public Guid? CorrelationId { get; set; }
    public long Duration { get; set; }
}
