/*
 * Writes a MessageType as a flat JSON object: id, name, description, ArtifactRenaming, first and
 * last event-seen values and IsDeleted, with no nested objects; reading throws
 * NotSupportedException.
 */
namespace Gallerel.WebClient.JsonConverters
{
	using Gallerel.Model.Config;
	using Newtonsoft.Json;
	using System;

	public class MessageTypeSimpleJsonConverter : JsonConverter
	{
		public override void WriteJson(JsonWriter writer,
									   Object value,
									   JsonSerializer serializer)
		{
			// There is no type check; CanConvert returns true for all types, so a value that is
			// not a MessageType throws InvalidCastException here.
			MessageType instance = (MessageType)value;

			writer.WriteStartObject();

			writer.WritePropertyName("MessageTypeId");
			writer.WriteValue(instance.MessageTypeId);

			writer.WritePropertyName("Name");
			writer.WriteValue(instance.Name);

			writer.WritePropertyName("Description");
			writer.WriteValue(instance.Description);

			writer.WritePropertyName("ArtifactRenaming");
			writer.WriteValue(instance.ArtifactRenaming);

			writer.WritePropertyName("EventFirstSeen");
			writer.WriteValue(instance.EventFirstSeen);

			writer.WritePropertyName("EventLastSeen");
			writer.WriteValue(instance.EventLastSeen);

			writer.WritePropertyName("IsDeleted");
			writer.WriteValue(instance.IsDeleted);

			writer.WriteEndObject();
		}

		public override Object ReadJson(JsonReader reader,
										Type objectType,
										Object existingValue,
										JsonSerializer serializer)
		{
			// Deserializing through this converter always throws.
			throw new NotSupportedException();
		}

		public override Boolean CanConvert(Type objectType)
		{
			return true;
		}
	}
}
