namespace Gallerel.Model.Log;

/// <summary>
/// An event of the monitoring, as a search result carries it.
/// </summary>
[Serializable]
public class MonitorEvent
{
}
