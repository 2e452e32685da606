namespace Gallerel.Model.Queries;

using System.Collections.Generic;
using Gallerel.Model.Config.Types;
using Gallerel.Model.Queries.Interfaces;

/// <summary>
/// Items whose whole-number property has the value; several of these on one property match any of
/// their values.
/// </summary>
public class IntItemPropertyWhere : IQueryWhere
{
    public ConfigItemTypes Type { get; set; }

    public string PropertyName { get; set; }

    public int Value { get; set; }

    public List<IQueryWhere> Joins { get; set; }
}
