/*
 * Artifact-renaming panel for display fields, with its modal id, the field list, a default-fields
 * flag and a model name. Icon defaults to Font Awesome bookmark markup.
 */
using Gallerel.Model.Config;
using Gallerel.WebClient.Models.Panels.Contracts;
using System.Web;

namespace Gallerel.WebClient.Models.Panels
{
    public class DisplayFieldsPanel : EditWithArtifactRenaming
    {
        public string Icon { get; set; } = "<i class=\"far fa-fw fa-bookmark\"></i>";

        public string DisplayFieldsModalId { get; set; }
        public string DisplayFields { get; set; }

        public bool DefaultDisplayFields { get; set; }

        public string Model { get; set; }
    }
}
