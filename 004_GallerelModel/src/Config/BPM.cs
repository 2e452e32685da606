using Gallerel.Model.Config.Interfaces;
using Gallerel.Model.Config.Types;

namespace Gallerel.Model.Config;

/// <summary>
/// A business process model of the repository.
/// </summary>
public class BPM : StandardItem
{
    public int? BPMId { get; set; }

    public override int? GetItemId() => BPMId;

    public override ConfigItemTypes GetConfigItemType() => ConfigItemTypes.BPM;
}
