/*
 * Carries a downloaded file as an in-memory stream, together with its response headers, content
 * type and filename.
 */
namespace Gallerel.WebClient.Models
{
    using System.Collections.Generic;
    using System.IO;

    public class ActionDownloadResult
    {
        public MemoryStream Content { get; set; }

        public Dictionary<string, string> Headers { get; set; }

        public string ContentType { get; set; }

        public string Filename { get; set; }
    }
}
