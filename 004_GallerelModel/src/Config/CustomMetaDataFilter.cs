using Gallerel.Model.Config.Managers;

namespace Gallerel.Model.Config;

/// <summary>
/// Keeps the items whose value of one custom metadata matches: with no value, items that have the
/// custom metadata at all; with ContainsOr, a value containing any of the comma-separated texts;
/// otherwise a value containing the text (any case).
/// </summary>
public class CustomMetaDataFilter
{
    public int Id { get; set; }

    public string Name { get; set; }

    public string Value { get; set; }

    public CustomMetaDataFilterOptions Options { get; set; }
}
