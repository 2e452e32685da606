using System;
using System.IO;
using System.Linq;
using System.Text;

namespace IBSS.Libraries.Common.MIME
{
    /// <summary>
    /// The content type of a stream worked out from its first bytes.
    /// </summary>
    public static class ContentType
    {
        private static readonly (string Type, byte[] Start)[] Signatures =
        {
            ("image/png", new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }),
            ("image/jpeg", new byte[] { 0xFF, 0xD8, 0xFF }),
            ("image/gif", Encoding.ASCII.GetBytes("GIF8")),
            ("image/bmp", Encoding.ASCII.GetBytes("BM")),
            ("image/tiff", new byte[] { 0x49, 0x49, 0x2A, 0x00 }),
            ("image/tiff", new byte[] { 0x4D, 0x4D, 0x00, 0x2A }),
            ("application/pdf", Encoding.ASCII.GetBytes("%PDF-")),
            ("application/x-zip-compressed", new byte[] { 0x50, 0x4B, 0x03, 0x04 }),
            ("application/x-gzip-compressed", new byte[] { 0x1F, 0x8B }),
            ("application/rar", Encoding.ASCII.GetBytes("Rar!")),
        };

        /// <summary>
        /// The stream's content type: a known binary signature, else, for text, "text/html" for an HTML
        /// document and "text/plain" (with markup, "text/xml" when not html), else
        /// "application/octet-stream". With textOnly only the text types are told apart. The stream is
        /// read from its start and left where it was.
        /// </summary>
        public static string Get(Stream stream, bool textOnly = false)
        {
            long position = stream.Position;
            var head = new byte[512];
            int length;

            try
            {
                stream.Position = 0;
                length = stream.Read(head, 0, head.Length);
            }
            finally
            {
                stream.Position = position;
            }

            if (!textOnly)
            {
                foreach (var (type, start) in Signatures)
                {
                    if (length >= start.Length && head.Take(start.Length).SequenceEqual(start))
                        return type;
                }

                if (head.Take(length).Any(b => b == 0))
                    return "application/octet-stream";
            }

            string text = Encoding.UTF8.GetString(head, 0, length).TrimStart('\uFEFF', ' ', '\t', '\r', '\n');

            if (text.StartsWith("<!DOCTYPE html", StringComparison.OrdinalIgnoreCase) || text.StartsWith("<html", StringComparison.OrdinalIgnoreCase))
                return "text/html";

            return text.StartsWith("<") ? "text/xml" : "text/plain";
        }
    }
}
