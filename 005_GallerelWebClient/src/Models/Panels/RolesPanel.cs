using Gallerel.WebClient.Models.Panels.Contracts;

namespace Gallerel.WebClient.Models.Panels
{
    /// <summary>
    /// Model for the Roles Panel
    /// </summary>
    public class RolesPanel : EditPanel
    {
        /// <summary>
        /// Gets or sets the roles modal identifier.
        /// </summary>
        /// <value>
        /// The roles modal identifier.
        /// </value>
        public string RolesModalId { get; set; }

        /// <summary>
        /// Gets or sets the roles.
        /// </summary>
        /// <value>
        /// The roles.
        /// </value>
        public string Roles { get; set; }
    }
}
