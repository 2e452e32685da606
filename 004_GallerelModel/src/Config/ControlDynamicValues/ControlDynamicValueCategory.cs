using System.Collections.Generic;

namespace Gallerel.Model.Config.ControlDynamicValues;

/// <summary>
/// Class used to add custom values to a web control. The url to the ApiController needs to have a parameter 'action' like the following ?action=anExampleForTheApiController
/// </summary>
public class ControlDynamicValueCategory : Category
{
    /// <summary>
    /// An empty constructor is needed for the Model Binder
    /// </summary>
    public ControlDynamicValueCategory()
    {
    }

    /// <summary>
    /// Copies the fields of an existing category so that the copy can carry an action and resources
    /// for a web control.
    /// </summary>
    public ControlDynamicValueCategory(Category category)
    {
        // Articles and MonitorAgent are assigned, not cloned, so changes through either object
        // show in both.
        this.CategoryId = category.CategoryId;
        this.Name = category.Name;
        this.ArtifactRenaming = category.ArtifactRenaming;
        this.Description = category.Description;
        this.WebSite = category.WebSite;
        this.IsDeleted = category.IsDeleted;
        this.CreatedBy = category.CreatedBy;
        this.Created = category.Created;
        this.ChangedBy = category.ChangedBy;
        this.Changed = category.Changed;
        this.Articles = category.Articles;
        this.MonitorAgent = category.MonitorAgent;
    }
    
    /// <summary>
    /// Value of the 'action' query parameter sent to the ApiController.
    /// </summary>
    public string Action { get; set; }
    
    /// <summary>
    /// Not filled by the copying constructor, so it stays null until set.
    /// </summary>
    public List<Resource> Resources { get; set; }


}
