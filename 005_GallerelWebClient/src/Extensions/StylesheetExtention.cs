/*
 * Renders stylesheets as a JavaScript array of {StylesheetId, Name} objects, wrapped in
 * MvcHtmlString so Razor emits it unencoded.
 */
using Gallerel.Model.Config;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace Gallerel.WebClient.Extensions
{
    /// <summary>
    /// Extention class for Stylesheet
    /// </summary>
    public static class StylesheetExtention
    {
        /// <summary>
        /// Returns Stylesheets as a Json friendly array.
        /// </summary>
        /// <param name="stylesheets"></param>
        /// <returns></returns>
        public static MvcHtmlString StylesheetsToJsonFriendlyArray(this IList<Stylesheet> stylesheets)
        {
            string res = string.Empty;
            // An empty list skips Aggregate, which would throw, and yields "[]".
            if (stylesheets.Count > 0)
            {
                res = stylesheets.Select(s => string.Format(@"{{StylesheetId:{0},Name:'{1}'}}",
                    s.StylesheetId.Value,
                    HttpUtility.JavaScriptStringEncode(s.Name.Replace(@"""", @"\u0022")).Replace(@"\\u0022", @"\u0022"))).Aggregate((a, b) => string.Format(@"{0},{1}", a, b));
            }

            return new MvcHtmlString(string.Format("[{0}]", res));
        }
    }
}
