using Gallerel.WebClient.Models.Panels.Contracts;

namespace Gallerel.WebClient.Models.Panels
{
    /// <summary>
    /// Model for Edit Contracts Panel
    /// </summary>
    public class ContractsPanel : EditWithArtifactRenaming
    {
        /// <summary>
        /// Gets or sets the contracts modal identifier.
        /// </summary>
        /// <value>
        /// The contracts modal identifier.
        /// </value>
        public string ContractsModalId { get; set; }
        /// <summary>
        /// Gets or sets the contracts.
        /// </summary>
        /// <value>
        /// The contracts.
        /// </value>
        public string Contracts { get; set; }

        /// <summary>
        /// Gets or sets the edit contract manager modal identifier.
        /// </summary>
        /// <value>
        /// The edit contract manager modal identifier.
        /// </value>
        public string EditContractManager { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [hide system].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [hide system]; otherwise, <c>false</c>.
        /// </value>
        public bool HideSystem { get; set; }
    }
}
