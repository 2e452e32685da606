/*
 * Writes an Integration as a JSON object of its id, name, description, ArtifactRenaming and
 * IsDeleted, leaving out any related objects; reading throws NotSupportedException.
 */
namespace Gallerel.WebClient.JsonConverters
{
	using Gallerel.Model.Config;
	using Newtonsoft.Json;
	using System;

	public class IntegrationSimpleJsonConverter : JsonConverter
	{
		public override void WriteJson(JsonWriter writer,
									   Object value,
									   JsonSerializer serializer)
		{
			Integration instance = (Integration)value;

			writer.WriteStartObject();

			writer.WritePropertyName("IntegrationId");
			writer.WriteValue(instance.IntegrationId);

			writer.WritePropertyName("Name");
			writer.WriteValue(instance.Name);

			writer.WritePropertyName("Description");
			writer.WriteValue(instance.Description);

			writer.WritePropertyName("ArtifactRenaming");
			writer.WriteValue(instance.ArtifactRenaming);

			writer.WritePropertyName("IsDeleted");
			writer.WriteValue(instance.IsDeleted);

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
		/// True for any type; a value that is not an Integration fails the cast in WriteJson.
		/// </summary>
		public override Boolean CanConvert(Type objectType)
		{
			return true;
		}
	}
}
