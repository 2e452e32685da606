using System.Collections.Generic;

namespace IBSS.Libraries.Models.Generic.Artifacts
{
    /// <summary>
    /// What a program reports about itself: its type, version, properties and the problems it found.
    /// </summary>
    public class Information
    {
        public ArtifactType Type { get; set; }

        public string Version { get; set; }

        public Dictionary<string, string> Properties { get; set; }

        public Dictionary<string, string> Errors { get; set; }
    }
}
