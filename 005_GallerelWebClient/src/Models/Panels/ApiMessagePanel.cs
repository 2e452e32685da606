/*
 * Holds the settings for a loading-message panel with optional custom text. Plain-text overrides
 * are HTML-encoded before output. LoadingDescriptionHtml is emitted raw, and null values fall back
 * to the built-in defaults.
 */
using System.Web;
using System.Web.Mvc;

namespace Gallerel.WebClient.Models.Panels
{
    public class ApiMessagePanel
    {
        public string JSManager { get; set; }

        public bool InitLoading { get; set; }
        /// <summary>
        /// Returns the ng-hide class unless InitLoading is set, so the panel starts hidden by
        /// default.
        /// </summary>
        public MvcHtmlString StartLoading()
        {
            if (this.InitLoading)
            {
                return MvcHtmlString.Empty;
            }

            return new MvcHtmlString("ng-hide");
        }

        public string ShowLoadingNumberOfItemsVariable { get; set; }

        private const string DefaultLoading = "Loading...";
        private const string DefaultLoadingDescription = "Communicating with the server";
        public string LoadingText { get; set; }
        public string LoadingDescription { get; set; }
        public string LoadingDescriptionHtml { get; set; }


        public MvcHtmlString GetLoadingText()
        {
            // Only null selects the default, so an empty string is kept and renders as empty text.
            if (this.LoadingText != null)
            {
                return new MvcHtmlString(HttpUtility.HtmlEncode(this.LoadingText));
            }

            return new MvcHtmlString(DefaultLoading);
        }

        public MvcHtmlString GetLoadingDescription()
        {
            // Order of precedence: raw HTML first, then encoded plain text, then the default
            // description.
            if (this.LoadingDescriptionHtml != null)
            {
                return new MvcHtmlString(this.LoadingDescriptionHtml);
            }

            if (this.LoadingDescription != null)
            {
                return new MvcHtmlString(HttpUtility.HtmlEncode(this.LoadingDescription));
            }

            return new MvcHtmlString(DefaultLoadingDescription);
        }

    }
}
