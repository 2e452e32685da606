using Gallerel.Model.Log;

namespace Gallerel.Model.Api.v4.MonitorSearchResult;

/// <summary>
/// A monitor event found by a search.
/// </summary>
[Serializable]
public class MonitorSearchResultEvent : MonitorEvent
{
}
