/*
 * Writes a Permission and, recursively, its child permissions to JSON. Every node in the resulting
 * tree has the same five properties: PermissionId, ObjectType, ObjectId, Permitted and
 * Permissions. The monitor view writer uses it for each entry of UserPermissions.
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
    public class PermissionsSimpleJsonConverter : JsonConverter
    {
        /// <summary>
        /// Writes the json.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="value">The value.</param>
        /// <param name="serializer">The serializer.</param>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            Permission item = (Permission)value;

            writer.WriteStartObject();

            writer.WritePropertyName("PermissionId");
            writer.WriteValue(item.PermissionId);

            writer.WritePropertyName("ObjectType");
            writer.WriteValue(item.ObjectType);

            writer.WritePropertyName("ObjectId");
            writer.WriteValue(item.ObjectId);

            writer.WritePropertyName("Permitted");
            writer.WriteValue(item.Permitted);

            // The key is written before the null check, so every node carries a Permissions
            // property. The branch below supplies exactly one value for it.
            writer.WritePropertyName("Permissions");

            // A null child list becomes "Permissions": null, while an empty list becomes []. For
            // example, a permission with two childless children gives
            // "Permissions":[{...,"Permissions":null},{...,"Permissions":null}].
            if (item.Permissions != null)
            {
                writer.WriteStartArray();

                foreach (Permission permission in item.Permissions)
                {
                    // Recurses through this same method rather than the serializer. Children are
                    // therefore always written in this flat shape, and nesting goes as deep as the
                    // data does.
                    this.WriteJson(writer, permission, serializer);
                }

                writer.WriteEndArray();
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
