/*
 * Abstract base for modal view models, holding an id, an accessibility label, a title, text and
 * optional icon markup. WriteIcon returns Icon unencoded, or an empty HTML string when Icon is
 * null or whitespace.
 */
using Gallerel.WebClient.Models.Modals.Contracts;
using System.Web;
using System.Web.Mvc;

namespace Gallerel.WebClient.Models.Modals.Contracts
{
    public abstract class BaseModal : IBaseModel
    {
        public string ModalId { get; set; }
        public string AriaLabelledBy { get; set; }

        public string Title { get; set; }
        public string Text { get; set; }

        public string Icon { get; set; }

        public MvcHtmlString WriteIcon()
        {
            if (!string.IsNullOrWhiteSpace(this.Icon))
            {
                return new MvcHtmlString(this.Icon);
            }
            return MvcHtmlString.Empty; 
        }

    }
}
