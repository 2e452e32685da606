/*
 * Writes an Application to JSON with its own identity fields and its MonitorAgent embedded as a
 * nested object. The agent is written inline rather than through MonitorAgentSimpleJsonConverter,
 * but uses the same nine properties in the same order, so the two writers must change together.
 * Null is handled at both levels: a null application becomes JSON null, and a null agent becomes
 * "MonitorAgent": null inside the application object.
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
    internal class ApplicationSimpleJsonConverter : JsonConverter
    {
        /// <summary>
        /// Writes the json.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="value">The value.</param>
        /// <param name="serializer">The serializer.</param>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // A null value passes the cast and reaches the outer else branch. Only a non-null
            // value of another type throws.
            Application item = (Application)value;

            if (item != null)
            {
                writer.WriteStartObject();

                writer.WritePropertyName("ApplicationId");
                writer.WriteValue(item.ApplicationId);

                writer.WritePropertyName("Name");
                writer.WriteValue(item.Name);

                writer.WritePropertyName("Description");
                writer.WriteValue(item.Description);

                writer.WritePropertyName("WebSite");
                writer.WriteValue(item.WebSite);

                // The key is written before the null check, so the property is always present.
                // Each branch below writes exactly one value for it.
                writer.WritePropertyName("MonitorAgent");

                if (item.MonitorAgent != null)
                {
                    // An application whose agent has Name "A" gives
                    // {"ApplicationId":...,"Name":...,"Description":...,"WebSite":...,"MonitorAgent":{"MonitorAgentId":...,"Name":"A",...}}.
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

                    // Closes only the nested agent object. The application object stays open for
                    // the final WriteEndObject below.
                    writer.WriteEndObject();
                }
                else
                {
                    // Supplies the value for the MonitorAgent key written above, keeping the
                    // application object valid when it has no agent.
                    writer.WriteNull();
                }

                // Closes the application object in both agent branches. It must come after the
                // MonitorAgent value, or the nesting would be unbalanced.
                writer.WriteEndObject();
            }
            else
            {
                // A null application produces a bare JSON null. A caller that wrote a property
                // name first still gets a value for it.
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
