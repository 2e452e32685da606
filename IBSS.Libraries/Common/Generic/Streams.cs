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
    }
}
