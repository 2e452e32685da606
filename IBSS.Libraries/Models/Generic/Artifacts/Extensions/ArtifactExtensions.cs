using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace IBSS.Libraries.Models.Generic.Artifacts.Extensions
{
    public static class ArtifactExtensions
    {
        /// <summary>
        /// The artifact of the type from a JSON list of artifacts (the ProductArtifactsPath system
        /// parameter), e.g. [{"Type":"LoggingService","Name":"Logging Service","Uri":"http://host:port/"}].
        /// </summary>
        public static Artifact GetArtifactFromJsonString(this string json, ArtifactTypes type)
        {
            var artifacts = string.IsNullOrWhiteSpace(json) ? new List<Artifact>() : JsonConvert.DeserializeObject<List<Artifact>>(json);

            return artifacts.FirstOrDefault(a => a.Type == type)
                ?? throw new KeyNotFoundException($"No {type} in the product artifacts");
        }
    }
}
