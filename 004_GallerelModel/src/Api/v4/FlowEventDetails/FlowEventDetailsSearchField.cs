namespace Gallerel.Model.Api.v4.FlowEventDetails;

/// <summary>
/// A search field of an event with the values found for it.
/// </summary>
[Serializable]
public class FlowEventDetailsSearchField
{
    public int SearchFieldId { get; set; }

    public string Name { get; set; }

    public List<FlowEventDetailsSearchFieldValue> SearchFieldValues { get; set; }
}
