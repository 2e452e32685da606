/*
 * Footer model for save, close, delete and restore buttons without permission fields. It adds
 * optional save-and-show icon, link and disabled strings, each defaulting to empty.
 */
using Gallerel.WebClient.Models.Panels.Footers;
using System.Web;
using System.Web.Mvc;

namespace Gallerel.WebClient.Models.Panels.Footers
{
    public class SaveAndCloseWithDeleteAndRestorePanel
    {
        public string NgShow { get; set; }
        public string NgIsAdd { get; set; }
        public string NgMissing { get; set; }
        public string ModelName { get; set; }
        public string CloseLink { get; set; }
        public string SaveAndShowIcon { get; set; } = string.Empty;
        public string SaveAndShowLink { get; set; } = string.Empty;
        public string SaveAndShowDisabled { get; set; } = string.Empty;


        /// <summary>
        /// Appended to a disable expression: an NgIsAdd of "vm.isNew" returns " &amp;&amp;
        /// !vm.isNew", while null or whitespace yields an empty string.
        /// </summary>
        public MvcHtmlString DisableOnAdd()
        {
            if (string.IsNullOrWhiteSpace(this.NgIsAdd))
            {
                return MvcHtmlString.Empty;
            }

            return new MvcHtmlString($" && !{this.NgIsAdd}");
        }
    }
}
