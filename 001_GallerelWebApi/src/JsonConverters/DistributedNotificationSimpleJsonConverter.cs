/*
 * Serializes a DistributedNotification into a fixed JSON object, copying five scalar fields and
 * replacing AlarmId with a nested Alarm object read from the application cache. The cache, built
 * once per converter instance by the field initializer, is the only state, and WriteJson only
 * reads from it. Alarm is written as null when AlarmId has no value or nothing is cached for it.
 * Reading JSON back is not supported.
 */
using Gallerel.Model.Config;

namespace Gallerel.WebApi.JsonConverters
{
    using System;
    using IBSS.Libraries.Common.Cache;
    using Gallerel.Model.Log;
    using LazyCache;
    using Newtonsoft.Json;

    /// <summary>
    /// JSON serialization
    /// https://www.newtonsoft.com/json/help/html/CustomJsonConverter.htm
    /// 
    /// Only usd within the Search Dashboard scenario.
    /// </summary>
    internal class DistributedNotificationSimpleJsonConverter : JsonConverter
    {
        /// <summary>
        /// The cache
        /// </summary>
        private IAppCache cache = new CachingService(CacheManager.Instance.GetCache(System.Configuration.ConfigurationManager.ConnectionStrings["GallerelConfigDatabase"].ConnectionString));
        
        /// <summary>
        /// Writes the json.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="value">The value.</param>
        /// <param name="serializer">The serializer.</param>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Get object to serialize
            var distributedNotification = (DistributedNotification)value;

            // The field initializer reads the GallerelConfigDatabase connection string when the
            // converter is constructed, so a missing entry fails construction, not serialization.
            writer.WriteStartObject();
            writer.WritePropertyName("DistributedNotificationId");
            writer.WriteValue(distributedNotification.DistributedNotificationId);

            writer.WritePropertyName("LogDateTime");
            writer.WriteValue(distributedNotification.LogDateTime);

            writer.WritePropertyName("StatusCode");
            writer.WriteValue(distributedNotification.StatusCode);

            writer.WritePropertyName("NotificationType");
            writer.WriteValue(distributedNotification.NotificationType);

            writer.WritePropertyName("LogText");
            writer.WriteValue(distributedNotification.LogText);

            writer.WritePropertyName("Alarm");
            // The Alarm property name is already written, so each branch below writes exactly one
            // value, an object or null, to keep the JSON valid.
            if (distributedNotification.AlarmId.HasValue == true)
            {
                // The key embeds the id as text, so AlarmId 7 looks up
                // "NotificationSearchResultDistributedNotification_AlarmPlugin_7". Entries must be
                // stored under exactly this format to be found.
                var alarmPlugin = cache.Get<Alarm>($"NotificationSearchResultDistributedNotification_AlarmPlugin_{distributedNotification.AlarmId}");

                if (alarmPlugin != null)
                {
                    writer.WriteStartObject();

                    writer.WritePropertyName("AlarmId");
                    writer.WriteValue(alarmPlugin.AlarmId);

                    writer.WritePropertyName("Name");
                    writer.WriteValue(alarmPlugin.Name);

                    writer.WritePropertyName("Description");
                    writer.WriteValue(alarmPlugin.Description);

                    writer.WritePropertyName("WebSite");
                    writer.WriteValue(alarmPlugin.WebSite);

                    writer.WritePropertyName("Version");
                    // Version is read from the alarm's nested Assembly object rather than from the
                    // alarm itself.
                    writer.WriteValue(alarmPlugin.Assembly.Version);

                    writer.WriteEndObject();
                }
                else
                {
                    writer.WriteNull();
                }
            }
            else
            {
                writer.WriteNull();
            }

            writer.WriteEndObject();
        }

        /// <summary>
        /// Write-only converter: deserializing through it throws NotSupportedException.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Accepts any type, so it must be attached only where the value is a
        /// DistributedNotification; otherwise the cast at the top of WriteJson throws
        /// InvalidCastException.
        /// </summary>
        public override bool CanConvert(Type objectType)
        {
            return true;
        }
    }
}
