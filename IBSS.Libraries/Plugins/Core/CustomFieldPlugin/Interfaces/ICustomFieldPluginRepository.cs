using System.Collections.Generic;
using IBSS.Libraries.Plugins.Core.CustomFieldPlugin.Models;

namespace IBSS.Libraries.Plugins.Core.CustomFieldPlugin.Interfaces
{
    /// <summary>
    /// A custom field plugin that works out the values of a stored value for a repository item.
    /// </summary>
    public interface ICustomFieldPluginRepository : ICustomFieldPluginBase
    {
        IEnumerable<CustomValue> ExtractCustomValues(CustomValue customValue, IRepositoryItem item, string settings);
    }
}
