/*
 * Footer model for save, close, delete and restore buttons. It adds create and modify permission
 * flags, a PermittedCreateOrModify object and an inside-card flag.
 */
using System.Web;
using System.Web.Mvc;
using DotLiquid;

namespace Gallerel.WebClient.Models.Panels.Footers
{
    public class SaveAndCloseWithDeleteAndRestoreAccessPanel
    {
        public string NgShow { get; set; }
        public string NgIsAdd { get; set; }
        public string NgMissing { get; set; }
        public string ModelName { get; set; }
        public string CloseLink { get; set; }


        /// <summary>
        /// Builds an Angular condition suffix: an NgIsAdd of "isAdd" yields " &amp;&amp; !isAdd",
        /// and a blank value yields nothing.
        /// </summary>
        public MvcHtmlString DisableOnAdd()
        {
            if (string.IsNullOrWhiteSpace(this.NgIsAdd))
            {
                return MvcHtmlString.Empty;
            }

            return new MvcHtmlString($" && !{this.NgIsAdd}");
        }

        public bool IsPermitedModify { get; set; }

        public bool IsPermitedCreate { get; set; }
        public PermittedCreateOrModify PermittedCreateOrModify { get; set; }

        public bool InsideCard { get; set; }
    }
}
