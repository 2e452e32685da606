/*
 * Lets an implementation adjust a JSON media type formatter's configuration.
 */
using System.Net.Http.Formatting;

namespace Gallerel.WebApi.Attributes.Formatting.Formatters
{
    //Configure Formatter
    internal interface IIMFormatterApplier
    {
        void Apply(JsonMediaTypeFormatter formatter);
    }
}
