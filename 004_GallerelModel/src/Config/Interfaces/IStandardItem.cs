namespace Gallerel.Model.Config.Interfaces;

/// <summary>
/// Adds name, description and web site to an item that has active and deleted flags; the standard
/// comparers compare these fields.
/// </summary>
public interface IStandardItem : IConfigActiveDeletedItem
{
    string Name { get; set; }

    string Description { get; set; }

    string WebSite { get; set; }
}
