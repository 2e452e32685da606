/*
 * Edit card model that adds a quick-edit manager name and two flags to the EditCard base.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


namespace Gallerel.WebClient.Models.Cards {
    public class IntegrationEditCard : Gallerel.WebClient.Models.Cards.Contracts.EditCard {
        public string QuickEditManager { get; set; }

        public bool HasArtifactRenaming { get; set; }

        public bool VisibleInSearch { get; set; }

        /// <summary>
        /// Quick edit is shown only when QuickEditManager holds a non-empty string; null or empty
        /// hides it.
        /// </summary>
        public bool ShowQickEdit() {
            return string.IsNullOrEmpty(this.QuickEditManager) == false;
        }
    }
}
