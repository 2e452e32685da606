/*
 * Wraps an IContractResolver in an applier object; calling Apply on a JsonMediaTypeFormatter puts
 * that resolver into the formatter's serializer settings, replacing whatever resolver it had. The
 * factory only builds such appliers.
 */
using System.Net.Http.Formatting;
using Newtonsoft.Json.Serialization;

namespace Gallerel.WebApi.Attributes.Formatting.Formatters
{
    public class IMCustomeFormatterApplier : IIMFormatterApplier
    {
        private IContractResolver formatterType;

        public IMCustomeFormatterApplier(IContractResolver formatterType)
        {
            this.formatterType = formatterType;
        }

        /// <summary>
        /// An evil piece of function to switch the serialzer settings!!!
        /// </summary>
        public void Apply(JsonMediaTypeFormatter formatter)
        {
            // This changes settings on the formatter instance, so every later serialization done
            // by that formatter uses this resolver.
            formatter.SerializerSettings.ContractResolver = this.formatterType;
        }
    }

    //Default factory, returns CustomeFormatter
    class IMFormatterFactory
    {
        public IIMFormatterApplier Create(IContractResolver formatterType)
        {
            return new IMCustomeFormatterApplier(formatterType);
        }
    }
}
