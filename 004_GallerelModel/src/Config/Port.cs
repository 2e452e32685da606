/*
 * Serializable record for a named binary payload with its version, source customer and
 * environment, size, processing and deletion flags, and audit stamps.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace Gallerel.Model.Config
{
    [Serializable]
    public class Port
    {
        public int? PortId { get; set; }

        [Required]
        public string Name { get; set; }

        public string Description { get; set; }

        public byte[] Data { get; set; }

        public string Version { get; set; }

        public string SourceCustomer { get; set; }

        public string SourceEnvironment { get; set; }

        /// <summary>
        /// DefaultValue only records a default for serializers and designers; it assigns nothing.
        /// </summary>
        [DefaultValue(null)]
        public int? Size { get; set; }

        [DefaultValue(false)]
        public bool IsProcessed { get; set; }

        [DefaultValue(false)]
        public bool IsDeleted { get; set; }

        public string CreatedBy { get; set; }
        public DateTime Created { get; set; }
        public string ChangedBy { get; set; }
        public DateTime Changed { get; set; }
    }
}
