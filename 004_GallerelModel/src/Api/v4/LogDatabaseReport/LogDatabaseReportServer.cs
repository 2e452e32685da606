namespace Gallerel.Model.Api.v4.LogDatabaseReport;

/// <summary>
/// Where a log database is stored and the room it takes there.
/// </summary>
[Serializable]
public class LogDatabaseReportServer
{
    public int LogDatabaseId { get; set; }
    public string Server { get; set; }
    public string Database { get; set; }
    public string Version { get; set; }
    public long SizeInBytes { get; set; }
    public long FreeSpaceInBytes { get; set; }
}
