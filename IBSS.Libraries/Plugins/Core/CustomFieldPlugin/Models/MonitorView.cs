using System.Collections.Generic;

namespace IBSS.Libraries.Plugins.Core.CustomFieldPlugin.Models
{
    /// <summary>
    /// A monitor view as a custom field plugin sees it.
    /// </summary>
    public class MonitorView
    {
        public int MessageViewId { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public string WebSite { get; set; }

        public MonitorStatusCode StatusCode { get; set; }

        public List<Integration> Integrations { get; set; }
    }
}
