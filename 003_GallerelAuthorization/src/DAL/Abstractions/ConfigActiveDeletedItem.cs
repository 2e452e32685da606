namespace Gallerel.Authorization.DAL.Abstractions
{
    using System.ComponentModel;

    using Gallerel.Model.Config;

    /// <summary>
    /// Adds an active flag to items that can also be soft-deleted.
    /// </summary>
    public abstract class ConfigActiveDeletedItem : ConfigDeletedItem, IConfigActiveDeletedItem
    {
        /// <summary>
        /// Gets or sets whether the item is active or not.
        /// </summary>
        [DefaultValue(true)]
        public bool IsActive { get; set; } = true;
    }
}
