/*
 * Abstract panel base adding the JS manager name and the remove-button action for editable panels.
 */
using System.Web;

namespace Gallerel.WebClient.Models.Panels.Contracts
{
    public abstract class EditPanel : BasePanel
    {
        public string JSManager { get; set; }

        public string RemoveButtonAction { get; set; }
    }
}
