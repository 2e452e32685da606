/*
 * Links one Service to one Contract, together with the EndPoints and MessageTypes involved. It is
 * identified by TransportContractId and reported as ConfigItemTypes.TransportContract.
 */
using System;
using System.Collections.Generic;
using Gallerel.Model.Config.Interfaces;
using Gallerel.Model.Config.Types;

namespace Gallerel.Model.Config;

[Serializable]
public class TransportContract : StandardNoneIsDeletedItem
{
    public int? TransportContractId { get; set; }
    public Service Service { get; set; }
    public Contract Contract { get; set; }
    public List<EndPoint> EndPoints { get; set; }
    public List<MessageType> MessageTypes { get; set; }

    public override int? GetItemId()
    {
        return TransportContractId;
    }

    public override ConfigItemTypes GetConfigItemType()
    {
        return ConfigItemTypes.TransportContract;
    }
}
