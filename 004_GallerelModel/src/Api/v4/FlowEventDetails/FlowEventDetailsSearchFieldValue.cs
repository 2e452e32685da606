namespace Gallerel.Model.Api.v4.FlowEventDetails;

/// <summary>
/// A value found for a search field of an event.
/// </summary>
[Serializable]
public class FlowEventDetailsSearchFieldValue
{
    public long SearchFieldValueId { get; set; }

    public string Value { get; set; }
}
