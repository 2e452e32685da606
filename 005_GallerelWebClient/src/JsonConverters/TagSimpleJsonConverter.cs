/*
 * Writes an ArticleTag to JSON as a flat object with only its id and name. The monitor view writer
 * calls it directly for each element of a view's Tags list. Reading is not handled here, so this
 * converter only produces output for the browser.
 */
using Gallerel.Model.Config;

using Newtonsoft.Json;

using System;
using System.Web;

namespace Gallerel.WebClient.JsonConverters
{
    /// <summary>
    /// Simple converter
    /// </summary>
    /// <seealso cref="Newtonsoft.Json.JsonConverter" />
    public class TagSimpleJsonConverter : JsonConverter
    {
        /// <summary>
        /// Writes the json.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="value">The value.</param>
        /// <param name="serializer">The serializer.</param>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // The value is cast directly with no null check. Any other type throws
            // InvalidCastException, and a null value fails at the first property read instead of
            // producing JSON null.
            ArticleTag item = (ArticleTag)value;

            writer.WriteStartObject();

            writer.WritePropertyName("ArticleTagId");
            writer.WriteValue(item.ArticleTagId);

            writer.WritePropertyName("Name");
            writer.WriteValue(item.Name);
            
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
            // Returns true for every type and leaves the type check to the cast in WriteJson. The
            // converter therefore fits only where the value is known to be an ArticleTag.
            return true;
        }
    }
}
