/*
 * Base for write-only Newtonsoft converters. CanRead is false so the serializer never reads
 * through them, and a direct ReadJson call throws NotSupportedException.
 */
using Newtonsoft.Json;
using System;

namespace Gallerel.WebApi.JsonConverters.Interfaces
{
    public abstract class OutputJsonConverter : JsonConverter
    {
        public override bool CanRead
        {
            get { return false; }
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
