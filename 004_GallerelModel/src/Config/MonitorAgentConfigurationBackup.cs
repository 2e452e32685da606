/*
 * Stores one configuration backup of a monitor agent as a configuration item: the raw
 * configuration bytes, with a hash and a size kept beside them and a link back to the agent,
 * reporting its own id and item type.
 */
using Gallerel.Model.Config.Interfaces;
using System;
using System.ComponentModel.DataAnnotations;
using Gallerel.Model.Config.Types;

namespace Gallerel.Model.Config
{
    [global::System.Serializable()]
    public class MonitorAgentConfigurationBackup : ConfigCreatedChangedItem

    {
        public int? MonitorAgentConfigurationBackupId { get; set; }

        public byte[] Configuration { get; set; }
        public string Hash { get; set; }
        public Int64 Size { get; set; }
        
        public MonitorAgent MonitorAgent { get; set; }

        public override int? GetItemId()
        {
            return this.MonitorAgentConfigurationBackupId;
        }

        public override ConfigItemTypes GetConfigItemType()
        {
            return ConfigItemTypes.MonitorAgentConfigurationBackup;
        }
    }
}
