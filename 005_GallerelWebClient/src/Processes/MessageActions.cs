using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Xsl;
using Gallerel.WebClient.Models;
using Gallerel.WebClient.Models.Exceptions;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json;

namespace Gallerel.WebClient.Processes
{
    /// <summary>
    /// What the client does with a message body: the content type a stylesheet gives, the body
    /// transformed by a stylesheet, and bodies packed into a zip.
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
        /// A zip of the events: Events.json with their details, and each body that was found as a
        /// file of its own (its original file name when asked for and known, else the event id).
        /// </summary>
        public static Stream MessagePackageStream(List<EventMessageBodyStream> streams, bool useOriginalFilenames)
        {
            var package = new MemoryStream();
            using (var zip = new ZipOutputStream(package) { IsStreamOwner = false })
            {
                var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                void Add(string name, Action<Stream> write)
                {
                    string unique = name;
                    for (int n = 2; !names.Add(unique); n++)
                        unique = Path.GetFileNameWithoutExtension(name) + " (" + n + ")" + Path.GetExtension(name);
                    zip.PutNextEntry(new ZipEntry(unique) { DateTime = DateTime.Now });
                    write(zip);
                    zip.CloseEntry();
                }

                string events = JsonConvert.SerializeObject(streams.Select(s => s.Event), Newtonsoft.Json.Formatting.Indented);
                Add("Events.json", zip2 => { var bytes = System.Text.Encoding.UTF8.GetBytes(events); zip2.Write(bytes, 0, bytes.Length); });

                foreach (var body in streams.Where(s => s.StreamReader != null))
                {
                    string name = useOriginalFilenames && !string.IsNullOrWhiteSpace(body.FileName) ? CleanFileName(body.FileName) : body.Event?.EventId.ToString() ?? Guid.NewGuid().ToString();
                    using (body.StreamReader)
                        Add(name, zip2 => body.StreamReader.BaseStream.CopyTo(zip2));
                }
            }

            package.Position = 0;
            return package;
        }

        /// <summary>
        /// The name with each character that a file name can't hold replaced by "_".
        /// </summary>
        public static string CleanFileName(string fileName)
        {
            var invalid = Path.GetInvalidFileNameChars().Concat(new[] { ':', '*', '?', '"', '<', '>', '|', '\\' }).ToArray();
            return new string(fileName.Select(c => invalid.Contains(c) ? '_' : c).ToArray());
        }
    }
}
