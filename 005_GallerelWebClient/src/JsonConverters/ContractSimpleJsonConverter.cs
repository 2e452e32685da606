/*
 * Writes a Contract to JSON with its own fields plus nested Service and System objects. Each
 * nested object is handed to its own simple writer. ServiceSimpleJsonConverter also embeds the
 * service's System, so a contract's output can contain a system directly and a second time inside
 * its service. There is no top-level null check, so a null contract fails on the first field read.
 */
using Gallerel.Model.Config;
using Gallerel.Model.Config.Interfaces;

using Newtonsoft.Json;

using System;

namespace Gallerel.WebClient.JsonConverters
{
    /// <summary>
    /// Simple converter
    /// </summary>
    /// <seealso cref="Newtonsoft.Json.JsonConverter" />
    public class ContractSimpleJsonConverter : JsonConverter
    {
        /// <summary>
        /// Writes the json.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="value">The value.</param>
        /// <param name="serializer">The serializer.</param>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // The value is cast directly. Any other type throws InvalidCastException here.
            Contract item = (Contract)value;

            writer.WriteStartObject();

            writer.WritePropertyName("ContractId");
            writer.WriteValue(item.ContractId);

            writer.WritePropertyName("Name");
            writer.WriteValue(item.Name);

            writer.WritePropertyName("Description");
            writer.WriteValue(item.Description);

            writer.WritePropertyName("ArtifactRenaming");
            writer.WriteValue(item.ArtifactRenaming);

            writer.WritePropertyName("IsDeleted");
            writer.WriteValue(item.IsDeleted);

            // The key is written first, and the branches below supply the single value it needs.
            // Together they give either a nested object or null.
            writer.WritePropertyName("Service");

            if (item.Service != null)
            {
                // The writer is called directly, not through serializer.Serialize, so the service
                // always takes the simple shape whatever converters the serializer holds. The new
                // instance has no fields, so creating one per call carries no state.
                new ServiceSimpleJsonConverter().WriteJson(writer, item.Service, serializer);
            }
            else
            {
                writer.WriteNull();
            }

            // System follows Service, so the property order in the output is fixed: own fields,
            // then Service, then System.
            writer.WritePropertyName("System");

            if (item.System != null)
            {
                // Called only with a non-null System, because the check above writes null itself.
                new SystemSimpleJsonConverter().WriteJson(writer, item.System, serializer);
            }
            else
            {
                writer.WriteNull();
            }

            writer.WriteEndObject();
        }

        /// <summary>
        /// Readjsons the specified reader.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <param name="objectType">Type of the object.</param>
        /// <param name="existingValue">The existing value.</param>
        /// <param name="serializer">The serializer.</param>
        /// <returns></returns>
        /// <exception cref="NotImplementedException"></exception>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Can convert.
        /// </summary>
        /// <param name="objectType">Object type.</param>
        /// <returns>A boolean value.</returns>
        public override bool CanConvert(Type objectType)
        {
            return true;
        }
    }
}
