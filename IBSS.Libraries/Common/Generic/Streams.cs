using System.IO;
using System.IO.Compression;

namespace IBSS.Libraries.Common.Generic
{
    /// <summary>
    /// Stream helpers.
    /// </summary>
    public static class Streams
    {
        /// <summary>
        /// The GZip-compressed stream's content, as a new stream at its start.
        /// </summary>
        public static Stream Decompress(MemoryStream compressed)
        {
            var content = new MemoryStream();
            using (var gzip = new GZipStream(compressed, CompressionMode.Decompress))
                gzip.CopyTo(content);

            content.Position = 0;
            return content;
        }

        /// <summary>
        /// Copies what is left of the source into the destination, and puts the destination back at
        /// its start when it can seek.
        /// </summary>
        public static void CopyTo(Stream source, Stream destination)
        {
            source.CopyTo(destination);
            if (destination.CanSeek)
                destination.Position = 0;
        }
    }
}
