namespace Gallerel.Model.Config.Interfaces;

/// <summary>
/// A deletable monitor item with name, description, web site and renaming text.
/// </summary>
public interface IMonitorItem : IConfigDeletedItem
{
    string Name { get; set; }

    string Description { get; set; }

    string WebSite { get; set; }
    string ArtifactRenaming { get; set; }
}
