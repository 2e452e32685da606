/*
 * Describes a log agent as a configuration item. It reports its nullable LogAgentId as the item id
 * and LogAgent as its item type, and it links a category, its status codes and a BizTalkLogAgent
 * record.
 */
using Gallerel.Model.Config.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Gallerel.Model.Config.Types;

namespace Gallerel.Model.Config
{
    [global::System.Serializable()]
    public class LogAgent : StandardItem
    {
        public int? LogAgentId { get; set; }

        /// <summary>
        /// Data-annotation validation limits this to 256 characters, and the Display name is the
        /// label shown for it.
        /// </summary>
        [global::System.ComponentModel.DataAnnotations.Display(Name = "Artifact Renaming")]
        [global::System.ComponentModel.DataAnnotations.StringLength(256)]
        public string ArtifactRenaming { get; set; }
 
        public long LogAgentValueId { get; set; }

        public LogAgentCategory LogAgentCategory { get; set; }

        public List<LogStatusCode> LogStatusCodes { get; set; }
        public BizTalkLogAgent BizTalkLogAgent { get; set; }

        public override int? GetItemId()
        {
            return this.LogAgentId;
        }

        public override ConfigItemTypes GetConfigItemType()
        {
            return ConfigItemTypes.LogAgent;
        }
    }
}
