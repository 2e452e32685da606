/*
 * A Parameter whose identity is SystemParameterId and whose config item type is SystemParameter.
 */
using Gallerel.Model.Config.Interfaces;
using Gallerel.Model.Config.Types;

namespace Gallerel.Model.Config;

public class SystemParameter : Parameter
{
    public int? SystemParameterId { get; set; }

    public override int? GetItemId()
    {
        return SystemParameterId;
    }

    public override ConfigItemTypes GetConfigItemType()
    {
        return ConfigItemTypes.SystemParameter;
    }
}
