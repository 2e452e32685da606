namespace IBSS.Libraries.Common.Generic
{
    /// <summary>
    /// String helpers.
    /// </summary>
    public static class Strings
    {
        /// <summary>
        /// True when both strings are equal (ordinal), optionally ignoring case; two nulls are equal.
        /// </summary>
        public static bool Compare(this string a, string b, bool ignoreCase = false)
        {
            return string.Equals(a, b, ignoreCase ? System.StringComparison.OrdinalIgnoreCase : System.StringComparison.Ordinal);
        }

        /// <summary>
        /// The text as a UTF-8 stream, positioned at its start.
        /// </summary>
        public static System.IO.Stream GenerateStreamFromString(this string text)
        {
            return new System.IO.MemoryStream(System.Text.Encoding.UTF8.GetBytes(text ?? string.Empty));
        }

        /// <summary>
        /// The text without a byte order mark at its start.
        /// </summary>
        public static string RemoveBom(this string text)
        {
            return text != null && text.Length > 0 && text[0] == '\uFEFF' ? text.Substring(1) : text;
        }

        /// <summary>
        /// The address with a '/' at its end.
        /// </summary>
        public static string AddEndingSlashIfNotExistsUri(string uri)
        {
            return uri.EndsWith("/") ? uri : uri + "/";
        }
    }
}
