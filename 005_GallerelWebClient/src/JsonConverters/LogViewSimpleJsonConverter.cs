/*
 * Writes a LogView as a JSON object with id, name, description and its tags; the converter is
 * write-only, as ReadJson throws NotSupportedException.
 */
namespace Gallerel.WebClient.JsonConverters
{
	using Gallerel.Model.Config;
	using Newtonsoft.Json;
	using System;

	public class LogViewSimpleJsonConverter : JsonConverter
	{
		public override void WriteJson(JsonWriter writer,
									   Object value,
									   JsonSerializer serializer)
		{
			LogView instance = (LogView)value;

			writer.WriteStartObject();

			writer.WritePropertyName("LogViewId");
			writer.WriteValue(instance.LogViewId);

			writer.WritePropertyName("Name");
			writer.WriteValue(instance.Name);

			writer.WritePropertyName("Description");
			writer.WriteValue(instance.Description);

			writer.WritePropertyName("Tags");
			// Each tag is written through TagSimpleJsonConverter inside one array, so an empty
			// list gives [] while a null list gives null.
			if (instance.Tags != null)
			{
				// Simple json converter
				var tagJsonConverter = new TagSimpleJsonConverter();
				writer.WriteStartArray();
				foreach (var item in instance.Tags)
				{
					tagJsonConverter.WriteJson(writer, item, serializer);
				}
				writer.WriteEndArray();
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
		/// Accepts any type; only LogView values get past the cast in WriteJson.
		/// </summary>
		public override Boolean CanConvert(Type objectType)
		{
			return true;
		}
	}
}
