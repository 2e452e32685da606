using IBSS.Libraries.Plugins.Core.CustomFieldPlugin.Interfaces;

namespace IBSS.Libraries.Plugins.Core.CustomFieldPlugin.Models
{
    /// <summary>
    /// A repository message type as a custom field plugin sees it.
    /// </summary>
    public class MessageType : IRepositoryItem
    {
        public int MessageTypeId { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public string WebSite { get; set; }

        public string ArtifactRenaming { get; set; }
    }
}
