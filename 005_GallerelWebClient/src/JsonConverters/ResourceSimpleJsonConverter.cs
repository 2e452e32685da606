/*
 * Writes a LiveResource to JSON as one large object. It covers identity and status fields,
 * expected-status settings, auto-healing entries, dynamic values and their counts, custom
 * metadata, and nested agent, category and application summaries. Everything is written inline
 * with explicit property calls rather than through other converters, so each nested shape here is
 * defined independently of the dedicated writers. Every collection and nested object follows one
 * pattern: write the key, then either the array or object, or JSON null. The AutoHealing alias
 * makes that name refer to the Config type throughout the method. A null resource becomes bare
 * JSON null.
 */
using Gallerel.Model.Api.v4.LiveMonitor;
using Gallerel.Model.Config;

using Newtonsoft.Json;

using System;

using AutoHealing = Gallerel.Model.Config.AutoHealing;

namespace Gallerel.WebClient.JsonConverters
{
    /// <summary>
    /// Simple converter
    /// </summary>
    /// <seealso cref="Newtonsoft.Json.JsonConverter" />
    internal class ResourceSimpleJsonConverter : JsonConverter
    {
        /// <summary>
        /// Writes the json.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="value">The value.</param>
        /// <param name="serializer">The serializer.</param>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // A null value passes the cast and is caught by the check below. Any non-null value of
            // another type throws InvalidCastException.
            LiveResource item = (LiveResource)value;

            if (item != null)
            {
                writer.WriteStartObject();

                writer.WritePropertyName("ResourceId");
                writer.WriteValue(item.ResourceId);

                writer.WritePropertyName("Name");
                writer.WriteValue(item.Name);

                writer.WritePropertyName("Description");
                writer.WriteValue(item.Description);

                writer.WritePropertyName("WebSite");
                writer.WriteValue(item.WebSite);

                // StatusCode and ErrorCode are written as stored. The four Expected...StatusCode
                // fields and the UsingExpectedState flag follow them, and no comparison between
                // them is made here.
                writer.WritePropertyName("StatusCode");
                writer.WriteValue(item.StatusCode);

                writer.WritePropertyName("ErrorCode");
                writer.WriteValue(item.ErrorCode);

                writer.WritePropertyName("LogText");
                writer.WriteValue(item.LogText);

                writer.WritePropertyName("ExpectedOkStatusCode");
                writer.WriteValue(item.ExpectedOkStatusCode);

                writer.WritePropertyName("ExpectedWarningStatusCode");
                writer.WriteValue(item.ExpectedWarningStatusCode);

                writer.WritePropertyName("ExpectedErrorStatusCode");
                writer.WriteValue(item.ExpectedErrorStatusCode);

                writer.WritePropertyName("ExpectedUnavailableStatusCode");
                writer.WriteValue(item.ExpectedUnavailableStatusCode);

                writer.WritePropertyName("UsingExpectedState");
                writer.WriteValue(item.UsingExpectedState);

                // UsingAutoHealing is written as a flag independent of the AutoHealings list
                // below. Either can be present without the other.
                writer.WritePropertyName("UsingAutoHealing");
                writer.WriteValue(item.UsingAutoHealing);

                // The key is written first, so it is present even for a resource with no list. The
                // branch below writes an array or null.
                writer.WritePropertyName("AutoHealings");

                if (item.AutoHealings != null)
                {
                    writer.WriteStartArray();

                    // The foreach casts each element to the aliased Config AutoHealing. An element
                    // of another type would throw here.
                    foreach (AutoHealing autoHealing in item.AutoHealings)
                    {
                        writer.WriteStartObject();

                        writer.WritePropertyName("AutoHealingId");
                        writer.WriteValue(autoHealing.AutoHealingId);

                        writer.WritePropertyName("State");
                        writer.WriteValue(autoHealing.State);

                        // UsedAttempts and Attempts are written as two separate values, with no
                        // ratio or remaining count computed here.
                        writer.WritePropertyName("UsedAttempts");
                        writer.WriteValue(autoHealing.UsedAttempts);

                        writer.WritePropertyName("Attempts");
                        writer.WriteValue(autoHealing.Attempts);

                        writer.WritePropertyName("LastAttempt");
                        writer.WriteValue(autoHealing.LastAttempt);

                        writer.WritePropertyName("StatusCode");
                        writer.WriteValue(autoHealing.StatusCode);

                        // PostponeAlerts closes the seven-field entry. Each entry gets its own
                        // braces inside the array.
                        writer.WritePropertyName("PostponeAlerts");
                        writer.WriteValue(autoHealing.PostponeAlerts);

                        writer.WriteEndObject();
                    }

                    writer.WriteEndArray();
                }
                else
                {
                    writer.WriteNull();
                }

                // ArticleCount is written as a single value. The articles themselves are not
                // included.
                writer.WritePropertyName("ArticleCount");
                writer.WriteValue(item.ArticleCount);

                writer.WritePropertyName("DynamicValues");

                if (item.DynamicValues != null)
                {
                    writer.WriteStartArray();

                    // The loop variable is named value2 because value is already the method
                    // parameter, and C# does not allow a local to share a parameter's name in the
                    // same method.
                    foreach (LiveDynamicValue value2 in item.DynamicValues)
                    {
                        writer.WriteStartObject();

                        writer.WritePropertyName("ResourceDynamicValueId");
                        writer.WriteValue(value2.ResourceDynamicValueId);

                        writer.WritePropertyName("Value");
                        // Each dynamic value becomes {"ResourceDynamicValueId":...,"Value":...}.
                        // Two entries give a two-object array.
                        writer.WriteValue(value2.Value);

                        writer.WriteEndObject();
                    }

                    writer.WriteEndArray();
                }
                else
                {
                    writer.WriteNull();
                }

                writer.WritePropertyName("DynamicValuesCount");

                // Each count entry uses the same ResourceDynamicValueId property name as
                // DynamicValues above, paired with TotalNumberOfValues. A null list becomes null,
                // not [].
                if (item.DynamicValuesCount != null)
                {
                    writer.WriteStartArray();

                    // Reusing the name value2 is allowed because the previous loop's variable went
                    // out of scope when that loop ended.
                    foreach (LiveDynamicValuesCount value2 in item.DynamicValuesCount)
                    {
                        writer.WriteStartObject();

                        writer.WritePropertyName("ResourceDynamicValueId");
                        writer.WriteValue(value2.ResourceDynamicValueId);

                        writer.WritePropertyName("TotalNumberOfValues");
                        writer.WriteValue(value2.TotalNumberOfValues);

                        writer.WriteEndObject();
                    }

                    writer.WriteEndArray();
                }
                else
                {
                    writer.WriteNull();
                }


                writer.WritePropertyName("Actions");
                writer.WriteStartArray();
                writer.WriteEndArray();

                writer.WritePropertyName("ActionsStatus");
                writer.WriteNull();

                writer.WritePropertyName("Metrics");
                writer.WriteStartArray();
                writer.WriteEndArray();

                writer.WritePropertyName("MetricsStatus");
                writer.WriteNull();

                writer.WritePropertyName("MonitorAgent");

                // Writes the same nine agent properties, in the same order, as
                // MonitorAgentSimpleJsonConverter. Changes to the agent shape must be kept in step
                // with that writer.
                if (item.MonitorAgent != null)
                {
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

                    writer.WriteEndObject();
                }
                else
                {
                    writer.WriteNull();
                }

                writer.WritePropertyName("Category");

                // The nested category carries only four fields and no MonitorAgent. It is
                // therefore smaller than what CategorySimpleJsonConverter writes for the same
                // category.
                if (item.Category != null)
                {
                    writer.WriteStartObject();

                    writer.WritePropertyName("CategoryId");
                    writer.WriteValue(item.Category.CategoryId);

                    writer.WritePropertyName("Name");
                    writer.WriteValue(item.Category.Name);

                    writer.WritePropertyName("Description");
                    writer.WriteValue(item.Category.Description);

                    writer.WritePropertyName("WebSite");
                    writer.WriteValue(item.Category.WebSite);

                    writer.WriteEndObject();
                }
                else
                {
                    writer.WriteNull();
                }

                writer.WritePropertyName("Application");

                // The nested application also carries only four fields, without the MonitorAgent
                // that ApplicationSimpleJsonConverter adds.
                if (item.Application != null)
                {
                    writer.WriteStartObject();

                    writer.WritePropertyName("ApplicationId");
                    writer.WriteValue(item.Application.ApplicationId);

                    writer.WritePropertyName("Name");
                    writer.WriteValue(item.Application.Name);

                    writer.WritePropertyName("Description");
                    writer.WriteValue(item.Application.Description);

                    writer.WritePropertyName("WebSite");
                    writer.WriteValue(item.Application.WebSite);

                    writer.WriteEndObject();
                }
                else
                {
                    writer.WriteNull();
                }

                writer.WritePropertyName("CustomMetaDatas");

                // Custom metadata is nested two levels deep: an array of metadata objects, each
                // holding its own CustomValues array or null.
                if (item.CustomMetaDatas != null)
                {
                    writer.WriteStartArray();

                    foreach (CustomMetaData customMetaData in item.CustomMetaDatas)
                    {
                        writer.WriteStartObject();

                        writer.WritePropertyName("CustomMetaDataId");
                        writer.WriteValue(customMetaData.CustomMetaDataId);

                        writer.WritePropertyName("DataType");
                        // The cast writes DataType as a plain integer. For example, a member whose
                        // value is 2 is written as 2, not as its name.
                        writer.WriteValue((int)customMetaData.DataType);

                        writer.WritePropertyName("CustomValues");

                        // A metadata entry with no value list gets "CustomValues": null. The entry
                        // object is still closed below in both cases.
                        if (customMetaData.CustomValues != null)
                        {
                            writer.WriteStartArray();

                            foreach (CustomValue customValue in customMetaData.CustomValues)
                            {
                                writer.WriteStartObject();

                                writer.WritePropertyName("CustomValueId");
                                writer.WriteValue(customValue.CustomValueId);

                                writer.WritePropertyName("Value");
                                writer.WriteValue(customValue.Value);

                                writer.WriteEndObject();
                            }

                            writer.WriteEndArray();
                        }
                        else
                        {
                            writer.WriteNull();
                        }

                        writer.WriteEndObject();
                    }

                    writer.WriteEndArray();
                }
                else
                {
                    writer.WriteNull();
                }

                // Closes the resource object, opened at the top, only after every key has received
                // a value.
                writer.WriteEndObject();
            }
            else
            {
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
            // Returns true for any type. The cast in WriteJson is the only check that the value is
            // a LiveResource.
            return true;
        }
    }
}
