/*
 * Writes a Category to JSON with its identity fields and its MonitorAgent embedded inline. It has
 * the same structure as the application writer, with CategoryId in place of ApplicationId. The
 * nested agent repeats MonitorAgentSimpleJsonConverter's nine properties in the same order rather
 * than calling that writer, so agent shape changes must be copied here. The resource writer embeds
 * a category with only four fields and no agent. A category therefore reaches the client in two
 * shapes, depending on which writer produced it. Null is handled at both levels: a null category
 * and a null agent each become JSON null.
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
    internal class CategorySimpleJsonConverter : JsonConverter
    {
        /// <summary>
        /// Writes the json.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="value">The value.</param>
        /// <param name="serializer">The serializer.</param>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // A null value passes the cast and is handled by the outer else branch. Only a
            // non-null value of another type throws InvalidCastException.
            Category item = (Category)value;

            if (item != null)
            {
                writer.WriteStartObject();

                writer.WritePropertyName("CategoryId");
                writer.WriteValue(item.CategoryId);

                writer.WritePropertyName("Name");
                writer.WriteValue(item.Name);

                writer.WritePropertyName("Description");
                writer.WriteValue(item.Description);

                writer.WritePropertyName("WebSite");
                writer.WriteValue(item.WebSite);

                // The key is always written. The branches below give it either the nested agent
                // object or null, never both.
                writer.WritePropertyName("MonitorAgent");

                if (item.MonitorAgent != null)
                {
                    // For an agent with AgentType t and IsSupportingMetrics true, this writes
                    // {"MonitorAgentId":...,...,"AgentType":t,"IsSupportingMetrics":true}.
                    writer.WriteStartObject();

                    writer.WritePropertyName("MonitorAgentId");
                    writer.WriteValue(item.MonitorAgent.MonitorAgentId);

                    writer.WritePropertyName("Name");
                    writer.WriteValue(item.MonitorAgent.Name);

                    writer.WritePropertyName("Description");
                    writer.WriteValue(item.MonitorAgent.Description);

                    writer.WritePropertyName("WebSite");
                    writer.WriteValue(item.MonitorAgent.WebSite);

                    writer.WritePropertyName("Server");
                    writer.WriteValue(item.MonitorAgent.Server);

                    writer.WritePropertyName("Environment");
                    writer.WriteValue(item.MonitorAgent.Environment);

                    writer.WritePropertyName("Version");
                    writer.WriteValue(item.MonitorAgent.Version);

                    writer.WritePropertyName("AgentType");
                    writer.WriteValue(item.MonitorAgent.AgentType);

                    writer.WritePropertyName("IsSupportingMetrics");
                    writer.WriteValue(item.MonitorAgent.IsSupportingMetrics);

                    // Closes only the nested agent. The category object is still open at this
                    // point.
                    writer.WriteEndObject();
                }
                else
                {
                    // Fills the MonitorAgent value when the category has no agent, so the closing
                    // brace below is valid.
                    writer.WriteNull();
                }

                // Closes the category object in both agent branches, after the MonitorAgent value.
                writer.WriteEndObject();
            }
            else
            {
                // A null category becomes bare JSON null. A caller that already wrote a property
                // name still gets a value for it.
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
            // Returns true for any type. WriteJson's cast is the only check that the value is a
            // Category.
            return true;
        }
    }
}
