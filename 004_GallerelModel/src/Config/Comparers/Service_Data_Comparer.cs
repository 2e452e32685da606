using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using Newtonsoft.Json;

namespace Gallerel.Model.Config.Comparers
{
    /// <summary>
    /// Compare two Service class objects for equal/not equal
    /// </summary>
    public class Service_Data_Comparer : Repository_Data_Comparer, IEqualityComparer<Service>
    {
        public Service_Data_Comparer(bool includeArtifactRenaming) : base(includeArtifactRenaming)
        {
        }

        /// <summary>
        /// The checks run in order: base data, then System by unique name, then transport contracts
        /// by full data, then inbound and outbound relations by unique name. The first mismatch
        /// returns false.
        /// </summary>
        public bool Equals(Service x, Service y)
        {
            // Compare using base class method first.
            if (base.Equals(x, y) == false)
            {
                // Each mismatch writes the failing part to Trace, which shows why two services
                // were judged different.
                Trace.WriteLine("Service - mismatch on Base");
                return false;
            }

            Standard_UniqueName_Comparer comp = new Standard_UniqueName_Comparer();
            TransportContract_Data_Comparer transportComparer = new TransportContract_Data_Comparer();

            //System
            if (comp.Equals(x.System, y.System) == false)
            {
                return false;
            }

            //TransportContracts
            int transportXnotInYCount = x.TransportContracts.Except(y.TransportContracts, transportComparer).Count();
            int transportYnotInXCount = y.TransportContracts.Except(x.TransportContracts, transportComparer).Count();

            if (transportXnotInYCount > 0 || transportYnotInXCount > 0)
            {
                Trace.WriteLine("Service - mismatch on Transport Contracts");
                return false;
            }

            //Relations

            //Inbound
            int inboundXnotInYCount = x.ServiceRelationsInbound.Except(y.ServiceRelationsInbound, comp).Count();
            int inboundYnotInXCount = y.ServiceRelationsInbound.Except(x.ServiceRelationsInbound, comp).Count();

            if (inboundXnotInYCount > 0 || inboundYnotInXCount > 0)
            {
                Trace.WriteLine("Service - mismatch on ServiceRelationsInbound");
                return false;
            }

            //Outbound
            int outboundXnotInYCount = x.ServiceRelationsOutbound.Except(y.ServiceRelationsOutbound, comp).Count();
            int outboundYnotInXCount = y.ServiceRelationsOutbound.Except(x.ServiceRelationsOutbound, comp).Count();

            if (outboundXnotInYCount > 0 || outboundYnotInXCount > 0)
            {
                Trace.WriteLine("Service - mismatch on ServiceRelationsOutbound");
                return false;
            }


            return true;
        }

        /// <summary>
        /// Create unique hashcode based on Service members
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public int GetHashCode(Service obj)
        {
            // This hash does not include System.
            if (obj != null)
            {
                int hashCode = base.GetHashCode(obj);

                // The transport contracts are hashed by unique name with the none-deleted
                // comparer, while Equals compares them by full data. Objects that Equals treats as
                // equal must hash alike.
                StandardNoneIsDeleted_UniqueName_Comparer transportComp = new StandardNoneIsDeleted_UniqueName_Comparer();

                // Tranports.
                foreach (TransportContract transportContract in obj.TransportContracts)
                {
                    hashCode = hashCode * (int)16777619 ^ transportComp.GetHashCode(transportContract);
                }

                // Relations
                Standard_UniqueName_Comparer comp = new Standard_UniqueName_Comparer();

                //inbound
                foreach (Service relation in obj.ServiceRelationsInbound)
                {
                    // Inbound and outbound relations are hashed one after another into the same
                    // running value.
                    hashCode = hashCode * (int)16777619 ^ comp.GetHashCode(relation);
                }

                //outbound
                foreach (Service relation in obj.ServiceRelationsOutbound)
                {
                    hashCode = hashCode * (int)16777619 ^ comp.GetHashCode(relation);
                }

                return hashCode;
            }

            return 0;
        }
    }
}
