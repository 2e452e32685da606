/*
 * Serializes either a single Permission or a List of them, recursing through nested Permissions so
 * that a permission tree becomes nested objects and arrays. WriteJson picks the shape by runtime
 * type, and WriteObject and WriteList call each other once per level.
 */
namespace Gallerel.WebApi.JsonConverters
{
    using System;
    using System.Collections.Generic;
    using IBSS.Libraries.Common;
    using Gallerel.Model.Config;
    using Gallerel.Model.Log;
    using Gallerel.WebApi.JsonConverters.Interfaces;
    using Gallerel.WebApi.Models;
    using Newtonsoft.Json;

    /// <summary>
    /// JSON serialization
    /// https://www.newtonsoft.com/json/help/html/CustomJsonConverter.htm
    /// 
    /// Things to keep in mind:
    /// 
    /// Do not touch without major reason...we rely on the structure along with rest api clients :-)
    /// </summary>
    public class Permission_JsonConverter : OutputJsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            Permission permission = value as Permission;

            if(permission != null)
            {
                WriteObject(writer, permission);
            }
            else
            {
                // A value that is neither a Permission nor a List<Permission> writes nothing at
                // all.
                List<Permission> permissions = value as List<Permission>;

                if(permissions != null)
                    WriteList(writer, permissions);
            }
        }

        private static void WriteObject(JsonWriter writer, Permission permission)
        {
            writer.WriteStartObject();

            writer.WritePropertyName("ObjectType");
            writer.WriteValue(permission.ObjectType);

            // When ObjectId has no value, the key is omitted rather than written as null.
            if(permission.ObjectId != null)
            {
                writer.WritePropertyName("ObjectId");
                writer.WriteValue(permission.ObjectId.Value);
            }

            if(permission.Object != null)
            {
                // Serialized with JsonConvert's global defaults rather than the serializer passed
                // to WriteJson, then inserted unchanged as raw JSON.
                var widget = JsonConvert.SerializeObject(permission.Object);
                
                writer.WritePropertyName("Object");

                // Raw json.
                writer.WriteRawValue(widget);
            }

            // A null or empty child list omits the Permissions key entirely, unlike WriteList,
            // which writes null for a null list.
            if (permission.Permissions != null
                && permission.Permissions.Count > 0)
            {
                writer.WritePropertyName("Permissions");
                WriteList(writer, permission.Permissions);
            }

            writer.WritePropertyName("Permitted");
            writer.WriteValue(permission.Permitted);

            writer.WriteEndObject();
        }

        /// <summary>
        /// Writes null for a null list, and otherwise an array with one object per entry, each
        /// produced by WriteObject.
        /// </summary>
        internal static void WriteList(JsonWriter writer, List<Permission> self)
        {
            if(self != null)
            {
                writer.WriteStartArray();

                foreach(Permission p in self)
                {
                    WriteObject(writer, p);
                }

                writer.WriteEndArray();
            }
            else
            {
                writer.WriteNull();
            }
        }

        public override bool CanConvert(Type objectType)
        {
            // Matches only these exact types, so a subclass of Permission or any other collection
            // type is not handled by this converter.
            return objectType == typeof(Permission) || objectType == typeof(List<Permission>);
        }
    }
}
