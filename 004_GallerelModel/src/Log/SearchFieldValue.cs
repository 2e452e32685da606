namespace Gallerel.Model.Log;

/// <summary>
/// A logged search field value of an event, as a search result carries it.
/// </summary>
[Serializable]
public class SearchFieldValue
{
    public int SearchFieldId { get; set; }
    public string Value { get; set; }
}
