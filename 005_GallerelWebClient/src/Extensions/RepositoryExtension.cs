/*
 * Classifies configuration repository items by their exact runtime type and renders their names,
 * web sites and descriptions as HTML. Text taken from an item is HTML-encoded before it goes into
 * markup. Web sites used as link targets first pass through SafeWebSiteUrl.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;

using Gallerel.Model.Config;
using Gallerel.Model.Config.Interfaces;

namespace Gallerel.WebClient.Extensions
{
    public static class RepositoryExtension
    {
        /// <summary>
        /// These checks compare the exact type, so an instance of a subclass of EndPoint, or of any
        /// other listed type, returns false.
        /// </summary>
        public static bool IsEndPoint(this IRepositoryItem item)
        {
            return item.GetType() == typeof(EndPoint);
        }

        public static bool IsMessageType(this IRepositoryItem item)
        {
            return item.GetType() == typeof(MessageType);
        }

        public static bool IsIntegration(this IRepositoryItem item)
        {
            return item.GetType() == typeof(Integration);
        }

        public static bool IsService(this IRepositoryItem item)
        {
            return item.GetType() == typeof(Service);
        }

        public static bool IsSystem(this IRepositoryItem item)
        {
            return item.GetType() == typeof(Gallerel.Model.Config.System);
        }

        public static bool IsContract(this IRepositoryItem item)
        {
            return item.GetType() == typeof(Contract);
        }

        /// <summary>
        /// The renaming is used when it holds any non-whitespace text, and the name is used
        /// otherwise. The result is already HTML-encoded, so callers must not encode it again.
        /// </summary>
        public static string ArtifactRenamingOrNameAsString(this IRepositoryItem item)
        {
            string name;

            if (!string.IsNullOrWhiteSpace(item.ArtifactRenaming))
                name = HttpUtility.HtmlEncode(item.ArtifactRenaming);
            else
                name = HttpUtility.HtmlEncode(item.Name);

            return name;
        }

        public static MvcHtmlString ArtifactRenamingOrName(this IRepositoryItem item)
        {

            return new MvcHtmlString(item.ArtifactRenamingOrNameAsString());
        }

        public static MvcHtmlString ArtifactRenamingOrNameWithUrl(this IRepositoryItem item)
        {
            string name = item.ArtifactRenamingOrNameAsString();

            // The already-encoded name becomes the link text, and the link opens in a new tab. The
            // href is the sanitised URL, HTML-encoded so it cannot break out of the attribute.
            if (!string.IsNullOrEmpty(item.WebSite))
                name = $"<a href=\"{HttpUtility.HtmlEncode(SafeWebSiteUrl(item.WebSite))}\" target=\"_blank\">{name} <sup><i class=\"far fa-external-link\"></i></sup></a>";

            return new MvcHtmlString(name);
        }

        // Browsers skip white space and control characters in a URL, so "java\tscript:" is still a
        // script URL: such a web site links nowhere.
        internal static string SafeWebSiteUrl(string url)
        {
            // Removing white space and control characters is done only for this check.
            string compact = new string(url.Where(c => !char.IsWhiteSpace(c) && !char.IsControl(c)).ToArray());
            if (compact.StartsWith("javascript:", StringComparison.OrdinalIgnoreCase) || compact.StartsWith("vbscript:", StringComparison.OrdinalIgnoreCase))
                return "#";
            // The URL is returned unchanged, not in its compacted form, when it passes the check.
            return url;
        }

        /// <summary>
        /// Builds the same markup as the IRepositoryItem overload, but from a LogAgent.
        /// </summary>
        public static MvcHtmlString ArtifactRenamingOrNameWithUrl(this LogAgent item)
        {
            string name = "";

            if (!string.IsNullOrWhiteSpace(item.ArtifactRenaming))
                name = HttpUtility.HtmlEncode(item.ArtifactRenaming);
            else
                name = HttpUtility.HtmlEncode(item.Name);


            if (!string.IsNullOrEmpty(item.WebSite))
                name = $"<a href=\"{HttpUtility.HtmlEncode(SafeWebSiteUrl(item.WebSite))}\" target=\"_blank\">{name} <sup><i class=\"far fa-external-link\"></i></sup></a>";

            return new MvcHtmlString(name);
        }

        public static MvcHtmlString FormatWebSite(this IRepositoryItem item)
        {
            // The visible link text is the web site as entered, HTML-encoded, while only the href
            // uses the sanitised value.
            if (!string.IsNullOrEmpty(item.WebSite))
                return new MvcHtmlString(string.Concat($"<div class='repository-item-other'><span title='Web Site'><i class='far fa-fw fa-globe'></i></span> <a href=\"{HttpUtility.HtmlEncode(SafeWebSiteUrl(item.WebSite))}\" target=\"_blank\">{HttpUtility.HtmlEncode(item.WebSite)} <sup><i class=\"far fa-external-link\"></i></sup></a>", "</div>"));

            return new MvcHtmlString(string.Empty);
        }

        public static MvcHtmlString FormatDescription(this IRepositoryItem item)
        {
            // Encoding must come before the line breaks become <br />, or the tags would be
            // escaped. "\r\n" is replaced first so a Windows line break yields one <br /> and not
            // two.
            if (!string.IsNullOrWhiteSpace(item.Description))
                return new MvcHtmlString(@"<div class='repository-item-description'><span title='Description'><i class='far fa-fw fa-quote-right'></i></span> " + HttpUtility.HtmlEncode(item.Description).Replace("\r\n", "<br />").Replace("\r", "<br />").Replace("\n", "<br />") + @"</div>");

            return new MvcHtmlString(string.Empty);
        }
    }
}
