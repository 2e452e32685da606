using System.Collections.Generic;

namespace IBSS.Libraries.Plugins.Core.CustomFieldPlugin.Models
{
    /// <summary>
    /// An event of a log view as a custom field plugin sees it: the event, its context values and
    /// its search field values.
    /// </summary>
    public class EventMessage
    {
        public Event Event { get; set; }

        public Dictionary<string, object> Context { get; set; }

        public IList<SearchFieldValue> SearchFieldValues { get; set; }
    }
}
