/*
 * Writes a MonitorEvent as a hand-built JSON object for search result events: seven scalar fields,
 * then a nested Resource whose MonitorAgent, Category and Application each become a sub-object.
 * Every property name is written on every call, and a null reference becomes a JSON null rather
 * than being skipped, so clients always see the same keys. Nothing below those three children is
 * written. The converter only writes; ReadJson throws.
 */
namespace Gallerel.WebApi.JsonConverters
{
    using System;
    using Gallerel.Model.Config;
    using Gallerel.Model.Log;
    using Newtonsoft.Json;

    /// <summary>
    /// JSON serialization
    /// https://www.newtonsoft.com/json/help/html/CustomJsonConverter.htm
    /// 
    /// Only usd within the Search result event scenario.
    /// </summary>
    public class FlowSearchResultEventJsonConverter : JsonConverter
    {
        /// <summary>
        /// Writes the json.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="value">The value.</param>
        /// <param name="serializer">The serializer.</param>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Get object to serialize
            var monitorEvent = (MonitorEvent)value;

            // Clients receive properties in exactly the sequence of these calls, so reordering
            // them changes the output order.
            writer.WriteStartObject();
            writer.WritePropertyName("MonitorEventId");
            writer.WriteValue(monitorEvent.MonitorEventId);

            writer.WritePropertyName("LogDateTime");
            writer.WriteValue(monitorEvent.LogDateTime);

            writer.WritePropertyName("StatusCode");
            writer.WriteValue(monitorEvent.StatusCode);

            writer.WritePropertyName("ExpectedStatusCode");
            writer.WriteValue(monitorEvent.ExpectedStatusCode);

            writer.WritePropertyName("UsingExpectedState");
            writer.WriteValue(monitorEvent.UsingExpectedState);
            
            writer.WritePropertyName("ErrorCode");
            writer.WriteValue(monitorEvent.ErrorCode);

            writer.WritePropertyName("LogText");
            writer.WriteValue(monitorEvent.LogText);

            // A null Resource yields "Resource":null, and none of its nested keys appear in the
            // output.
            writer.WritePropertyName("Resource");
            if (monitorEvent.Resource != null)
            {
                writer.WriteStartObject();

                writer.WritePropertyName("ResourceId");
                writer.WriteValue(monitorEvent.Resource.ResourceId);

                writer.WritePropertyName("Name");
                writer.WriteValue(monitorEvent.Resource.Name);

                writer.WritePropertyName("Description");
                writer.WriteValue(monitorEvent.Resource.Description);

                writer.WritePropertyName("WebSite");
                writer.WriteValue(monitorEvent.Resource.WebSite);

                // MonitorAgent
                writer.WritePropertyName("MonitorAgent");
                // Each child check comes after its WritePropertyName call, so every pair produces
                // one key holding either an object or null.
                if (monitorEvent.Resource.MonitorAgent != null)
                {
                    writer.WriteStartObject();

                    writer.WritePropertyName("MonitorAgentId");
                    writer.WriteValue(monitorEvent.Resource.MonitorAgent.MonitorAgentId);

                    writer.WritePropertyName("Name");
                    writer.WriteValue(monitorEvent.Resource.MonitorAgent.Name);

                    writer.WritePropertyName("Description");
                    writer.WriteValue(monitorEvent.Resource.MonitorAgent.Description);

                    writer.WritePropertyName("WebSite");
                    writer.WriteValue(monitorEvent.Resource.MonitorAgent.WebSite);

                    writer.WritePropertyName("Server");
                    writer.WriteValue(monitorEvent.Resource.MonitorAgent.Server);

                    writer.WritePropertyName("Environment");
                    writer.WriteValue(monitorEvent.Resource.MonitorAgent.Environment);

                    writer.WritePropertyName("Version");
                    writer.WriteValue(monitorEvent.Resource.MonitorAgent.Version);

                    writer.WritePropertyName("AgentType");
                    writer.WriteValue(monitorEvent.Resource.MonitorAgent.AgentType);

                    writer.WriteEndObject();
                }
                else
                {
                    writer.WriteNull();
                }

                // Category
                writer.WritePropertyName("Category");
                // Children are checked independently. A Resource with a null Category writes
                // "Category":null but still writes its MonitorAgent and Application objects.
                if (monitorEvent.Resource.Category != null)
                {
                    writer.WriteStartObject();

                    writer.WritePropertyName("CategoryId");
                    writer.WriteValue(monitorEvent.Resource.Category.CategoryId);

                    writer.WritePropertyName("Name");
                    writer.WriteValue(monitorEvent.Resource.Category.Name);

                    writer.WritePropertyName("Description");
                    writer.WriteValue(monitorEvent.Resource.Category.Description);

                    writer.WritePropertyName("WebSite");
                    writer.WriteValue(monitorEvent.Resource.Category.WebSite);

                    writer.WriteEndObject();
                }
                else
                {
                    writer.WriteNull();
                }

                // Application
                writer.WritePropertyName("Application");
                // Application follows the same rule: four fields when present, null otherwise.
                if (monitorEvent.Resource.Application != null)
                {
                    writer.WriteStartObject();

                    writer.WritePropertyName("ApplicationId");
                    writer.WriteValue(monitorEvent.Resource.Application.ApplicationId);

                    writer.WritePropertyName("Name");
                    writer.WriteValue(monitorEvent.Resource.Application.Name);

                    writer.WritePropertyName("Description");
                    writer.WriteValue(monitorEvent.Resource.Application.Description);

                    writer.WritePropertyName("WebSite");
                    writer.WriteValue(monitorEvent.Resource.Application.WebSite);

                    writer.WriteEndObject();
                }
                else
                {
                    writer.WriteNull();
                }

                // Closes the Resource object. It must come after all three children, or their keys
                // would end up on the outer event object.
                writer.WriteEndObject();
            }
            else
            {
                writer.WriteNull();
            }

            // Closes the event object opened at the top, matching the single WriteStartObject
            // there.
            writer.WriteEndObject();
        }

        /// <summary>
        /// Deserializing with this converter throws NotSupportedException.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Claims every type, so the cast at the top of WriteJson throws InvalidCastException for
        /// anything that is not a MonitorEvent. Attach it only where the value is a MonitorEvent.
        /// </summary>
        public override bool CanConvert(Type objectType)
        {
            return true;
        }
    }
}
