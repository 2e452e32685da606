/*
 * Holds an integration with its related repository items, the system groups, repository items and
 * JsPlumb JSON strings the landscape view draws from, and custom metadata definitions per item
 * type.
 */
using System.Collections.Generic;
using Gallerel.Model.Config;

namespace Gallerel.WebClient.Models
{
    public class IntegrationLandscapeViewModel
    {
        /// <summary>
        /// Only the integration and its five item lists start non-null; the strings and custom
        /// metadata lists stay null until set.
        /// </summary>
        public IntegrationLandscapeViewModel()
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
        public string systemGroups { get; set; }
        public string repositoryItems { get; set; }
        public string JsPlumbJson { get; set; }
        public List<CustomMetaData> ContractCustomMetaDatas { get; set; }
        /// <summary>
        /// These three setters are internal, so only code in this assembly can fill them, unlike
        /// ContractCustomMetaDatas.
        /// </summary>
        public List<CustomMetaData> SystemCustomMetaDatas { get; internal set; }
        public List<CustomMetaData> IntegrationCustomMetaDatas { get; internal set; }
        public List<CustomMetaData> ServiceCustomMetaData { get; internal set; }
    }
}
