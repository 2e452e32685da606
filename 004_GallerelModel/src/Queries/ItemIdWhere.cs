/*
 * Filters configuration items by a required item type and an optional id, with nested filters of
 * the same interface so that filters can form a tree. The constructors only set type and id, and
 * nothing here reads or applies the filter.
 */
namespace Gallerel.Model.Queries;

using System.Collections.Generic;
using Gallerel.Model.Config.Types;
using Gallerel.Model.Queries.Interfaces;

public class ItemIdWhere : IQueryWhere
{
    /// <summary>
    ///     Initializes a new instance of the <see cref="ItemIdWhere" /> class.
    /// </summary>
    public ItemIdWhere()
    {
    }

    /// <summary>
    ///     Initializes a new instance of the <see cref="ItemIdWhere" /> class.
    /// </summary>
    public ItemIdWhere(ConfigItemTypes type)
    {
        Type = type;
    }
    
    /// <summary>
    ///     Initializes a new instance of the <see cref="ItemIdWhere" /> class.
    /// </summary>
    public ItemIdWhere(ConfigItemTypes type, int id) : this(type)
    {
        Id = id;
    }

    /// <summary>
    ///     Gets or sets the id.
    /// </summary>
    /// <value>
    ///     The item id.
    /// </value>
    public int? Id { get; set; }

    public ConfigItemTypes Type { get; set; }

    /// <summary>
    /// Stays null until a caller assigns a list, because no constructor creates one.
    /// </summary>
    public List<IQueryWhere> Joins { get; set; }
}
