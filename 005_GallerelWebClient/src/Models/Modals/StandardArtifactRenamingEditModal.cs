/*
 * Standard edit modal adding an artifact-renaming flag and a name/id prefix. The constructor sets
 * the prefix to an empty string rather than leaving it null.
 */
using System.Web.Mvc;
using Gallerel.Model.Api.v4.FlowSearch;

namespace Gallerel.WebClient.Models.Modals
{
    public class StandardArtifactRenamingEditModal : StandardEditModal
    {
        public StandardArtifactRenamingEditModal()
        {
            this.NameIdPrefix = string.Empty;
        }

        public bool ArtifactRenaming { get; set; }

        public string NameIdPrefix { get; set; }
    }
}
