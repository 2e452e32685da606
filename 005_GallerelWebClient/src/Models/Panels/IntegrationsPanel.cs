/*
 * Panel model that extends EditWithArtifactRenaming with a modal id, an integrations string, a
 * search-visibility flag and an edit manager name.
 */
using Newtonsoft.Json;

using Newtonsoft.Json.Linq;

namespace Gallerel.WebClient.Models.Panels {
	public class IntegrationsPanel : Gallerel.WebClient.Models.Panels.Contracts.EditWithArtifactRenaming {

        public string IntegrationsModalId { get; set; }

        public string Integrations { get; set; }

        public bool VisibleInSearch { get; set; }

        public string EditIntegrationManager { get; set; }
    }
}
