/*
 * Extends DefaultFilterPart with icon, append target and disabled settings, and renders the last
 * two as optional HTML attributes.
 */
using System.Web;
using System.Web.Mvc;

namespace Gallerel.WebClient.Models.Parts.Select2
{
    public class PermitPart : DefaultFilterPart
    {
        public string IconHelper { get; set; }
        public string AppendTo { get; set; }

        public MvcHtmlString AppendToParrent()
        {
            // A null or whitespace value yields an empty string, so no attribute is written;
            // otherwise the value is inserted as given between double quotes.
            if (!string.IsNullOrWhiteSpace(AppendTo))
            {
                return new MvcHtmlString("append-to-parrent=\"" + AppendTo + "\"");
            }

            return MvcHtmlString.Empty;
        }

        public string Disabled { get; set; }

        public MvcHtmlString NgDisabled()
        {
            if (!string.IsNullOrWhiteSpace(Disabled))
            {
                return new MvcHtmlString("ng-disabled=\"" + Disabled + "\"");
            }

            return MvcHtmlString.Empty;
        }
    }
}
