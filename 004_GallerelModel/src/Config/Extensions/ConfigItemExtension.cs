/*
 * Collects the distinct ids of config items into a list, skipping items whose GetItemId returns no
 * value.
 */
using System.Collections.Generic;
using System.Linq;

using Gallerel.Model.Config.Interfaces;

namespace Gallerel.Model.Config.Extensions;

public static class ConfigItemExtension
{
    public static List<int> GetUniqueItemIds(this IEnumerable<IConfigItem> items)
    {
        return items.Where(i => i.GetItemId().HasValue)
             .Select(i => i.GetItemId().Value).Distinct().ToList();

    }
}
