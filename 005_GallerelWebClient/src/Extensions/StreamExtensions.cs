/*
 * Tests strings and streams for JSON or XML by trying to parse them and turning parse failures
 * into false. TryParseXml also returns the document rewritten with indentation, along with the
 * encoding the reader found. The stream methods move the stream position themselves.
 */
using Newtonsoft.Json.Linq;
using System.IO;
using System.Text;
using System.Xml;

namespace Gallerel.WebClient.Extensions
{
    // http://stackoverflow.com/questions/275689/how-to-get-a-files-encoding
    // https://stackoverflow.com/questions/469875/does-this-string-look-like-xml
    // https://stackoverflow.com/a/45569458
    public static class StreamExtensions
    {
        public static bool IsProbablyJson(this string input)
        {
            // Any exception thrown while parsing means not JSON.
            try
            {
                JToken.Parse(input);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public static bool IsProbablyJson(this Stream input)
        {
            try
            {
                // Parsing starts at the beginning whatever the current position is. A stream that
                // cannot seek throws here, and the method returns false.
                input.Position = 0;
                JToken.Parse(new StreamReader(input).ReadToEnd());
                return true;
            }
            catch
            {
                return false;
            }
        }

        public static bool IsProbablyXml(this string input)
        {
            try
            {
                var reader = new XmlTextReader(new StringReader(input)) { DtdProcessing = DtdProcessing.Ignore };
                // Only the first node is read, so input that starts like XML but is malformed
                // later still returns true.
                return reader.Read();
            }
            catch
            {
                return false;
            }
        }

        public static bool IsProbablyXml(this Stream input)
        {
            try
            {
                // Only an XmlException means not XML, and other exceptions propagate. The finally
                // block rewinds to the start, not to the position the stream had on entry.
                var reader = new XmlTextReader(input) { DtdProcessing = DtdProcessing.Ignore };
                return reader.Read();
            }
            catch (XmlException)
            {
                return false;
            }
            finally
            {
                input.Seek(0, SeekOrigin.Begin);
            }
        }

        /// <summary>
        /// Read the stream and determine encoding
        /// </summary>
        public static bool TryParseXml(this Stream input, out string output, out Encoding encoding)
        {
            encoding = Encoding.Default;
            output = string.Empty;

            // A stream that cannot seek cannot be restored, so reading leaves its position where
            // it stops.
            var originalPosition = input.CanSeek ? input.Position : 0;

            try
            {
                var reader = new XmlTextReader(input) { DtdProcessing = DtdProcessing.Ignore };
                // If no node is read, the method returns false, output stays empty and encoding
                // stays Encoding.Default.
                if (!reader.Read())
                    return false;

                encoding = reader.Encoding;

                using (var stringWritter = new StringWriter())
                {
                    using (var xmlTextWriter = new XmlTextWriter(stringWritter))
                    {
                        xmlTextWriter.Formatting = Formatting.Indented;

                        // The loop writes the node already positioned by the first Read, and WriteNode
                        // advances the reader itself, so no node is skipped.
                        while (!reader.EOF)
                        {
                            // defattr is false, so attributes that a DTD would supply by default
                            // are not added to the copy.
                            xmlTextWriter.WriteNode(reader, false);
                        }

                        output = stringWritter.ToString();
                        return true;
                    }
                }
            }
            catch (XmlException)
            {
                return false;
            }
            finally
            {
                if (input.CanSeek)
                {
                    // This runs after every return and after the catch, so a seekable stream ends
                    // where it was on entry.
                    input.Seek(originalPosition, SeekOrigin.Begin);
                }
            }
        }
    }
}
