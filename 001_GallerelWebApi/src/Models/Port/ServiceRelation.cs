/*
 * Groups a service with the services linked to it inbound and outbound. Update finds the first
 * entry whose Service name matches newService by Strings.Compare, or creates and appends one if
 * none matches. It then adds service to that entry's Inbound or Outbound list.
 */
using Gallerel.Model.Config;
using System.Collections.Generic;
using System.Linq;
using IBSS.Libraries.Common.Generic;
using Gallerel.Model.Config.Interfaces;

namespace Gallerel.WebApi.Models.Port
{
    /// <summary>
	/// Services and their relations
	/// </summary>
    internal class ServiceRelation
    {
        public ServiceRelation(Service newService)
        {
            Service = newService;

            Inbound = new List<Service>();
            Outbound = new List<Service>();
        }

        public Service Service { get; set; }
        public List<Service> Inbound { get; set; }
        public List<Service> Outbound { get; set; }

        /// <summary>
        /// Duplicates are not filtered. For example, updating with A and B inbound, then A and C
        /// outbound, leaves one A entry with Inbound [B] and Outbound [C].
        /// </summary>
        internal static void Update(List<ServiceRelation> serviceRelationsToUpdate, Service newService, Service service, bool isInbound)
        {
            ServiceRelation serviceRelation = serviceRelationsToUpdate.FirstOrDefault(sr =>
                Strings.Compare(sr.Service.Name, newService.Name));

            if (serviceRelation == null)
            {
                serviceRelation = new ServiceRelation(newService);
                serviceRelationsToUpdate.Add(serviceRelation);
            }

            if (isInbound)
            {
                serviceRelation.Inbound.Add(service);
            }
            else
            {
                serviceRelation.Outbound.Add(service);
            }
        }
    }
}
