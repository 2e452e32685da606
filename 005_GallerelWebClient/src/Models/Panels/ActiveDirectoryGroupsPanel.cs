/*
 * Artifact-renaming panel listing Active Directory groups, together with the id of the modal that
 * edits them.
 */
using Gallerel.Model.Config;
using Gallerel.WebClient.Models.Panels.Contracts;
using System.Web;

namespace Gallerel.WebClient.Models.Panels
{
    public class ActiveDirectoryGroupsPanel : EditWithArtifactRenaming
    {
        public string ActiveDirectoryGroupsModalId { get; set; }
        public string ActiveDirectoryGroups { get; set; }
    }
}
