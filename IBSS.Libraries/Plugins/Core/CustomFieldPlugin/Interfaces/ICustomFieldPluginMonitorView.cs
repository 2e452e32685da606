using System.Collections.Generic;
using IBSS.Libraries.Plugins.Core.CustomFieldPlugin.Models;

namespace IBSS.Libraries.Plugins.Core.CustomFieldPlugin.Interfaces
{
    /// <summary>
    /// A custom field plugin that works out the values of a stored value for a monitor view.
    /// </summary>
    public interface ICustomFieldPluginMonitorView : ICustomFieldPluginBase
    {
        IEnumerable<CustomValue> ExtractCustomValues(CustomValue customValue, MonitorView item, string settings);
    }
}
