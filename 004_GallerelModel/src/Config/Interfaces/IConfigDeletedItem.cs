namespace Gallerel.Model.Config.Interfaces;

/// <summary>
/// Adds a deleted flag to a tracked item.
/// </summary>
public interface IConfigDeletedItem : IConfigCreatedChangedItem
{
    bool IsDeleted { get; set; }
}
