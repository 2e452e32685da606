using System;
using IBSS.Libraries.Plugins.Core.CustomFieldPlugin.Models;

namespace IBSS.Libraries.Plugins.Core.CustomFieldPlugin.Interfaces
{
    /// <summary>
    /// A custom field type that a plugin adds: it is known by its GUID and offers sample values for
    /// its settings.
    /// </summary>
    public interface ICustomFieldPluginBase
    {
        Guid PluginGUID { get; }

        CustomValue[] DefaultCustomValues(string settings);
    }
}
