using System;
using System.Collections.Generic;
using IBSS.Libraries.Plugins.Core.CustomFieldPlugin.Interfaces;
using IBSS.Libraries.Plugins.Core.CustomFieldPlugin.Models;

namespace IBSS.Libraries.Plugins.Core.CustomFieldPlugin
{
    /// <summary>
    /// Base of the custom field plugins that work out values for a monitor view.
    /// </summary>
    public abstract class CustomFieldPluginMonitorView : ICustomFieldPluginMonitorView
    {
        public abstract Guid PluginGUID { get; }

        public abstract CustomValue[] DefaultCustomValues(string settings);

        public abstract IEnumerable<CustomValue> ExtractCustomValues(CustomValue customValue, MonitorView item, string settings);
    }
}
