using Gallerel.Model.Config;

namespace Gallerel.Model.Log;

/// <summary>
/// A change of state of a monitored resource, as the Monitoring Service writes it.
/// </summary>
[Serializable]
public class MonitorEvent
{
    public long MonitorEventId { get; set; }

    public DateTime LogDateTime { get; set; }

    public MonitorStatusCode StatusCode { get; set; }

    /// <summary>
    /// The status shown instead of StatusCode when the resource uses an expected state.
    /// </summary>
    public MonitorStatusCode ExpectedStatusCode { get; set; }

    public bool UsingExpectedState { get; set; }

    public int ErrorCode { get; set; }

    public string LogText { get; set; }

    public Resource Resource { get; set; }
}
