/*
 * Tries to parse a stream as XML and, if it can, returns the document re-serialized with
 * indentation along with the encoding the reader reports. Parsing problems end in false rather
 * than an exception. On a seekable stream, the position is always restored afterwards.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;

namespace Gallerel.WebApi.Extensions
{
    internal static class StreamExtensions
    {
        internal static bool TryParseXml(this Stream input, out string output, out Encoding encoding)
        {
            // On a false result, callers receive Encoding.Default and an empty string.
            encoding = Encoding.Default;
            output = string.Empty;

            // Remembered so that the finally block can rewind to it, whether parsing succeeded or
            // failed.
            var startingPosition = input.Position;

            try
            {
                var reader = new XmlTextReader(input);
                // DOCTYPE declarations are skipped instead of processed.
                reader.DtdProcessing = DtdProcessing.Ignore;
                // An empty stream has no node to read, so it returns false.
                if (!reader.Read())
                    return false;

                encoding = reader.Encoding;
                using (var sw = new System.IO.StringWriter())
                {
                    using (XmlTextWriter xw = new XmlTextWriter(sw))
                    {
                        xw.Formatting = Formatting.Indented;
                        // WriteNode copies the current node with its children and advances the
                        // reader, so looping until EOF also copies the declaration, comments and
                        // other top-level nodes.
                        do
                        {
                            xw.WriteNode(reader, false);
                        }
                        while (!reader.EOF);

                        output = sw.ToString();

                        return true;
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                // Runs after both return paths as well. A non-seekable stream stays wherever
                // reading left it.
                if (input.CanSeek)
                {
                    input.Seek(startingPosition, SeekOrigin.Begin);
                }
            }
        }
    }
}
