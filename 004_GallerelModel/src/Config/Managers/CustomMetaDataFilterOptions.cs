namespace Gallerel.Model.Config.Managers;

/// <summary>
/// How a custom metadata filter matches its value.
/// </summary>
public enum CustomMetaDataFilterOptions
{
    None = 0,
    ContainsOr = 1
}
