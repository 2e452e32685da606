namespace IBSS.Libraries.Plugins.Core.CustomFieldPlugin.Interfaces
{
    /// <summary>
    /// A repository item as a custom field plugin sees it.
    /// </summary>
    public interface IRepositoryItem
    {
        string Name { get; set; }

        string Description { get; set; }

        string WebSite { get; set; }

        string ArtifactRenaming { get; set; }
    }
}
