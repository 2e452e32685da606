using Gallerel.Model.Config.ControlDynamicValues;
using Gallerel.Model.Config.Interfaces;
using Gallerel.Model.Config.Types;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Gallerel.Model.Config
{
    /// <summary>
    /// ResourceDynamicValues are used to configure Resource's Control (o.e. Tiles) with dynamically fetched values. I.e. A subset of 
    /// monitored artefacts sharing the same filter based on conditions.
    /// </summary>
    /// <seealso cref="Gallerel.Model.Config.Interfaces.ConfigActiveDeletedItem" />
    [Serializable]
    public class ResourceDynamicValue : ConfigActiveDeletedItem
    {
        /// <summary>
        /// Null until the dynamic value is saved.
        /// </summary>
        public int? ResourceDynamicValueId { get; set; }

        [Required]
        public string Name { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// The Resources, Categories and Applications lists together define which monitored items
        /// the value selects.
        /// </summary>
        public List<ControlDynamicValueResource> Resources { get; set; }

        public List<ControlDynamicValueCategory> Categories { get; set; }

        public List<ControlDynamicValueApplication> Applications { get; set; }

        public override int? GetItemId()
        {
            return ResourceDynamicValueId;
        }

        public override ConfigItemTypes GetConfigItemType() =>
            ConfigItemTypes.ResourceDynamicValue;
    }
}
