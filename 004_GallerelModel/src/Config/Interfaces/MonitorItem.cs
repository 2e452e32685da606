/*
 * Base for monitored items: a required Name of up to 256 characters, a description, a web site and
 * an artifact renaming template. GetItemId maps the exact runtime type to the id property of
 * Resource, Category, Application or MonitorAgent, and throws NotImplementedException for any
 * other type.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Gallerel.Model.Config.Interfaces;

public abstract class MonitorItem : ConfigDeletedItem, IMonitorItem
{
    [Required]
    [StringLength(256)]
    public virtual string Name { get; set; }

    /// <example>
    ///     "A long description here from user input."
    /// </example>
    public string Description { get; set; }

    [Display(Name = "Web Site")]
    [StringLength(1024)]
    public string WebSite { get; set; }

    /// <example>
    ///     Use {0} to insert the artifact name. Use {1} to insert the artifact system name. See Config docs.
    /// </example>
    [Display(Name = "Artifact Renaming")]
    [StringLength(255)]
    public string ArtifactRenaming { get; set; }

    /// <summary>
    /// Compares exact types, so a class derived from Resource that is not in the list throws
    /// instead of returning ResourceId. The listed ControlDynamicValue and LiveResource types are
    /// cast to the base class whose id they report.
    /// </summary>
    public override int? GetItemId()
    {
        var itemType = GetType();

        if (itemType == typeof(Resource) || itemType == typeof(ResourceExcluded) ||
            itemType == typeof(Api.v4.LiveMonitor.LiveResource) ||
            itemType == typeof(Config.ControlDynamicValues.ControlDynamicValueResource))
        {
            return ((Resource)this).ResourceId;
        }

        if (itemType == typeof(Category) ||
            itemType == typeof(Config.ControlDynamicValues.ControlDynamicValueCategory))
        {
            return ((Category)this).CategoryId;
        }

        if (itemType == typeof(Application) ||
            itemType == typeof(Config.ControlDynamicValues.ControlDynamicValueApplication))
        {
            return ((Application)this).ApplicationId;
        }

        if (itemType == typeof(MonitorAgent))
        {
            return ((MonitorAgent)this).MonitorAgentId;
        }


        throw new NotImplementedException(
            $"Could not find any implementation for monitor type ({this.GetType()})!! In public abstract class VALRITO.Libraries.Model.Config.Interfaces.MonitorItem");
    }
}
