using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Xsl;
using DotLiquid;
using Gallerel.WebClient.Models;
using Gallerel.WebClient.Models.Exceptions;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Gallerel.WebClient.Processes
{
    /// <summary>
    /// What the client does with a message body: the content type a stylesheet gives, the body
    /// transformed by a stylesheet, and bodies with their events packed in a zip.
    /// </summary>
    public static class MessageActions
    {
        private static readonly XNamespace Xsl = "http://www.w3.org/1999/XSL/Transform";

        /// <summary>
        /// The content type of what the XSLT stylesheet writes: its xsl:output media-type, else by
        /// its method (html, text or xml, the default).
        /// </summary>
        public static string GetContentType(string template)
        {
            try
            {
                var output = XDocument.Parse(template).Root?.Elements(Xsl + "output").FirstOrDefault();
                string mediaType = (string)output?.Attribute("media-type");
                if (!string.IsNullOrEmpty(mediaType))
                    return mediaType;

                switch ((string)output?.Attribute("method"))
                {
                    case "html": return "text/html";
                    case "text": return "text/plain";
                    default: return "text/xml";
                }
            }
            catch (XmlException)
            {
                return "text/xml";
            }
        }

        /// <summary>
        /// The XML body transformed by the XSLT stylesheet, which may run scripts only when
        /// scriptsEnabled. A stylesheet that doesn't load, a body that isn't XML and a failing
        /// transform give their own exceptions (with the line and position where known).
        /// </summary>
        public static string TransformMessageXslt(string template, string content, bool scriptsEnabled)
        {
            var transform = new XslCompiledTransform();
            try
            {
                using (var reader = XmlReader.Create(new StringReader(template)))
                    transform.Load(reader, new XsltSettings(false, scriptsEnabled), new XmlUrlResolver());
            }
            catch (Exception e)
            {
                var position = (e as XsltException) ?? (e.InnerException as XsltException);
                var xml = (e as XmlException) ?? (e.InnerException as XmlException);
                throw new TransformMessageStylesheetException("The stylesheet could not be loaded: " + e.Message, e)
                {
                    LineNumber = position?.LineNumber ?? xml?.LineNumber ?? 0,
                    LinePosition = position?.LinePosition ?? xml?.LinePosition ?? 0
                };
            }

            try
            {
                using (var reader = XmlReader.Create(new StringReader(content), new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore }))
                using (var writer = new StringWriter())
                {
                    transform.Transform(reader, null, writer);
                    return writer.ToString();
                }
            }
            catch (XmlException e)
            {
                throw new TransformMessageBodyException("The message is not valid XML: " + e.Message, e) { LineNumber = e.LineNumber, LinePosition = e.LinePosition };
            }
            catch (Exception e)
            {
                throw new TransformMessageException("The message could not be transformed: " + e.Message, e);
            }
        }

        /// <summary>
        /// The body rendered by the Liquid template, which sees the body as text (`body`) and, when it
        /// is JSON or XML, as values (`message`: objects, arrays and elements by name; XML attributes
        /// as '@name', element text as '#text'). Liquid runs no code; without scriptsEnabled the script
        /// elements it writes are left out. A template that doesn't parse and a failing render give their
        /// own exceptions.
        /// </summary>
        public static string TransformMessageLiquid(string template, string content, bool scriptsEnabled)
        {
            Template liquid;
            try
            {
                liquid = Template.Parse(template);
            }
            catch (Exception e)
            {
                throw new TransformMessageStylesheetException("The stylesheet could not be loaded: " + e.Message, e);
            }

            var values = new Dictionary<string, object> { { "body", content }, { "message", ToLiquid(ParseBody(content)) } };
            string result;

            try
            {
                result = liquid.Render(new RenderParameters(CultureInfo.InvariantCulture) { LocalVariables = Hash.FromDictionary(values), RethrowErrors = true });
            }
            catch (Exception e)
            {
                throw new TransformMessageException("The message could not be transformed: " + e.Message, e);
            }

            // without scriptsEnabled the script elements the template writes are left out
            return scriptsEnabled ? result : System.Text.RegularExpressions.Regex.Replace(result, @"<script\b.*?(</script\s*>|$)", "", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Singleline);
        }

        private static JToken ParseBody(string content)
        {
            string text = (content ?? "").Trim();
            try
            {
                if (text.StartsWith("{") || text.StartsWith("["))
                    return JToken.Parse(text);
                if (text.StartsWith("<"))
                    return JToken.Parse(JsonConvert.SerializeXNode(XDocument.Parse(text)));
            }
            catch (Exception e) when (e is JsonException || e is XmlException)
            {
            }

            return null;
        }

        private static object ToLiquid(JToken token)
        {
            switch (token)
            {
                case JObject o: return Hash.FromDictionary(o.Properties().ToDictionary(p => p.Name, p => ToLiquid(p.Value)));
                case JArray a: return a.Select(ToLiquid).ToList();
                case JValue v: return v.Value;
                default: return null;
            }
        }

        /// <summary>
        /// A zip of the events: each event's details as event_{EventId}.json and its body (if it has
        /// one) under its original file name when useOriginalFilenames (else, or without one,
        /// event_{EventId}_body with the original's extension or one for its content type). A name
        /// taken already gets the event id in front. The readers are read to their end and closed.
        /// </summary>
        public static Stream MessagePackageStream(List<EventMessageBodyStream> streams, bool useOriginalFilenames)
        {
            var memoryStream = new MemoryStream();
            var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            using (var zip = new ZipOutputStream(memoryStream) { IsStreamOwner = false })
            {
                foreach (var item in streams)
                {
                    Guid eventId = item.Event.EventId;
                    var details = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(item.Event, Newtonsoft.Json.Formatting.Indented));
                    AddEntry(zip, names, eventId, $"event_{eventId}.json", item.Event.LogDateTime, details);

                    if (item.StreamReader == null)
                        continue;

                    using (item.StreamReader)
                    using (var body = new MemoryStream())
                    {
                        item.StreamReader.BaseStream.CopyTo(body);
                        string original = string.IsNullOrWhiteSpace(item.FileName) ? null : CleanFileName(item.FileName);
                        string name = useOriginalFilenames && original != null ? original : $"event_{eventId}_body{Extension(original, item.ContentType)}";
                        AddEntry(zip, names, eventId, name, item.Event.LogDateTime, body.ToArray());
                    }
                }
            }

            memoryStream.Position = 0;
            return memoryStream;
        }

        private static void AddEntry(ZipOutputStream zip, HashSet<string> names, Guid eventId, string name, DateTimeOffset logDateTime, byte[] data)
        {
            if (!names.Add(name))
            {
                name = $"{eventId}_{name}";
                names.Add(name);
            }

            zip.PutNextEntry(new ZipEntry(name) { DateTime = logDateTime.LocalDateTime, Size = data.Length });
            zip.Write(data, 0, data.Length);
            zip.CloseEntry();
        }

        private static string Extension(string fileName, string contentType)
        {
            string extension = fileName == null ? "" : Path.GetExtension(fileName);
            if (!string.IsNullOrEmpty(extension))
                return extension;

            string type = (contentType ?? "").Split(';')[0].Trim().ToLowerInvariant();
            if (type.EndsWith("xml")) return ".xml";
            if (type.EndsWith("json")) return ".json";
            if (type == "text/html") return ".html";
            return type.StartsWith("text/") ? ".txt" : ".bin";
        }

        /// <summary>
        /// The name with the characters a file name can't hold on Windows or Linux (\ / : * ? " &lt; &gt; |
        /// and control characters) as '_'.
        /// </summary>
        public static string CleanFileName(string fileName)
        {
            var name = new StringBuilder(fileName.Length);
            foreach (char c in fileName)
                name.Append(char.IsControl(c) || "\\/:*?\"<>|".IndexOf(c) >= 0 ? '_' : c);

            return name.ToString();
        }
    }
}
