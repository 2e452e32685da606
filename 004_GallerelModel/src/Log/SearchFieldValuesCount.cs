namespace Gallerel.Model.Log;

/// <summary>
/// How many values of a search field an event has.
/// </summary>
[Serializable]
public class SearchFieldValuesCount
{
    public int SearchFieldId { get; set; }
    public int TotalNumberOfValues { get; set; }
}
