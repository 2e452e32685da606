namespace Gallerel.Model.Config.ControlDynamicValues;

/// <summary>
/// Class used to add custom values to a web control. The url to the ApiController needs to have a parameter 'action' like the following ?action=anExampleForTheApiController
/// </summary>
public class ControlDynamicValueResource : Resource
{
    /// <summary>
    /// An empty constructor is needed for the Model Binder
    /// </summary>
    public ControlDynamicValueResource()
    {
    }

    /// <summary>
    /// Copies the fields of an existing resource so that the copy can carry an action for a web
    /// control.
    /// </summary>
    public ControlDynamicValueResource(Resource resource)
    {
        // AutoHealings, Articles, MonitorAgent, Category and Application are assigned, not cloned,
        // so the copy shares these objects with the source resource.
        this.ResourceId = resource.ResourceId;
        this.Name = resource.Name;
        this.ArtifactRenaming = resource.ArtifactRenaming;
        this.Description = resource.Description;
        this.ErrorCode = resource.ErrorCode;
        this.StatusCode = resource.StatusCode;
        this.LogText = resource.LogText;
        this.WebSite = resource.WebSite;
        this.IsDeleted = resource.IsDeleted;
        this.ExpectedOkStatusCode = resource.ExpectedOkStatusCode;
        this.ExpectedWarningStatusCode = resource.ExpectedWarningStatusCode;
        this.ExpectedErrorStatusCode = resource.ExpectedErrorStatusCode;
        this.ExpectedUnavailableStatusCode = resource.ExpectedUnavailableStatusCode;
        this.CreatedBy = resource.CreatedBy;
        this.Created = resource.Created;
        this.ChangedBy = resource.ChangedBy;
        this.Changed = resource.Changed;
        this.AutoHealings = resource.AutoHealings;
        this.ArticleCount = resource.ArticleCount;
        this.Articles = resource.Articles;
        this.MonitorAgent = resource.MonitorAgent;
        this.Category = resource.Category;
        this.Application = resource.Application;
    }
    
    /// <summary>
    /// Value of the 'action' query parameter sent to the ApiController.
    /// </summary>
    public string Action  { get; set; }
}
