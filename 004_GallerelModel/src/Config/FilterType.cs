namespace Gallerel.Model.Config;

/// <summary>
/// Filter sources, using the same numbers as DisplayFieldType but without 2 and 11.
/// </summary>
public enum FilterType
{
    EventDetail = 1,
    SearchField = 3,
    EventComment = 4,
    ResourceDetail = 10
}
