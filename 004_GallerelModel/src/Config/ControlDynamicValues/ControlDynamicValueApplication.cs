using System.Collections.Generic;

namespace Gallerel.Model.Config.ControlDynamicValues;

/// <summary>
/// Class used to add custom values to a web control. The url to the ApiController needs to have a parameter 'action' like the following ?action=anExampleForTheApiController
/// </summary>
public class ControlDynamicValueApplication : Application
{
    /// <summary>
    /// An empty constructor is needed for the Model Binder
    /// </summary>
    public ControlDynamicValueApplication()
    {
    }

    /// <summary>
    /// Copies the fields of an existing application so that the copy can carry an action and
    /// resources for a web control.
    /// </summary>
    public ControlDynamicValueApplication(Application application)
    {
        // Collections and references such as Articles and MonitorAgent are assigned, not cloned,
        // so the copy shares them with the source.
        this.ApplicationId = application.ApplicationId;
        this.Name = application.Name;
        this.ArtifactRenaming = application.ArtifactRenaming;
        this.Description = application.Description;
        this.WebSite = application.WebSite;
        this.IsDeleted = application.IsDeleted;
        this.CreatedBy = application.CreatedBy;
        this.Created = application.Created;
        this.ChangedBy = application.ChangedBy;
        this.Changed = application.Changed;
        this.Articles = application.Articles;
        this.MonitorAgent = application.MonitorAgent;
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
