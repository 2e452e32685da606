using System;
using System.Collections.Generic;
using IBSS.Libraries.Plugins.Core.CustomFieldPlugin.Interfaces;
using IBSS.Libraries.Plugins.Core.CustomFieldPlugin.Models;

namespace IBSS.Libraries.Plugins.Core.CustomFieldPlugin
{
    /// <summary>
    /// Base of the custom field plugins that work out values for an event of a log view (its message, context and search field values).
    /// </summary>
    public abstract class CustomFieldPluginLogView : ICustomFieldPluginLogView
    {
        public abstract Guid PluginGUID { get; }

        public abstract CustomValue[] DefaultCustomValues(string settings);

        public abstract IEnumerable<CustomValue> ExtractCustomValues(CustomValue customValue, EventMessage item, string settings);
    }
}
