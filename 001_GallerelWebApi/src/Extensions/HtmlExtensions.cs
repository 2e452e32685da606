/*
 * Razor HtmlHelper extensions for views: they report the executing assembly's four-part file
 * version, emit a checked attribute only for true, escape text for embedding in quoted script, and
 * read a Mermaid-support flag from ViewBag.
 */
using System.Diagnostics;
using System.Reflection;
using System.Web.Mvc;

namespace Gallerel.WebApi.Extensions
{
    public static class HtmlExtensions
    {
        public static string AssemblyVersion(this HtmlHelper helper)
        {
            FileVersionInfo version = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);

            return string.Format("{0}.{1}.{2}.{3}", version.FileMajorPart, version.FileMinorPart, version.FileBuildPart, version.FilePrivatePart);
        }

        public static string CheckedAttr(this HtmlHelper helper, bool b)
        {
            if (!b)
            {
                return string.Empty;
            }

            return @"checked=""checked""";
        }

        public static MvcHtmlString JsonSafe(this HtmlHelper helper, string text)
        {
            // Backslashes are doubled first so the backslashes added later for quotes are not
            // doubled again; for example, it's becomes it\'s. "\r\n" is replaced before lone "\r"
            // and "\n", so a CRLF becomes one space, not two. The text must not be null.
            return new MvcHtmlString(text.Replace("\\", "\\\\").Replace("\r\n", " ").Replace("\r", " ").Replace("\n", " ").Replace("'", "\\'").Replace("\"", "&quot;").Replace("<", "&lt;").Replace(">", "&gt;"));
        }

        public static bool IsSupportingMermaid(this HtmlHelper helper)
        {
            // SupportMermaid from branding
            var supportMermaidBranding = helper.ViewBag.SupportMermaid;

            // Only a real bool in ViewBag is honoured; a missing or non-bool value falls through
            // and returns true.
            if (supportMermaidBranding is bool)
            {
                return (bool)supportMermaidBranding;
            }

            // Legacy, ignore settings
            return true; 
        }
    }
}
