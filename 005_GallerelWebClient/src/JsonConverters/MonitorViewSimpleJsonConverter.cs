/*
 * Writes a MonitorView to JSON with its status fields and three nested collections: user
 * permissions, integrations and tags. For each collection, one helper converter is created and its
 * WriteJson is called for every element. Elements therefore take the helper's simple shape rather
 * than anything the serializer would choose. In every collection, null becomes JSON null and an
 * empty list becomes [].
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
    public class MonitorViewSimpleJsonConverter : JsonConverter
    {
        /// <summary>
        /// Writes the json.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="value">The value.</param>
        /// <param name="serializer">The serializer.</param>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // The value is cast directly with no null check, so a null view fails at the
            // MonitorViewId read.
            MonitorView item = (MonitorView)value;

            writer.WriteStartObject();

            writer.WritePropertyName("MonitorViewId");
            writer.WriteValue(item.MonitorViewId);

            writer.WritePropertyName("Name");
            writer.WriteValue(item.Name);

            writer.WritePropertyName("Description");
            writer.WriteValue(item.Description);

            writer.WritePropertyName("StatusCode");
            writer.WriteValue(item.StatusCode);

            writer.WritePropertyName("LastStatusCodeChange");
            writer.WriteValue(item.LastStatusCodeChange);

            // The key is written before the check. Each branch below then supplies the one value
            // the key needs.
            writer.WritePropertyName("UserPermissions");

            if (item.UserPermissions != null)
            {
                // One instance is reused for every element. The permission writer has no fields,
                // so reuse only avoids extra allocations.
                PermissionsSimpleJsonConverter converter = new PermissionsSimpleJsonConverter();

                writer.WriteStartArray();

                foreach (Permission permission in item.UserPermissions)
                {
                    // Each permission's children are included too, because the permission writer
                    // recurses into its Permissions list. A null element fails inside that writer,
                    // which has no null check.
                    converter.WriteJson(writer, permission, serializer);
                }

                writer.WriteEndArray();
            }
            else
            {
                writer.WriteNull();
            }

            // Integrations follow the same pattern as permissions. The elements are written by
            // IntegrationSimpleJsonConverter.
            writer.WritePropertyName("Integrations");

            if (item.Integrations != null)
            {
                IntegrationSimpleJsonConverter converter = new IntegrationSimpleJsonConverter();

                writer.WriteStartArray();

                foreach (Integration integration in item.Integrations)
                {
                    converter.WriteJson(writer, integration, serializer);
                }

                writer.WriteEndArray();
            }
            else
            {
                writer.WriteNull();
            }

            writer.WritePropertyName("Tags");

            if (item.Tags != null)
            {
                // Tags use the tag writer. For example, two tags give
                // "Tags":[{"ArticleTagId":...,"Name":...},{"ArticleTagId":...,"Name":...}].
                TagSimpleJsonConverter converter = new TagSimpleJsonConverter();
                writer.WriteStartArray();

                foreach (ArticleTag tag in item.Tags)
                {
                    converter.WriteJson(writer, tag, serializer);
                }

                writer.WriteEndArray();
            }
            else
            {
                writer.WriteNull();
            }

            // Closes the view object only after all three collection keys have a value, whether
            // array or null.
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
