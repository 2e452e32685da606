/*
 * Writes a Service to JSON with its own fields, including Direction, and a nested System written
 * by SystemSimpleJsonConverter. The contract writer calls this WriteJson directly for a contract's
 * Service, so any change here also changes nested contract output. A null System becomes "System":
 * null. A null service is not checked and fails at the first field read; the contract writer
 * checks for null before calling.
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
    public class ServiceSimpleJsonConverter : JsonConverter
    {
        /// <summary>
        /// Writes the json.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="value">The value.</param>
        /// <param name="serializer">The serializer.</param>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // The value is cast directly. Any other type throws InvalidCastException, and null
            // gets no JSON null branch here.
            Service item = (Service)value;

            writer.WriteStartObject();

            writer.WritePropertyName("ServiceId");
            writer.WriteValue(item.ServiceId);

            writer.WritePropertyName("Name");
            writer.WriteValue(item.Name);

            writer.WritePropertyName("Description");
            writer.WriteValue(item.Description);

            writer.WritePropertyName("ArtifactRenaming");
            writer.WriteValue(item.ArtifactRenaming);

            writer.WritePropertyName("Direction");
            // Direction is written as stored, between ArtifactRenaming and IsDeleted, with no
            // conversion.
            writer.WriteValue(item.Direction);

            writer.WritePropertyName("IsDeleted");
            writer.WriteValue(item.IsDeleted);

            // The key is written before the check. The branches below then supply exactly one
            // value for it.
            writer.WritePropertyName("System");

            if (item.System != null)
            {
                // The System writer is called directly rather than through the serializer, so the
                // nested system always takes that writer's simple shape.
                new SystemSimpleJsonConverter().WriteJson(writer, item.System, serializer);
            }
            else
            {
                writer.WriteNull();
            }

            // Closes the service object. The writer is left positioned for the caller's next
            // property, as the contract writer expects.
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
