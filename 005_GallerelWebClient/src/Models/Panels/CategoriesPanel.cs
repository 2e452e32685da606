using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Gallerel.Model.ProductSecurity.IntegrationManager;



namespace Gallerel.WebClient.Models.Panels {
    public class CategoriesPanel : Gallerel.WebClient.Models.Panels.Contracts.EditWithArtifactRenaming {


        public string CategoriesModalId { get; set; }
        public string Categories { get; set; }
    }
}
