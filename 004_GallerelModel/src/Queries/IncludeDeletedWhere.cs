/*
 * A query condition for one item type, saying whether deleted items count.
 */
namespace Gallerel.Model.Queries;

using System.Collections.Generic;
using Gallerel.Model.Config.Types;
using Gallerel.Model.Queries.Interfaces;

/// <summary>
/// Whether deleted items are included.
/// </summary>
public class IncludeDeletedWhere : IQueryWhere
{
    public IncludeDeletedWhere(ConfigItemTypes type, bool? includeDeleted)
    {
        Type = type;
        // A null includeDeleted counts as false, so deleted items are left out unless true is
        // passed.
        IncludeDeleted = includeDeleted == true;
    }

    public ConfigItemTypes Type { get; set; }

    public bool IncludeDeleted { get; set; }

    public List<IQueryWhere> Joins { get; set; }
}
