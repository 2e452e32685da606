/*
 * Json.NET shapes for landscape diagram elements: a shared base with type, name, id, optional data
 * and position, plus group and node subtypes. The attributes fix the short JSON names, such as h
 * and w for a group's size.
 */
using Newtonsoft.Json;

namespace Gallerel.WebClient.Models.Landscape
{
    public abstract class JTKBase
    {
        [JsonProperty("type")]
        public string Type { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("data", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public object Data { get; set; }
        /// <summary>
        /// DefaultValueHandling.Ignore leaves a zero position out of the JSON instead of writing 0.
        /// </summary>
        [JsonProperty("left", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int Left { get; set; }
        [JsonProperty("top", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int Top { get; set; }
    }

    public class JTKGroup : JTKBase
    {
        [JsonProperty("h", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int Height { get; set; }
        [JsonProperty("w", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int Width { get; set; }
        /// <summary>
        /// Unlike the other counts, this one is always written, even when it is zero.
        /// </summary>
        [JsonProperty("servicesCount")]
        public int ServicesCount { get; set; }
        /// <summary>
        /// Nullable with Ignore: null is left out, while an explicit 0 differs from the default
        /// null and is written.
        /// </summary>
        [JsonProperty("contractsCount", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int? ContractsCount { get; set; }
        [JsonProperty("integrationsCount", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int? IntegrationsCount { get; set; }

        /// <summary>
        /// False is left out, so only collapsed groups carry the key.
        /// </summary>
        [JsonProperty("collapsed", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool Collapsed { get; set; }
    }

    public class JTKNode : JTKBase
    {
        [JsonProperty("group")]
        public string Group { get; set; }
        [JsonProperty("displayType")]
        public int? DisplayType { get; set; }
    }
}
