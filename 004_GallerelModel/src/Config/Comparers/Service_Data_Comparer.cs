/*
 * Decides whether two Service objects carry the same configuration, and gives a hash for set
 * operations over services. Equals runs in a fixed order and stops at the first mismatch: the
 * inherited repository data, then the linked System by unique name, then transport contracts under
 * their full data comparer, then inbound and outbound service relations by unique name. It writes
 * a Trace line for most mismatches. GetHashCode mixes the inherited hash with one order-free hash
 * for each of the three collections.
 */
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

        public bool Equals(Service x, Service y)
        {
            // Compare using base class method first.
            if (base.Equals(x, y) == false)
            {
                Trace.WriteLine("Service - mismatch on Base");
                return false;
            }

            // One unique-name comparer serves both the System check and the two relation lists.
            Standard_UniqueName_Comparer comp = new Standard_UniqueName_Comparer();
            TransportContract_Data_Comparer transportComparer = new TransportContract_Data_Comparer();

            //System
            if (comp.Equals(x.System, y.System) == false)
            {
                // A System mismatch returns without writing a Trace line, unlike the other checks.
                return false;
            }

            //TransportContracts
            int transportXnotInYCount = x.TransportContracts.Except(y.TransportContracts, transportComparer).Count();
            // Counting both directions catches an extra contract on either side; duplicates inside
            // one list are ignored by Except.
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
            if (obj != null)
            {
                int hashCode = base.GetHashCode(obj);

                // The transport contract hash comes from
                // StandardNoneIsDeleted_UniqueName_Comparer, a different comparer from the
                // TransportContract_Data_Comparer that Equals uses for the same list.
                StandardNoneIsDeleted_UniqueName_Comparer transportComp = new StandardNoneIsDeleted_UniqueName_Comparer();

                // Tranports.
                int transportHash = 0;
                // Distinct runs on the hash values, so two contracts with the same hash are XORed
                // in once; without it a pair would cancel out, since h ^ h is 0.
                foreach (int contractHash in obj.TransportContracts.Select(t => transportComp.GetHashCode(t)).Distinct())
                {
                    transportHash ^= contractHash;
                }
                hashCode = hashCode * 16777619 ^ transportHash;

                // Relations
                Standard_UniqueName_Comparer comp = new Standard_UniqueName_Comparer();

                // Inbound and outbound relations are each hashed as a set, then mixed one after
                // another into the same running value.
                //inbound
                int inboundHash = 0;
                foreach (int relationHash in obj.ServiceRelationsInbound.Select(r => comp.GetHashCode(r)).Distinct())
                {
                    inboundHash ^= relationHash;
                }
                // Multiplying before each XOR makes the result depend on which collection a set
                // sits in, so the same relation set inbound or outbound usually gives a different
                // hash.
                hashCode = hashCode * 16777619 ^ inboundHash;

                //outbound
                int outboundHash = 0;
                foreach (int relationHash in obj.ServiceRelationsOutbound.Select(r => comp.GetHashCode(r)).Distinct())
                {
                    outboundHash ^= relationHash;
                }
                hashCode = hashCode * 16777619 ^ outboundHash;

                return hashCode;
            }

            return 0;
        }
    }
}
