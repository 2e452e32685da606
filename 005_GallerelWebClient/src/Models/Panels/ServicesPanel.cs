/*
 * Artifact-renaming panel listing services, with their modal id and an edit-service manager name.
 * The constructor sets the search-visibility, read-only and hide-system flags to false. ReadOnly
 * is separate from the inherited IsReadOnly, which depends only on JSManager.
 */
using Gallerel.Model.Config;
using Gallerel.WebClient.Models.Panels.Contracts;
using System.Web;

namespace Gallerel.WebClient.Models.Panels
{
    public class ServicesPanel : EditWithArtifactRenaming
    {
        public ServicesPanel() : base()
        {
            this.HideSystem = false;
            this.ReadOnly = false;
            this.VisibleInSearch = false;
        }

        public string ServicesModalId { get; set; }
        public string Services { get; set; }

        public bool VisibleInSearch { get; set; }

        public bool ReadOnly { get; set; }

        public bool HideSystem { get; set; }

        public string EditServiceManager { get; set; }
    }
}
