/*
 * Writes an EndPointType to JSON as a flat object of id, name and description, with no nested
 * objects. Like the other simple writers, it expects the writer to be at a point where a value is
 * allowed. It leaves the writer just after the closing brace, so callers can place it after a
 * property name or inside an array.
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
    public class EndPointTypeSimpleJsonConverter : JsonConverter
    {
        /// <summary>
        /// Writes the json.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="value">The value.</param>
        /// <param name="serializer">The serializer.</param>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // The value is cast directly with no null check. A null value throws
            // NullReferenceException at the id read, and any other type throws
            // InvalidCastException.
            EndPointType item = (EndPointType)value;

            // The object is always opened, so there is no path that writes JSON null for this
            // type.
            writer.WriteStartObject();

            writer.WritePropertyName("EndPointTypeId");
            writer.WriteValue(item.EndPointTypeId);

            writer.WritePropertyName("Name");
            writer.WriteValue(item.Name);

            writer.WritePropertyName("Description");
            writer.WriteValue(item.Description);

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
            // Accepts every type and leaves the type check to the cast in WriteJson. The converter
            // therefore fits only on EndPointType values or in direct calls.
            return true;
        }
    }
}
