using Gallerel.Model.Config;

namespace Gallerel.Model.Api.v4.FlowEventDetails;

/// <summary>
/// A search field of an event with (some of) its values: TotalNumberOfSearchFieldValues counts them
/// all.
/// </summary>
[Serializable]
public class FlowEventDetailsSearchField
{
    public int SearchFieldId { get; set; }
    public string Name { get; set; }
    public string ArtifactRenaming { get; set; }
    public string Description { get; set; }
    public string WebSite { get; set; }
    public KnownSearchFieldDataTypes KnownSearchFieldDataType { get; set; }
    public FlowEventDetailsSearchFieldState SearchFieldState { get; set; }
    public List<SearchFieldLink> SearchFieldLinks { get; set; }
    public List<FlowEventDetailsSearchFieldValue> SearchFieldValues { get; set; }
    public int TotalNumberOfSearchFieldValues { get; set; }
}

[Serializable]
public class FlowEventDetailsSearchFieldValue
{
    public long SearchFieldValueId { get; set; }

    public string Value { get; set; }
}

/// <summary>
/// What is known of a search field of an event.
/// </summary>
[Flags]
public enum FlowEventDetailsSearchFieldState
{
    None = 0,
    HasValue = 1,
    IsEmpty = 2,
    Ignored = 4,
    Suppressed = 8,
    ProcessingStateIsFailedOrIgnored = 16,
    HideableWithSetting = 32,
    DisplayableInAdminOnly = 64,
    Shared = 128,
    PendingShare = 256,
    Starred = 512
}
