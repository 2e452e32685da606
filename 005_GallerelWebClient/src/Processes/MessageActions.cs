using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Xsl;
using DotLiquid;
using Gallerel.WebClient.Extensions;
using Gallerel.WebClient.Models.Exceptions;
using Newtonsoft.Json.Linq;

namespace Gallerel.WebClient.Processes
{
    /// <summary>
    /// What the client does with a message body: the content type a stylesheet gives, and the body
    /// transformed by an XSLT or a Liquid stylesheet.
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
        /// The body rendered by the Liquid stylesheet: the template reads the body as text (body) and,
        /// when the body is JSON, as an object (message). Liquid runs no code; without scriptsEnabled
        /// the script elements it writes are left out. A template that doesn't parse and a failing
        /// render give their own exceptions.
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

            var values = new Hash { ["body"] = content };
            string result;
            try
            {
                if (content != null && content.IsProbablyJson())
                    values["message"] = ToLiquid(JToken.Parse(content));

                result = liquid.Render(new RenderParameters(CultureInfo.InvariantCulture) { LocalVariables = values, ErrorsOutputMode = ErrorsOutputMode.Rethrow });
            }
            catch (Exception e)
            {
                throw new TransformMessageException("The message could not be transformed: " + e.Message, e);
            }

            return scriptsEnabled ? result : Regex.Replace(result, @"<script\b.*?(</script\s*>|$)", "", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        }

        private static object ToLiquid(JToken token)
        {
            switch (token)
            {
                case JObject item: return Hash.FromDictionary(item.Properties().ToDictionary(p => p.Name, p => ToLiquid(p.Value)));
                case JArray list: return list.Select(ToLiquid).ToList();
                default: return ((JValue)token).Value;
            }
        }
    }
}
