using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace IBSS.Libraries.Models.Generic.Api.Collection_Json
{
    /// <summary>
    /// The collection+json envelope of every Web API reply.
    /// </summary>
    public class ApiCollection
    {
        public Collection Collection { get; set; }

        /// <summary>
        /// The items' data as T: a list (JSON array) type gathers the data of every item (or takes the one item's
        /// array as it is); any other type is the first item's data. No items give an empty list, or default(T).
        /// </summary>
        public T ToObject<T>()
        {
            var items = Collection?.Items;
            bool isList = JsonSerializer.CreateDefault().ContractResolver.ResolveContract(typeof(T)) is JsonArrayContract;
            if (items == null || items.Count == 0)
                return isList ? new JArray().ToObject<T>() : default;

            var first = ToToken(items[0].Data);

            if (isList && !(items.Count == 1 && first is JArray))
                return new JArray(items.Select(i => ToToken(i.Data))).ToObject<T>();

            return first.ToObject<T>();
        }

        /// <summary>
        /// As <see cref="ToObject{T}()"/>, with the reply's paging.
        /// </summary>
        public T ToObject<T>(out Pagination pagination)
        {
            pagination = Collection?.Pagination;
            return ToObject<T>();
        }

        /// <summary>
        /// The first item's data as a boolean; false when there is none.
        /// </summary>
        public bool ToBolean()
        {
            return ToObject<bool?>() ?? false;
        }

        private static JToken ToToken(object data)
        {
            return data == null ? JValue.CreateNull() : data as JToken ?? JToken.FromObject(data);
        }
    }
}
