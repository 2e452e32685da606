namespace Gallerel.WebClient.Models
{
    using Gallerel.Model.Api.v1_0;
    using Gallerel.WebClient.Models.Modals.Contracts;

    /// <summary>
    /// Form view model.
    /// </summary>
    public class ResendMessageModal : EditModal
    {
        /// <summary>
        /// Gets or sets a value indicating whether Repair permission exists.
        /// </summary>
        public bool RepairPermission { get; set; }
    }
}
