/*
 * Holds the data for an error page and resolves its status code, title and message against
 * defaults supplied by the caller. The error-source flags, title, status code, exception and API
 * URLs have internal setters, so only code in the same assembly can fill them. Title and message
 * come back as MvcHtmlString, so Razor writes them without HTML encoding.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;

namespace Gallerel.WebClient.Models.Error
{
    public class ErrorViewModel
    {
        public bool NoLayout { get; set; }

        public bool ErrorFromWebApi { get; internal set; }
        public bool CanChangeAccount { get; set; } = true;

        public int? StatusCode { get; internal set; }
        public string Title { get; internal set; }
        public string Message { get; set; }
        public string Exception { get; internal set; }
        public List<string> ApiUrls { get; internal set; }
        public bool ErrorFromUser { get; internal set; }
        public bool ErrorFromWebClient { get; internal set; }

        /// <summary>
        /// Returns StatusCode when it is set, else the given default. For example, a null status
        /// with default 500 yields 500.
        /// </summary>
        public int GetStatusCodeOrDefault(int defaultStatusCode)
        {
            if (StatusCode != null)
            {
                return StatusCode.Value;
            }
            else
            {
                return defaultStatusCode;
            }
        }

        public MvcHtmlString GetTitleOrDefault(string defaultTitle)
        {
            if (!string.IsNullOrWhiteSpace(this.Title))
            {
                return new MvcHtmlString(this.Title);
            }
            else
            {
                return new MvcHtmlString(defaultTitle);
            }
        }

        public MvcHtmlString GetMessageOrDefault(string defaultMessage)
        {
            // A null or whitespace-only message falls through to the default.
            if (!string.IsNullOrWhiteSpace(this.Message))
            {
                if (this.Message.StartsWith("Error:"))
                {
                    // Replaces the leading six-character "Error:" with a bold version, so "Error:
                    // disk full" becomes "<strong>Error:</strong> disk full".
                    return new MvcHtmlString(this.Message.Remove(0, 6).Insert(0, "<strong>Error:</strong>"));
                }
                else
                {
                    return new MvcHtmlString(this.Message);
                }
            }
            else
            {
                return new MvcHtmlString(defaultMessage);
            }
        }
    }
}
