/*
 * Adds IsActive on top of the deletion flag and audit data.
 */
using System.ComponentModel;

namespace Gallerel.Model.Config.Interfaces
{
    public abstract class ConfigActiveDeletedItem : ConfigDeletedItem, IConfigActiveDeletedItem
    {
        /// <summary>
        /// DefaultValue only describes the default to tools and serializers and never sets the
        /// property. IsActive therefore starts false unless a constructor sets it, as Service,
        /// System, Stylesheet and User do.
        /// </summary>
        [DefaultValue(true)]
        public bool IsActive { get; set; }
    }
}
