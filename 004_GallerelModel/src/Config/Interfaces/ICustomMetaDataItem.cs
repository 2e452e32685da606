namespace Gallerel.Model.Config.Interfaces;

/// <summary>
/// An item that carries custom metadata (the repository items).
/// </summary>
public interface ICustomMetaDataItem
{
    List<CustomMetaData> CustomMetaDatas { get; set; }

    int? GetItemId();

    /// <summary>
    /// The kind of item as its custom metadata is stored for it.
    /// </summary>
    CustomMetaDataRepositoryTypes GetCustomMetaDataRepositoryType();
}
