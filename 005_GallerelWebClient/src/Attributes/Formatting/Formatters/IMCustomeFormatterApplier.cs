/*
 * Wraps one contract resolver and, when applied, sets it as the ContractResolver of a JSON
 * formatter's serializer settings, replacing any resolver already there.
 */
using Newtonsoft.Json.Serialization;

using System.Net.Http.Formatting;

namespace Gallerel.WebClient.Attributes.Formatting.Formatters
{
    public class IMCustomeFormatterApplier : IIMFormatterApplier
    {
        private IContractResolver formatterType;

        public IMCustomeFormatterApplier(IContractResolver formatterType)
        {
            this.formatterType = formatterType;
        }
        public void Apply(JsonMediaTypeFormatter formatter)
        {
            formatter.SerializerSettings.ContractResolver = formatterType;
        }
    }
}
