/*
 * Writes a config System entity as a JSON object of id, name, description, ArtifactRenaming and
 * IsDeleted; ReadJson throws, so the converter is write-only.
 */
namespace Gallerel.WebClient.JsonConverters
{
	using Gallerel.Model.Config;
	using Newtonsoft.Json;
	using System;

	public class SystemSimpleJsonConverter : JsonConverter
	{
		public override void WriteJson(JsonWriter writer,
									   Object value,
									   JsonSerializer serializer)
		{
			// The fully qualified name keeps the model type apart from the System namespace
			// imported above.
			Gallerel.Model.Config.System instance = (Gallerel.Model.Config.System)value;

			writer.WriteStartObject();

			writer.WritePropertyName("SystemId");
			writer.WriteValue(instance.SystemId);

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
		/// True for any type, so the converter should be used only for this System type.
		/// </summary>
		public override Boolean CanConvert(Type objectType)
		{
			return true;
		}
	}
}
