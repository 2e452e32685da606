/*
 * Writes an Api_MonitorView as a flat JSON object holding only the wrapped MonitorView's
 * MonitorViewId, Name and Description, leaving out every other member; reading is not supported
 * and throws NotSupportedException.
 */
using Newtonsoft.Json;
using System;
using System.Web;
using Gallerel.Model.Config;
using IBSS.Libraries.Utils;
using Gallerel.WebApi.Models.JsonConverterOutput;

namespace Gallerel.WebApi.JsonConverters
{
    public class MonitorView_JsonConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, Object value, JsonSerializer serializer)
        {
            // value must be an Api_MonitorView, because CanConvert accepts every type and this
            // cast throws InvalidCastException for anything else.
            var monitorView = ((Api_MonitorView)value).MonitorView;


            writer.WriteStartObject();

            writer.WritePropertyName("MonitorViewId");
            writer.WriteValue(monitorView.MonitorViewId);

            writer.WritePropertyName("Name");
            writer.WriteValue(monitorView.Name);

            writer.WritePropertyName("Description");
            writer.WriteValue(monitorView.Description);

            writer.WriteEndObject();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }

        public override bool CanConvert(Type objectType)
        {
            return true;
        }
    }
}
