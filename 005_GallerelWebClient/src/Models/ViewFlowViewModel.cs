/*
 * Gathers integrations, services, contracts, systems, endpoints and message types with a list of
 * flow events, plus connections as a string and landscape positions.
 */
using System.Collections.Generic;
using Gallerel.Model.Api.v4.FlowEventDetails;
using Gallerel.Model.Config;

namespace Gallerel.WebClient.Models
{
    public class ViewFlowViewModel
    {
        /// <summary>
        /// All item lists and Events start empty and non-null; connections and positions stay null
        /// until set.
        /// </summary>
        public ViewFlowViewModel()
        {
            this.Integrations = new List<Integration>();
            this.Services = new List<Service>();
            this.Contracts = new List<Contract>();
            this.Systems = new List<Gallerel.Model.Config.System>();
            this.EndPoints = new List<EndPoint>();
            this.MessageTypes = new List<MessageType>();
            this.Events = new List<FlowEventDetailsEvent>();
        }

        public List<Integration> Integrations { get; set; }
        public List<Service> Services { get; set; }
        public List<Contract> Contracts { get; set; }
        public List<Gallerel.Model.Config.System> Systems { get; set; }
        public List<EndPoint> EndPoints { get; set; }
        public List<MessageType> MessageTypes { get; set; }

        public List<FlowEventDetailsEvent> Events { get; set; }
        public string connections { get; set; }
        public List<IntegrationLandscapePosition> positions { get; set; }
    }
}
