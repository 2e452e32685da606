/*
 * Panel model that extends EditWithArtifactRenaming with a modal id, separate plural and singular
 * transport-contract strings, and a search-visibility flag.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;



namespace Gallerel.WebClient.Models.Panels {
    public class TransportContractsPanel : Gallerel.WebClient.Models.Panels.Contracts.EditWithArtifactRenaming {


        public string TransportContractsModalId { get; set; }
        public string TransportContracts { get; set; }
        public string TransportContract { get; set; }
        public bool VisibleInSearch { get; set; }
    }
}
