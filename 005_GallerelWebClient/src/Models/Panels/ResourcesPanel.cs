using Gallerel.WebClient.Models.Panels.Contracts;

namespace Gallerel.WebClient.Models.Panels
{
    /// <summary>
    /// Model for Edit Resources Panel
    /// </summary>
    public class ResourcesPanel : EditWithArtifactRenaming
    {
        /// <summary>
        /// Gets or sets the resources modal identifier.
        /// </summary>
        /// <value>
        /// The resources modal identifier.
        /// </value>
        public string ResourcesModalId { get; set; }

        /// <summary>
        /// Gets or sets the resources.
        /// </summary>
        /// <value>
        /// The resources.
        /// </value>
        public string Resources { get; set; }
    }
}
