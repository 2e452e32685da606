using System.ComponentModel.DataAnnotations;

namespace Gallerel.Model.Config.Interfaces;

/// <summary>
/// A base object for all Standard configuration elements.
/// </summary>
/// <remarks>
/// The following elements are specific for most means, but not limited to Monitor configuration elements.
/// <list type="bullet">
/// <item>Name</item>
/// <item>Description</item>
/// <item>WebSite</item>
/// <item>IsDeleted</item>
/// </list>
/// </remarks>
public abstract class StandardItem : ConfigActiveDeletedItem, IStandardItem
{
    /// <summary>
    /// Gets or sets name of the object.
    /// </summary>
    /// <value>
    /// The name.
    /// </value>
    [Required]
    [StringLength(256)]
    public virtual string Name { get; set; }

    /// <summary>
    /// Gets or sets the description.
    /// </summary>
    /// <value>
    /// The description.
    /// </value>
    public string Description { get; set; }

    /// <summary>
    /// Gets or sets the web site.
    /// </summary>
    /// <value>
    /// The web site.
    /// </value>
    [Display(Name = "Web Site")]
    [StringLength(1024)]
    public string WebSite { get; set; }
}
