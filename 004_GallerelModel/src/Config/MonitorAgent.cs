/*
 * Describes a monitor agent: its connection and retry settings, liveness, service address, polling
 * interval, host details and capabilities, and the linked applications, categories, resources and
 * configuration backups. ConnectionType is not stored; it is derived from the authentication flag
 * and the key text.
 */
using Gallerel.Model.Config.Interfaces;
using System;
using System.Collections.Generic;
using Gallerel.Model.Config.Types;

namespace Gallerel.Model.Config
{
    [Serializable()]
    public class MonitorAgent : MonitorItem
    {
        public Nullable<int> MonitorAgentId { get; set; }

        /// <summary>
        /// Returns ServiceBusRelay only when authentication is enabled and AuthenticationKey
        /// contains "AuthenticationKey", ignoring case in the current culture; otherwise it returns
        /// Default. The key is read only when the flag is set, so a null key with the flag on
        /// throws NullReferenceException. For example, enabled with "myauthenticationkey=x" gives
        /// ServiceBusRelay, and enabled with "abc" gives Default.
        /// </summary>
        public ConnectionType ConnectionType
        {
            get
            {
                if (this.AuthenticationEnabled && this.AuthenticationKey.IndexOf("AuthenticationKey", StringComparison.CurrentCultureIgnoreCase) >= 0)
                {
                    return ConnectionType.ServiceBusRelay;
                }
                else
                {
                    return ConnectionType.Default;
                }
            }
        }

        public bool AuthenticationEnabled { get; set; }
        public string AuthenticationKey { get; set; }

        public Nullable<int> Timeout { get; set; }
        public Nullable<int> RetryCount { get; set; }
        public Nullable<int> RetryInterval { get; set; }

        public bool IsAlive { get; set; }
        public DateTime LastPing { get; set; }

        public string ServiceURL { get; set; }
        public int PollingInterval { get; set; }

        public string Server { get; set; }
        public string Environment { get; set; }

        public string Version { get; set; }

        public string AgentType { get; set; }
        public bool IsSupportingMetrics { get; set; }
        public bool IsSupportingDynamicValues { get; set; }

        public string LogText { get; set; }

        public List<Application> Applications { get; set; }
        public List<Category> Categories { get; set; }
        public List<Resource> Resources { get; set; }
        public List<MonitorAgentConfigurationBackup> ConfigurationBackups { get; set; }
        public override ConfigItemTypes GetConfigItemType()
        {
            return ConfigItemTypes.MonitorAgent;
        }
    }
}
