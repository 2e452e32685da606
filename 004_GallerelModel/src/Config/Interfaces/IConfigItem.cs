using Gallerel.Model.Config.Types;

namespace Gallerel.Model.Config.Interfaces;

/// <summary>
/// Root item contract: each item reports its config type and a nullable id, which the id comparers
/// use.
/// </summary>
public interface IConfigItem
{
    ConfigItemTypes GetConfigItemType();

    int? GetItemId();
}
