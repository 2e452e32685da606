using IBSS.Libraries.Models.Generic.Artifacts.Extensions;

namespace IBSS.Libraries.Models.Generic.Artifacts
{
    /// <summary>
    /// One of the product's programs: where it answers and the key it wants.
    /// </summary>
    public class Artifact
    {
        public ArtifactTypes Type { get; set; }

        public string Name { get; set; }

        public string Uri { get; set; }

        public string XApiKey { get; set; }

        /// <summary>
        /// The artifact where its address is wanted.
        /// </summary>
        public static implicit operator string(Artifact artifact) => artifact?.Uri;
    }
}
