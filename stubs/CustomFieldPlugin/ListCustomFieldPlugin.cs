// Stand-in for a custom field plugin of the product (outside code that can't be had): a custom field
// type whose values are the list its settings give, e.g. {"Values": ["Low", "High"], "Description": "Priority"};
// a stored value is worked out for the item it is shown with: "{Name}" in it becomes the item's name.
using System;
using System.Collections.Generic;
using System.Linq;
using IBSS.Libraries.Plugins.Core.CustomFieldPlugin;
using IBSS.Libraries.Plugins.Core.CustomFieldPlugin.Interfaces;
using IBSS.Libraries.Plugins.Core.CustomFieldPlugin.Models;
using Newtonsoft.Json.Linq;

namespace Gallerel.Stubs.CustomFieldPlugin
{
    public class ListCustomFieldPlugin : CustomFieldPluginFull
    {
        public static readonly Guid Guid = new Guid("6f1c9c55-0c3e-4f55-9a8e-3b1b2f7c6a10");

        public override Guid PluginGUID => Guid;

        /// <summary>
        /// One value per entry of the settings' Values, described by the settings' Description.
        /// </summary>
        public override CustomValue[] DefaultCustomValues(string settings)
        {
            var json = string.IsNullOrWhiteSpace(settings) ? new JObject() : JObject.Parse(settings);
            var description = (string)json["Description"];

            return (json["Values"] as JArray ?? new JArray())
                .Select(value => new CustomValue { Value = (string)value, Description = description })
                .ToArray();
        }

        public override IEnumerable<CustomValue> ExtractCustomValues(CustomValue customValue, EventMessage item, string settings) => For(customValue, item.Event?.EndpointName);

        public override IEnumerable<CustomValue> ExtractCustomValues(CustomValue customValue, MonitorView item, string settings) => For(customValue, item.Name);

        public override IEnumerable<CustomValue> ExtractCustomValues(CustomValue customValue, IRepositoryItem item, string settings) => For(customValue, item.Name);

        private static IEnumerable<CustomValue> For(CustomValue customValue, string name)
        {
            yield return new CustomValue { Value = customValue.Value?.Replace("{Name}", name), Description = customValue.Description, WebSite = customValue.WebSite };
        }
    }
}
