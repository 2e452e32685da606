/*
 * Deep copy made by a BinaryFormatter round trip through memory, so every object in the graph must
 * be serializable.
 */
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Gallerel.WebApi.Extensions
{
    internal static class GenericExtension
    {
        internal static T DeepClone<T>(this T source)
        {
            using (var stream = new MemoryStream())
            {
                var formatter = new BinaryFormatter();
                formatter.Serialize(stream, source);
                // Rewind the stream so deserialization reads from the first byte written.
                stream.Position = 0;
                return (T)formatter.Deserialize(stream);
            }
        }
    }
}
