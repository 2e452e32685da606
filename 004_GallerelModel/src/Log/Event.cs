namespace Gallerel.Model.Log;

/// <summary>
/// A logged event, as a search result carries it.
/// </summary>
[Serializable]
public class Event
{
}
