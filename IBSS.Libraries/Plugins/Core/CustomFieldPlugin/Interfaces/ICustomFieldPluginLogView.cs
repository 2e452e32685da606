using System.Collections.Generic;
using IBSS.Libraries.Plugins.Core.CustomFieldPlugin.Models;

namespace IBSS.Libraries.Plugins.Core.CustomFieldPlugin.Interfaces
{
    /// <summary>
    /// A custom field plugin that works out the values of a stored value for an event of a log view (its message, context and search field values).
    /// </summary>
    public interface ICustomFieldPluginLogView : ICustomFieldPluginBase
    {
        IEnumerable<CustomValue> ExtractCustomValues(CustomValue customValue, EventMessage item, string settings);
    }
}
