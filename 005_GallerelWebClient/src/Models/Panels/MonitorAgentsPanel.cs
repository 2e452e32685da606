/*
 * Artifact-renaming panel listing monitor agent sources and the id of their edit modal.
 */
using Gallerel.Model.Config;
using Gallerel.WebClient.Models.Panels.Contracts;
using System.Web;

namespace Gallerel.WebClient.Models.Panels
{
    public class MonitorAgentsPanel : EditWithArtifactRenaming
    {
        public string SourcesModalId { get; set; }
        public string Sources { get; set; }
    }
}
