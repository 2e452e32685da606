using Gallerel.WebClient.Models.Panels.Contracts;

namespace Gallerel.WebClient.Models.Panels
{
    /// <summary>
    /// Base model for Edit Applications Panel.
    /// </summary>
    public class ApplicationsPanel : EditWithArtifactRenaming
    {
        /// <summary>
        /// Gets or sets the applications modal identifier.
        /// </summary>
        /// <value>
        /// The applications modal identifier.
        /// </value>
        public string ApplicationsModalId { get; set; }

        /// <summary>
        /// Gets or sets the applications.
        /// </summary>
        /// <value>
        /// The applications.
        /// </value>
        public string Applications { get; set; }
    }
}
