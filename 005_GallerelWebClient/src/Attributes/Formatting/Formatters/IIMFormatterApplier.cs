using System.Net.Http.Formatting;

namespace Gallerel.WebClient.Attributes.Formatting.Formatters
{
    /// <summary>
    /// Apply router property to a Json media type formatter.
    /// </summary>
    public interface IIMFormatterApplier
    {
        /// <summary>
        /// Changes the given formatter in place instead of returning a new one.
        /// </summary>
        void Apply(JsonMediaTypeFormatter formatter);
    }
}
