/*
 * Panel model that adds a categories modal id and a categories string to EditWithArtifactRenaming.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;



namespace Gallerel.WebClient.Models.Panels {
    public class CategoriesPanel : Gallerel.WebClient.Models.Panels.Contracts.EditWithArtifactRenaming {


        public string CategoriesModalId { get; set; }
        public string Categories { get; set; }
    }
}
