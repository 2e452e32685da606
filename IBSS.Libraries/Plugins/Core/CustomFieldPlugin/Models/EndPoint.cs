using IBSS.Libraries.Plugins.Core.CustomFieldPlugin.Interfaces;

namespace IBSS.Libraries.Plugins.Core.CustomFieldPlugin.Models
{
    /// <summary>
    /// A repository end point as a custom field plugin sees it.
    /// </summary>
    public class EndPoint : IRepositoryItem
    {
        public int EndPointId { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public string WebSite { get; set; }

        public string ArtifactRenaming { get; set; }
    }
}
