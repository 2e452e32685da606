/*
 * Gathers one integration with its services, contracts, systems, endpoints and message types.
 */
using System.Collections.Generic;
using Gallerel.Model.Config;

namespace Gallerel.WebClient.Models
{
    public class FullIntegrationViewModel
    {
        /// <summary>
        /// The integration and every list start non-null and empty, so a view can enumerate them
        /// before anything is filled in.
        /// </summary>
        public FullIntegrationViewModel()
        {
            this.Integration = new Integration();
            this.Services = new List<Service>();
            this.Contracts = new List<Contract>();
            this.Systems = new List<Gallerel.Model.Config.System>();
            this.EndPoints = new List<EndPoint>();
            this.MessageTypes = new List<MessageType>();
        }

        public Integration Integration { get; set; }
        public List<Service> Services { get; set; }
        public List<Contract> Contracts { get; set; }
        public List<Gallerel.Model.Config.System> Systems { get; set; }
        public List<EndPoint> EndPoints { get; set; }
        public List<MessageType> MessageTypes { get; set; }
    }
}
