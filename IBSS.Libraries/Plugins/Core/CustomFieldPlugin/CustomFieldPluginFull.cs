using System;
using System.Collections.Generic;
using IBSS.Libraries.Plugins.Core.CustomFieldPlugin.Interfaces;
using IBSS.Libraries.Plugins.Core.CustomFieldPlugin.Models;

namespace IBSS.Libraries.Plugins.Core.CustomFieldPlugin
{
    /// <summary>
    /// Base of the custom field plugins that work out values for log view events, monitor views and
    /// repository items alike.
    /// </summary>
    public abstract class CustomFieldPluginFull : ICustomFieldPluginLogView, ICustomFieldPluginMonitorView, ICustomFieldPluginRepository
    {
        public abstract Guid PluginGUID { get; }

        public abstract CustomValue[] DefaultCustomValues(string settings);

        public abstract IEnumerable<CustomValue> ExtractCustomValues(CustomValue customValue, EventMessage item, string settings);

        public abstract IEnumerable<CustomValue> ExtractCustomValues(CustomValue customValue, MonitorView item, string settings);

        public abstract IEnumerable<CustomValue> ExtractCustomValues(CustomValue customValue, IRepositoryItem item, string settings);
    }
}
