/*
 * Renders stylesheets as a JavaScript array literal of {StylesheetId, Name} objects for embedding
 * in a view.
 */
using Gallerel.Model.Config;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace Gallerel.WebClient.Extensions
{
    public static class StylesheetExtension
    {
        public static MvcHtmlString StylesheetsToJsonFriendlyArray(this IList<Stylesheet> stylesheets)
        {
            string friendlyArray = string.Empty;

            if (stylesheets.Count > 0)
            {
                friendlyArray = stylesheets.Select(s => $"{{StylesheetId:{s.StylesheetId.Value},Name:'{HttpUtility.JavaScriptStringEncode(s.Name.Replace("\"", "\\u0022")).Replace("\\\\u0022", "\\u0022")}'}}").Aggregate((a, b) => $"{a},{b}");
            }

            return new MvcHtmlString($"[{friendlyArray}]");
        }
    }
}
