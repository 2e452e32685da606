/*
 * Base for repository entities (Integration, Service, System, MessageType, EndPoint and Contract),
 * adding artifact renaming, custom fields and custom metadata. GetItemType maps the exact runtime
 * type to a RepositoryTypes value. GetItemId uses that value to read the matching id property, so
 * both methods must gain a case whenever a repository type is added.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Gallerel.Model.Config.Interfaces;

public abstract class RepositoryItem : StandardItem, IRepositoryItem, ICustomMetaDataItem
{
    [Display(Name = "Artifact Renaming")]
    [StringLength(256)]
    public string ArtifactRenaming { get; set; }


    public List<CustomField> CustomFields { get; set; }
    public List<CustomMetaData> CustomMetaDatas { get; set; }

    /// <summary>
    /// Exact type comparison: a subclass of Service, for example, matches nothing here and throws
    /// NotImplementedException.
    /// </summary>
    public RepositoryTypes GetItemType()
    {
        var itemType = GetType();

        if (itemType == typeof(Integration))
        {
            return RepositoryTypes.Integration;
        }

        if (itemType == typeof(Service))
        {
            return RepositoryTypes.Service;
        }

        if (itemType == typeof(System))
        {
            return RepositoryTypes.System;
        }

        if (itemType == typeof(MessageType))
        {
            return RepositoryTypes.MessageType;
        }

        if (itemType == typeof(EndPoint))
        {
            return RepositoryTypes.EndPoint;
        }

        if (itemType == typeof(Contract))
        {
            return RepositoryTypes.Contract;
        }

        throw new NotImplementedException(
            $"Could not find any implementation for repository type ({itemType})!!");
    }

    /// <summary>
    /// Calls GetItemType first, so an unknown type throws from there with its own message. Each
    /// case casts this to the type it was matched against, so the cast cannot fail. Example: a
    /// Service with ServiceId 7 returns 7.
    /// </summary>
    /// <summary>
    /// The repository types have the bit values of their custom metadata repository types.
    /// </summary>
    public CustomMetaDataRepositoryTypes GetCustomMetaDataRepositoryType() => (CustomMetaDataRepositoryTypes)GetItemType();

    public override int? GetItemId()
    {
        switch (GetItemType())
        {
            case RepositoryTypes.Integration:
                return ((Integration)this).IntegrationId;
            case RepositoryTypes.Service:
                return ((Service)this).ServiceId;
            case RepositoryTypes.System:
                return ((System)this).SystemId;
            case RepositoryTypes.MessageType:
                return ((MessageType)this).MessageTypeId;
            case RepositoryTypes.EndPoint:
                return ((EndPoint)this).EndPointId;
            case RepositoryTypes.Contract:
                return ((Contract)this).ContractId;
            default:
                {
                    throw new NotImplementedException(
                        $"Could not find any implementation for repository type ({this.GetType()})!!");
                }
        }
    }
}
