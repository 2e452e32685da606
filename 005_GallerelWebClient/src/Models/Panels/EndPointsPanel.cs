using Gallerel.WebClient.Models.Panels.Contracts;

namespace Gallerel.WebClient.Models.Panels
{
    /// <summary>
    /// Model for Edit Endpoint Panel.
    /// </summary>
    public class EndPointsPanel : EditWithArtifactRenaming
    {
        /// <summary>
        /// Gets or sets the endpoints modal identifier.
        /// </summary>
        /// <value>
        /// The endpoints modal identifier.
        /// </value>
        public string EndPointsModalId { get; set; }

        /// <summary>
        /// Gets or sets the endpoints.
        /// </summary>
        /// <value>
        /// The endpoints.
        /// </value>
        public string EndPoints { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [visible in search].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [visible in search]; otherwise, <c>false</c>.
        /// </value>
        public bool VisibleInSearch { get; set; }
    }
}
