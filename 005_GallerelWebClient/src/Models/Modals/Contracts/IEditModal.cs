namespace Gallerel.WebClient.Models.Modals.Contracts
{
    /// <summary>
    /// A modal.
    /// </summary>
    public interface IEditModal
        : IBaseModel
    {
        /// <summary>
        /// The name of the JSManager to control the jumping between modal boxes...
        /// </summary>
        string JSManager { get; set; }
    }
}
