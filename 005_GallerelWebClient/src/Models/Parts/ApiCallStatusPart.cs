/*
 * Supplies a loading indicator's text with fixed fallbacks. LoadingText and LoadingDescription are
 * HTML-encoded before being wrapped as MvcHtmlString, while LoadingDescriptionHtml passes through
 * unencoded and wins over LoadingDescription. Only null triggers a fallback, so an empty string
 * renders as empty text.
 */
#region Imports

using System.Web;
using System.Web.Mvc;

#endregion

namespace Gallerel.WebClient.Models.Parts
{
    public class ApiCallStatusPart
    {
        private const string DefaultLoading = "Loading...";
        private const string DefaultLoadingDescription = "Communicating with the server";

        public string Name { get; set; }
        public bool AllowClear { get; set; }
        public string LoadingText { get; set; }
        public string LoadingDescription { get; set; }
        public string LoadingDescriptionHtml { get; set; }

        public MvcHtmlString GetLoadingText()
        {
            if (LoadingText != null)
            {
                return new MvcHtmlString(HttpUtility.HtmlEncode(LoadingText));
            }

            // The default is a fixed literal, so it is returned without encoding.
            return new MvcHtmlString(DefaultLoading);
        }

        public MvcHtmlString GetLoadingDescription()
        {
            if (LoadingDescriptionHtml != null)
            {
	            return new MvcHtmlString(LoadingDescriptionHtml);
            }

            if (LoadingDescription != null)
            {
	            return new MvcHtmlString(HttpUtility.HtmlEncode(LoadingDescription));
            }

            return new MvcHtmlString(DefaultLoadingDescription);
        }
    }
}
