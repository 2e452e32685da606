/*
 * Root of the config item hierarchy. Each item reports a nullable id and its ConfigItemTypes, and
 * carries created and changed audit data plus a byte-array Timestamp.
 */
using System;
using Gallerel.Model.Config.Types;

namespace Gallerel.Model.Config.Interfaces
{
    [Serializable]
    public abstract class ConfigCreatedChangedItem : IConfigCreatedChangedItem
    {
        public abstract int? GetItemId();

        public abstract ConfigItemTypes GetConfigItemType();

        public string CreatedBy { get; set; }
        public DateTime Created { get; set; }

        public string ChangedBy { get; set; }
        public DateTime Changed { get; set; }
        public byte[] Timestamp { get; set; }
    }
}
