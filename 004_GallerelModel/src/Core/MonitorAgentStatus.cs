namespace Gallerel.Model.Core;

/// <summary>
/// Whether a monitor agent answered, and when it was last asked.
/// </summary>
public class MonitorAgentStatus
{
    public bool IsAlive { get; set; }

    public DateTime LastPing { get; set; }
}
