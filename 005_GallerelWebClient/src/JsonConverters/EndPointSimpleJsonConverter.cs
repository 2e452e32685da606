/*
 * Writes an EndPoint as a flat JSON object with fixed property names, handing the nested
 * EndPointType and LogAgent to their own simple converters; the converter only writes, as ReadJson
 * throws NotSupportedException.
 */
namespace Gallerel.WebClient.JsonConverters
{
	using Gallerel.Model.Config;
	using Newtonsoft.Json;
	using System;

	public class EndPointSimpleJsonConverter : JsonConverter
	{
		public override void WriteJson(JsonWriter writer,
									   Object value,
									   JsonSerializer serializer)
		{
			// CanConvert accepts any type, so a value that is not an EndPoint fails here with
			// InvalidCastException.
			EndPoint instance = (EndPoint)value;

			writer.WriteStartObject();

			writer.WritePropertyName("EndPointId");
			writer.WriteValue(instance.EndPointId);

			writer.WritePropertyName("Name");
			writer.WriteValue(instance.Name);

			writer.WritePropertyName("Description");
			writer.WriteValue(instance.Description);

			writer.WritePropertyName("ArtifactRenaming");
			writer.WriteValue(instance.ArtifactRenaming);

			writer.WritePropertyName("URI");
			writer.WriteValue(instance.URI);

			writer.WritePropertyName("DirectionId");
			writer.WriteValue((Object)instance.DirectionId);

			writer.WritePropertyName("EventFirstSeen");
			writer.WriteValue(instance.EventFirstSeen);

			writer.WritePropertyName("EventLastSeen");
			writer.WriteValue(instance.EventLastSeen);

			writer.WritePropertyName("IsDeleted");
			writer.WriteValue(instance.IsDeleted);

			writer.WritePropertyName("EndPointType");
			// The nested converter writes its object straight in as this property's value; a
			// missing EndPointType writes JSON null, so the property is always present.
			if (instance.EndPointType != null)
			{
				var converter = new EndPointTypeSimpleJsonConverter();
				converter.WriteJson(writer, instance.EndPointType, serializer);
			}
			else
			{
				writer.WriteNull();
			}

			writer.WritePropertyName("LogAgent");
			if (instance.LogAgent != null)
			{
				var converter = new LogAgentSimpleJsonConverter();
				converter.WriteJson(writer, instance.LogAgent, serializer);
			}
			else
			{
				writer.WriteNull();
			}

			writer.WriteEndObject();
		}

		public override Object ReadJson(JsonReader reader,
										Type objectType,
										Object existingValue,
										JsonSerializer serializer)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Returns true for every type, so the converter must only be applied to EndPoint values.
		/// </summary>
		public override Boolean CanConvert(Type objectType)
		{
			return true;
		}
	}
}
