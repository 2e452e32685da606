/*
 * Describes a message encoding as a configuration item, identified by a plugin GUID and carrying a
 * name, description, web site and version; it reports MessageEncodingId and the MessageEncoding
 * item type.
 */
using Gallerel.Model.Config.Interfaces;
using System;
using System.ComponentModel.DataAnnotations;
using Gallerel.Model.Config.Types;

namespace Gallerel.Model.Config
{
    [global::System.Serializable()]
    public class MessageEncoding : ConfigActiveDeletedItem
    {
        public int? MessageEncodingId { get; set; }

        /// <summary>
        /// Because this is nullable, an unset GUID is null and fails [Required] validation.
        /// </summary>
        [Required()]
        public Guid? PluginGUID { get; set; }

        /// <summary>
        /// Name is required and capped at 256 characters; WebSite below is capped at 1024.
        /// </summary>
        [Required()]
        [global::System.ComponentModel.DataAnnotations.StringLength(256)]
        public string Name { get; set; }

        public string Description { get; set; }

        [global::System.ComponentModel.DataAnnotations.Display(Name = "Web Site")]
        [global::System.ComponentModel.DataAnnotations.StringLength(1024)]
        public string WebSite { get; set; }

        public string Version { get; set; }

        public override int? GetItemId()
        {
            return this.MessageEncodingId;
        }

        public override ConfigItemTypes GetConfigItemType()
        {
            return ConfigItemTypes.MessageEncoding;
        }
    }
}
