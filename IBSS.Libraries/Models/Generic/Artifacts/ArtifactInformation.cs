namespace IBSS.Libraries.Models.Generic.Artifacts
{
    /// <summary>
    /// A program of the overview, whether it answers and what it reports.
    /// </summary>
    public class ArtifactInformation
    {
        public Artifact Artifact { get; set; }

        public bool IsAlive { get; set; }

        public Information Information { get; set; }
    }
}
