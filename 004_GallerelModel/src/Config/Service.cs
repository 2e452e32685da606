/*
 * Describes a repository service: a send or receive Direction, an owning System, and the services
 * related to it inbound and outbound. It also checks that those relations are allowed. Two derived
 * properties turn Direction into whether the inbound or the outbound side of a relation must stay
 * inside the same System. TestServiceRelations walks both relation collections and applies one of
 * two rules to each side: the cross-system rule in CanConnectToOutsideSystem or the same-system
 * rule in CanConnectToWithinSystem. It throws on the first relation that breaks the rule.
 * CanConnectTo answers the same question for one proposed target and returns a bool instead of
 * throwing.
 */
using System;
using System.Collections.Generic;
using Gallerel.Model.Config.Comparers;
using Gallerel.Model.Config.Interfaces;
using Gallerel.Model.Config.Types;

namespace Gallerel.Model.Config;

[Serializable]
public class Service : RepositoryItem
{
    #region SetDefaultValues

    /// <summary>
    /// A new service starts active, because a bool property would otherwise start false.
    /// </summary>
    public Service()
    {
        IsActive = true;
    }

    #endregion

    /// <summary>
    /// Null until assigned; RepositoryItem.GetItemId returns this value for a Service.
    /// </summary>
    public int? ServiceId { get; set; }

    public Direction Direction { get; set; }

    /// <summary>
    /// Sets Direction from an integer and has no getter. The number is turned into text and parsed
    /// by Enum.Parse, so 2 selects the member whose value is 2. A number with no named member still
    /// yields that raw value, and for such a value both within-system properties return null.
    /// </summary>
    public int DirectionValue
    {
        set => Direction = (Direction)Enum.Parse(typeof(Direction), value.ToString());
    }

    public ICollection<Integration> Integrations { get; set; }

    public System System { get; set; }
    /// <summary>
    /// Inbound holds services that point at this one; outbound holds services this one points at.
    /// TestServiceRelations skips either collection when it is null.
    /// </summary>
    public ICollection<Service> ServiceRelationsInbound { get; set; }
    public ICollection<Service> ServiceRelationsOutbound { get; set; }

    /// <summary>
    /// Returns false for Receive and TwoWayReceive, true for Send and TwoWaySend, and null for any
    /// other Direction value. True means inbound sources must be receive services of the same
    /// System; false means they must reach this service through the cross-system rule.
    /// </summary>
    public bool? IsInboundWithinSystem
    {
        get
        {
            if (Direction == Direction.Receive || Direction == Direction.TwoWayReceive)
            {
                return false;
            }

            if (Direction == Direction.Send || Direction == Direction.TwoWaySend)
            {
                return true;
            }

            return null;
        }
    }

    /// <summary>
    /// The mirror of IsInboundWithinSystem. A receive service's outbound targets must be sending
    /// services in its own System. A send service's outbound targets must pass the cross-system
    /// rule, which never looks at System.
    /// </summary>
    public bool? IsOutboundWithinSystem
    {
        get
        {
            if (Direction == Direction.Receive || Direction == Direction.TwoWayReceive)
            {
                return true;
            }

            if (Direction == Direction.Send || Direction == Direction.TwoWaySend)
            {
                return false;
            }

            return null;
        }
    }

    public List<TransportContract> TransportContracts { get; set; }

    public List<Contract> Contracts { get; set; }

    /// <summary>
    /// The monitored resources the service runs on.
    /// </summary>
    public List<Resource> Resources { get; set; }

    public override ConfigItemTypes GetConfigItemType()
    {
        return ConfigItemTypes.Service;
    }

    /// <summary>
    /// Returns normally only when every relation passes. A Send service checks its outbound targets
    /// with the cross-system rule and its inbound sources with the same-system rule; a Receive
    /// service does the reverse. For a Direction with no named case both properties are null and
    /// nothing is checked. Example: a TwoWaySend service with an outbound Receive target throws,
    /// because the cross-system rule only pairs Send with Receive and TwoWaySend with
    /// TwoWayReceive.
    /// </summary>
    public void TestServiceRelations()
    {
        var systemComparer = new System_Id_Comparer();

        // Sending side: each outbound target must accept this service as its cross-system source.
        if (IsOutboundWithinSystem == false)
        {
            var thisService = this;
            if (ServiceRelationsOutbound != null)
            {
                foreach (var connectedService in ServiceRelationsOutbound)
                {
                    if (!CanConnectToOutsideSystem(connectedService))
                    {
                        throw new Exception(
                            $"Service relation can not be setup in this way. Should have direction (Send -> Receive || Two Way Send -> Two Way Receive). Source Service {thisService.Name} has direction {thisService.Direction} and target Service {connectedService.Name} has direction {connectedService.Direction}");
                    }
                }
            }
        }

        // Receiving side: the check is run from each inbound source towards this service, so the
        // source is the one calling CanConnectToOutsideSystem.
        if (IsInboundWithinSystem == false)
        {
            var thisService = this;
            if (ServiceRelationsInbound != null)
            {
                foreach (var connectedService in ServiceRelationsInbound)
                {
                    if (!connectedService.CanConnectToOutsideSystem(thisService))
                    {
                        throw new Exception(
                            $"Service relation can not be setup in this way. Should have direction (Send -> Receive || Two Way Send -> Two Way Receive). Source Service {connectedService.Name} has direction {connectedService.Direction} and target Service {thisService.Name} has direction {thisService.Direction}");
                    }
                }
            }
        }


        // Receive service: outbound targets must be sending services in the same System. When the
        // rule fails, the System comparison decides which message is thrown, so a mismatched
        // System is reported ahead of a direction mismatch.
        if (IsOutboundWithinSystem == true)
        {
            var thisService = this;
            if (ServiceRelationsOutbound != null)
            {
                foreach (var connectedService in ServiceRelationsOutbound)
                {
                    if (!CanConnectToWithinSystem(connectedService))
                    {
                        if (!systemComparer.Equals(thisService.System, connectedService.System))
                        {
                            throw new Exception(
                                $"Service relation can not be setup in this way. Services should have the same System and directions (Receive or Two Way Receive -> Send or Two Way Send). Source Service {thisService.Name} has System {GetSystemNameSafe(thisService.System)} and direction {thisService.Direction} and target Service {connectedService.Name} has System {GetSystemNameSafe(connectedService.System)} and direction {connectedService.Direction}");
                        }

                        throw new Exception(
                            $"Service relation can not be setup in this way. Should have direction (Receive or Two Way Receive -> Send or Two Way Send). Source Service {thisService.Name} has direction {thisService.Direction} and target Service {connectedService.Name} has direction {connectedService.Direction}");
                    }
                }
            }
        }

        // Send service: inbound sources must be receive services of the same System, tested from
        // the source's side as in the receiving branch above.
        if (IsInboundWithinSystem == true)
        {
            var thisService = this;
            if (ServiceRelationsInbound != null)
            {
                foreach (var connectedService in ServiceRelationsInbound)
                {
                    if (!connectedService.CanConnectToWithinSystem(thisService))
                    {
                        if (!systemComparer.Equals(connectedService.System, thisService.System))
                        {
                            throw new Exception(
                                $"Service relation can not be setup in this way. Services should have the same System and directions (Receive or Two Way Receive -> Send or Two Way Send). Source Service {connectedService.Name} has System {GetSystemNameSafe(connectedService.System)} and direction {connectedService.Direction} and target Service {thisService.Name} has System {GetSystemNameSafe(thisService.System)} and direction {thisService.Direction}");
                        }

                        throw new Exception(
                            $"Service relation can not be setup in this way. Should have direction (Receive or Two Way Receive -> Send or Two Way Send). Source Service {connectedService.Name} has direction {connectedService.Direction} and target Service {thisService.Name} has direction {thisService.Direction}");
                    }
                }
            }
        }
    }

    /// <summary>
    /// Lets the error messages print a placeholder, so a relation whose System is null still
    /// produces a full message.
    /// </summary>
    private static string GetSystemNameSafe(System system)
    {
        if (system == null)
        {
            return "[NULL]";
        }

        return system.Name;
    }

    /// <summary>
    ///     Checks the permission to configure a non implicit service relation between two Services
    /// </summary>
    /// <param name="target">The target service</param>
    public bool CanConnectTo(Service target)
    {
        // Accepts the target if either rule allows it. Neither check changes state, so their order
        // does not affect the result. Example: Receive to Send in the same System fails the first
        // rule and passes the second.
        if (CanConnectToOutsideSystem(target))
        {
            return true;
        }

        if (CanConnectToWithinSystem(target))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    ///     Checks the permission to configure a non implicit service relation between two Services based on the Direction
    ///     property
    /// </summary>
    internal bool CanConnectToOutsideSystem(Service target)
    {
        // Only two pairings pass, and System is never consulted: Send to Receive and TwoWaySend to
        // TwoWayReceive. Any other pairing, such as Send to TwoWayReceive, returns false.
        if (Direction == Direction.Send && target.Direction == Direction.Receive)
        {
            return true;
        }

        if (Direction == Direction.TwoWaySend && target.Direction == Direction.TwoWayReceive)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Same-system rule. Both Systems must be equal by System_Id_Comparer, this service must be
    /// Receive or TwoWayReceive, and the target must be Send or TwoWaySend. A new comparer is
    /// created on every call.
    /// </summary>
    internal bool CanConnectToWithinSystem(Service target)
    {
        if (new System_Id_Comparer().Equals(System, target.System))
        {
            if (Direction == Direction.Receive)
            {
                if (target.Direction == Direction.Send || target.Direction == Direction.TwoWaySend)
                {
                    return true;
                }
            }

            if (Direction == Direction.TwoWayReceive)
            {
                if (target.Direction == Direction.Send || target.Direction == Direction.TwoWaySend)
                {
                    return true;
                }
            }
        }

        return false;
    }
}
