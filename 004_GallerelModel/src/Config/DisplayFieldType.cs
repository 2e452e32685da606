namespace Gallerel.Model.Config;

/// <summary>
/// Sources of a display field; it shares numbers 1, 3, 4 and 10 with FilterType.
/// </summary>
public enum DisplayFieldType
{
    EventDetail = 1,
    Repository = 2,
    SearchField = 3,
    EventComment = 4,
    ResourceDetail = 10,
    ResourceDynamicValue = 11
}
