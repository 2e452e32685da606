/*
 * Artifact-renaming edit modal for display fields, with a flag to disable reordering and an empty
 * name/id prefix.
 */
using System.Web.Mvc;
using Gallerel.Model.Api.v4.FlowSearch;
namespace Gallerel.WebClient.Models.Modals
{
    public class DisplayFieldsEditModal : StandardArtifactRenamingEditModal
    {
        public DisplayFieldsEditModal()
        {
            this.NameIdPrefix = string.Empty;
        }

        public bool DisableReordering { get; set; }
    }
}
