/*
 * Writes a MonitorAgent to JSON as a flat object of nine identity, location and capability fields
 * in a fixed order. Unlike the tag and permission writers, it checks for null and writes JSON null
 * instead of failing. The application, category and resource writers repeat these same nine
 * properties inline for their nested agent. A change to the agent shape here has to be repeated in
 * those writers to keep the output identical.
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
    internal class MonitorAgentSimpleJsonConverter : JsonConverter
    {
        /// <summary>
        /// Writes the json.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="value">The value.</param>
        /// <param name="serializer">The serializer.</param>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // A null value passes this cast and is handled by the else branch. Any non-null value
            // of another type throws InvalidCastException.
            MonitorAgent item = (MonitorAgent)value;

            if (item != null)
            {
                writer.WriteStartObject();

                writer.WritePropertyName("MonitorAgentId");
                writer.WriteValue(item.MonitorAgentId);

                writer.WritePropertyName("Name");
                writer.WriteValue(item.Name);

                writer.WritePropertyName("Description");
                writer.WriteValue(item.Description);

                writer.WritePropertyName("WebSite");
                writer.WriteValue(item.WebSite);

                writer.WritePropertyName("Server");
                writer.WriteValue(item.Server);

                writer.WritePropertyName("Environment");
                writer.WriteValue(item.Environment);

                writer.WritePropertyName("Version");
                writer.WriteValue(item.Version);

                writer.WritePropertyName("AgentType");
                writer.WriteValue(item.AgentType);

                writer.WritePropertyName("IsSupportingMetrics");
                writer.WriteValue(item.IsSupportingMetrics);

                // Closes the agent object. The writer is left just after the closing brace, so a
                // caller can continue with its next property or array element.
                writer.WriteEndObject();
            }
            else
            {
                // Writing null gives any property name the caller has already written its required
                // value. Without it, the caller's next WritePropertyName or WriteEndObject would
                // leave the JSON invalid.
                writer.WriteNull();
            }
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
