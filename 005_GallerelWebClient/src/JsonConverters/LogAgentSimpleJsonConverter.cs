/*
 * Writes a LogAgent to JSON as a flat object of seven fields in a fixed order: its two ids, name,
 * description, web site, ArtifactRenaming setting and IsDeleted flag. Nothing here filters
 * entries, so agents marked deleted are written too and carry IsDeleted true.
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
    public class LogAgentSimpleJsonConverter : JsonConverter
    {
        /// <summary>
        /// Writes the json.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="value">The value.</param>
        /// <param name="serializer">The serializer.</param>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // The value is cast directly. Unlike the monitor agent and category writers, there is
            // no null branch, so null input throws at the first field read instead of producing
            // JSON null.
            LogAgent item = (LogAgent)value;

            writer.WriteStartObject();

            writer.WritePropertyName("LogAgentId");
            writer.WriteValue(item.LogAgentId);

            writer.WritePropertyName("Name");
            writer.WriteValue(item.Name);

            writer.WritePropertyName("Description");
            writer.WriteValue(item.Description);

            writer.WritePropertyName("LogAgentValueId");
            // LogAgentValueId is written next to LogAgentId as a separate property, without any
            // lookup or conversion.
            writer.WriteValue(item.LogAgentValueId);

            writer.WritePropertyName("WebSite");
            writer.WriteValue(item.WebSite);

            writer.WritePropertyName("ArtifactRenaming");
            writer.WriteValue(item.ArtifactRenaming);

            writer.WritePropertyName("IsDeleted");
            // Written as a plain boolean, so the client sees every agent and must read this flag
            // itself.
            writer.WriteValue(item.IsDeleted);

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
            // Returns true for any type. WriteJson's cast is the only check that the value is a
            // LogAgent.
            return true;
        }
    }
}
