/*
 * Standalone panel model, with no base class, holding display, position, custom-field and manager
 * settings as plain properties.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Gallerel.WebClient.Models.Panels {
    public class CustomFieldsPanel {

        public string PanelNgShow { get; set; }

        public PanelPosition Position { get; set; }

        public string CustomFields { get; set; }

        public string JSManager { get; set; }
    }
}
