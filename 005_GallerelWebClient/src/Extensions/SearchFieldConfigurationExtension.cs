/*
 * Turns a SearchFieldConfiguration's value and display name into script literals for a view. The
 * value's form depends on the field's data type name, matched exactly and case-sensitively.
 */
using System.Globalization;
using System.Web;
using System.Web.Mvc;

using Gallerel.Model.Config;

namespace Gallerel.WebClient.Extensions
{
    public static class SearchFieldConfigurationExtension
    {
        /// <summary>
        /// Returns a script literal: numeric types pass the value through only when it parses,
        /// otherwise the literal null; every other type becomes a quoted, script-escaped string.
        /// </summary>
        public static MvcHtmlString SearchValueToJsonFriendly(this SearchFieldConfiguration searchFieldConfiguration)
        {
            string searchValue;

            if (string.Compare(searchFieldConfiguration.SearchField.SearchFieldDataType.Name, "Integer") == 0)
            {
                int value;
                // The parse only validates the value, and the original text is emitted as the
                // numeric literal. The Long Integer branch does the same.
                if (int.TryParse(searchFieldConfiguration.SearchValue, out value))
                    searchValue = searchFieldConfiguration.SearchValue;
                else
                    searchValue = null;
            }
            else if (string.Compare(searchFieldConfiguration.SearchField.SearchFieldDataType.Name, "Long Integer") == 0)
            {
                long value;
                if (long.TryParse(searchFieldConfiguration.SearchValue, out value))
                    searchValue = searchFieldConfiguration.SearchValue;
                else
                    searchValue = null;
            }
            else if (string.Compare(searchFieldConfiguration.SearchField.SearchFieldDataType.Name, "Real number with 2 decimals") == 0)
            {
                float value;
                // The value is parsed in the current culture and rewritten in the invariant
                // culture with the round-trip format. Under a comma-decimal culture, "2,5" becomes
                // 2.5.
                if (float.TryParse(searchFieldConfiguration.SearchValue, out value))
                    searchValue = value.ToString("R", CultureInfo.InvariantCulture);
                else
                    searchValue = null;
            }
            else
                searchValue = "'" + HttpUtility.JavaScriptStringEncode(searchFieldConfiguration.SearchValue) + "'";

            // A value that failed to parse becomes the script literal null, not empty output.
            if (searchValue == null)
                return new MvcHtmlString("null");

            return new MvcHtmlString(searchValue);
        }

        public static MvcHtmlString ArtifactRenamingOrNameToJsonFriendly(this SearchFieldConfiguration searchFieldConfiguration)
        {
            string name = searchFieldConfiguration.ArtifactRenamingOrName();

            return new MvcHtmlString("'" + name.Replace("\\", "\\\\").Replace("\r\n", " ").Replace("\r", " ").Replace("\n", " ").Replace("'", @"\'").Replace(@"""", "&quot;").Replace("<", @"\u003c").Replace(">", @"\u003e") + "'");
        }

        /// <summary>
        /// Unlike the repository item version, this returns the raw name without HTML encoding, so
        /// callers must escape it.
        /// </summary>
        public static string ArtifactRenamingOrName(this SearchFieldConfiguration searchFieldConfiguration)
        {
            string name;

            if (!string.IsNullOrWhiteSpace(searchFieldConfiguration.SearchField.ArtifactRenaming))
                name = searchFieldConfiguration.SearchField.ArtifactRenaming;
            else
                name = searchFieldConfiguration.SearchField.Name;

            return name;
        }
    }
}
