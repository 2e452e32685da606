namespace Gallerel.Model.Config.Managers;

/// <summary>
/// A repository item that uses custom metadata, with its values.
/// </summary>
public class CustomMetaDataUses
{
    public CustomMetaDataRepositoryTypes RepositoryType { get; set; }

    public int ItemId { get; set; }

    public string Name { get; set; }

    public string Description { get; set; }

    public List<CustomMetaData> CustomMetaDatas { get; set; }
}
