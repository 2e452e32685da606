namespace Gallerel.Model.Config.Interfaces;

/// <summary>
/// A standard item that also has renaming text, custom fields and metadata, and a repository type.
/// </summary>
public interface IRepositoryItem : IStandardItem
{
    string ArtifactRenaming { get; set; }
    List<CustomField> CustomFields { get; set; }
    List<CustomMetaData> CustomMetaDatas { get; set; }

    RepositoryTypes GetItemType();
}
