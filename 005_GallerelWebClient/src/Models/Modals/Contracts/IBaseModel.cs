using System.Web.Mvc;

namespace Gallerel.WebClient.Models.Modals.Contracts
{
    /// <summary>
    /// A modal.
    /// </summary>
    public interface IBaseModel
    {
        /// <summary>
        /// The Id of the "modal"..
        /// </summary>
        string ModalId { get; set; }

        /// <summary>
        /// A title of the modal.
        /// </summary>
        string Title { get; set; }

        /// <summary>
        /// Returns ready-made markup that Razor writes without encoding it again.
        /// </summary>
        MvcHtmlString WriteIcon();
    }
}
