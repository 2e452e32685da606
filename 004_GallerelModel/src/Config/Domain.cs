using Gallerel.Model.Config.Interfaces;
using Gallerel.Model.Config.Types;

namespace Gallerel.Model.Config;

/// <summary>
/// A domain: a part of the BAM configuration kept apart from the others (e.g. production, customer 1).
/// </summary>
public class Domain : StandardItem
{
    public int? DomainId { get; set; }

    public override int? GetItemId() => DomainId;

    public override ConfigItemTypes GetConfigItemType() => ConfigItemTypes.Domain;
}
