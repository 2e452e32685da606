/*
 * Extends DefaultFilterPart with IconHelper and AppendTo; AppendToParrent writes an
 * append-to-parrent attribute only when AppendTo is not blank, and an empty string otherwise.
 */
using System.Web;
using System.Web.Mvc;

namespace Gallerel.WebClient.Models.Parts.Select2
{
    public class StatusCodePart : DefaultFilterPart
    {
        public string IconHelper { get; set; }
        public string AppendTo { get; set; }

        public MvcHtmlString AppendToParrent()
        {
            if (!string.IsNullOrWhiteSpace(AppendTo))
            {
                return new MvcHtmlString("append-to-parrent=\"" + AppendTo + "\"");
            }

            return MvcHtmlString.Empty;
        }
    }
}
