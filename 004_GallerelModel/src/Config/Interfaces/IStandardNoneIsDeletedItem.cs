namespace Gallerel.Model.Config.Interfaces;

/// <summary>
/// Same three fields, but it derives directly from the tracked item, so it has no IsDeleted or
/// IsActive.
/// </summary>
public interface IStandardNoneIsDeletedItem : IConfigCreatedChangedItem
{
    string Name { get; set; }

    string Description { get; set; }

    string WebSite { get; set; }
}
