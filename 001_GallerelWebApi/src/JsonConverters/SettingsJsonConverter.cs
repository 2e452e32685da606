/*
 * Writes a v5 Settings object to JSON by hand: the current user with roles, the permissions
 * through Permission_JsonConverter.WriteList, the customer name, the environment and an optional
 * environment colour. It only writes and never reads. Because CanConvert accepts every type, it
 * must be attached only where the value really is a Settings, or the cast in WriteJson throws
 * InvalidCastException.
 */
using Newtonsoft.Json;
using System;

namespace Gallerel.WebApi.JsonConverters
{
    public class SettingsJsonConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {

            Gallerel.Model.Api.v5.Settings valueDerivedType = (Gallerel.Model.Api.v5.Settings)value;

            // Write out start `{` of json object
            writer.WriteStartObject();
            {
                // The property name is written before the null check, so "CurrentUser" always
                // appears in the output, either as an object or as null.
                writer.WritePropertyName("CurrentUser");

                // Write out currentuser object
                if (valueDerivedType.CurrentUser != null)
                {
                    Gallerel.Model.Config.User user = valueDerivedType.CurrentUser;

                    // Write out start `{` of json object
                    writer.WriteStartObject();
                    {
                        writer.WritePropertyName("UserId");
                        writer.WriteValue(user.UserId);

                        writer.WritePropertyName("Domain");
                        writer.WriteValue(user.Domain);

                        writer.WritePropertyName("Name");
                        writer.WriteValue(user.Name);

                        writer.WritePropertyName("DomainUserName");
                        writer.WriteValue(user.DomainUserName);

                        // Begin roles collection
                        writer.WritePropertyName("Roles");
                        writer.WriteStartArray();
                        {
                            // Each role is written as an object holding just RoleId and Name, in
                            // the order of user.Roles.
                            foreach (var role in user.Roles)
                            {
                                // Write out start `{` of json object
                                writer.WriteStartObject();
                                {
                                    writer.WritePropertyName("RoleId");
                                    writer.WriteValue(role.RoleId);

                                    writer.WritePropertyName("Name");
                                    writer.WriteValue(role.Name);
                                }
                                // Write out end `}` of json object
                                writer.WriteEndObject();
                            }
                        }
                        writer.WriteEndArray(); // End roles
                    }

                    // Write out end `}` of json object
                    writer.WriteEndObject();
                }
                else
                {
                    // A value must follow the property name already written, or the JSON would be
                    // invalid, so null is written here.
                    writer.WriteNull();
                }

                // The permissions value is produced entirely by
                // Permission_JsonConverter.WriteList.
                writer.WritePropertyName("UserPermissions");
                // Write out permissions object
                Permission_JsonConverter.WriteList(writer, valueDerivedType.UserPermissions);

                writer.WritePropertyName("CustomerName");
                writer.WriteValue(valueDerivedType.CustomerName);

                writer.WritePropertyName("Environment");
                writer.WriteValue(valueDerivedType.Environment);

                // EnvironmentColor is left out entirely when it is null or empty, unlike the other
                // properties, which are written even when null.
                if (!string.IsNullOrEmpty(valueDerivedType.EnvironmentColor))
                {
                    writer.WritePropertyName("EnvironmentColor");
                    writer.WriteValue(valueDerivedType.EnvironmentColor);
                }
            }

            // Write out end `}` of json object
            writer.WriteEndObject();
        }


        /// <summary>
        /// With CanRead false, deserialization skips this converter, so ReadJson is reached only by
        /// a direct call.
        /// </summary>
        public override bool CanRead
        {
            get { return false; }
        }

        /// <summary>
        /// Returns true for any type, so choosing the right values to convert depends on where the
        /// converter is registered.
        /// </summary>
        public override bool CanConvert(Type objectType)
        {
            return true;
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
