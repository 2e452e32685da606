// Stand-in for a custom field plugin of the product (outside code that can't be had): a custom field
// type whose values are the list its settings give, e.g. {"Values": ["Low", "High"], "Description": "Priority"}.
using System;
using System.Linq;
using IBSS.Libraries.Plugins.Core.CustomFieldPlugin.Interfaces;
using IBSS.Libraries.Plugins.Core.CustomFieldPlugin.Models;
using Newtonsoft.Json.Linq;

namespace Gallerel.Stubs.CustomFieldPlugin
{
    public class ListCustomFieldPlugin : ICustomFieldPluginBase
    {
        public static readonly Guid Guid = new Guid("6f1c9c55-0c3e-4f55-9a8e-3b1b2f7c6a10");

        public Guid PluginGUID => Guid;

        /// <summary>
        /// One value per entry of the settings' Values, described by the settings' Description.
        /// </summary>
        public CustomValue[] DefaultCustomValues(string settings)
        {
            var json = string.IsNullOrWhiteSpace(settings) ? new JObject() : JObject.Parse(settings);
            var description = (string)json["Description"];

            return (json["Values"] as JArray ?? new JArray())
                .Select(value => new CustomValue { Value = (string)value, Description = description })
                .ToArray();
        }
    }
}
