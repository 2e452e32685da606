/*
 * Extends Resource with live data for the API: counts per dynamic value, current dynamic values,
 * and loosely typed actions and metrics. The copying constructor lifts a Resource's properties one
 * by one into a new LiveResource, and the caller then fills the four live lists.
 */
using Gallerel.Model.Config;

namespace Gallerel.Model.Api.v4.LiveMonitor;

public class LiveResource : Resource
{
    public LiveResource()
    {
    }

    /// <summary>
    /// Copies each listed property from resource, so a null resource throws at the first read. The
    /// four live lists are left null by both constructors.
    /// </summary>
    public LiveResource(Resource resource)
    {
        ResourceId = resource.ResourceId;
        Name = resource.Name;
        ArtifactRenaming = resource.ArtifactRenaming;
        Description = resource.Description;
        ErrorCode = resource.ErrorCode;
        StatusCode = resource.StatusCode;
        LogText = resource.LogText;
        WebSite = resource.WebSite;
        IsDeleted = resource.IsDeleted;
        ExpectedOkStatusCode = resource.ExpectedOkStatusCode;
        ExpectedWarningStatusCode = resource.ExpectedWarningStatusCode;
        ExpectedErrorStatusCode = resource.ExpectedErrorStatusCode;
        ExpectedUnavailableStatusCode = resource.ExpectedUnavailableStatusCode;
        CreatedBy = resource.CreatedBy;
        Created = resource.Created;
        ChangedBy = resource.ChangedBy;
        Changed = resource.Changed;
        AutoHealings = resource.AutoHealings;
        ArticleCount = resource.ArticleCount;
        Articles = resource.Articles;
        MonitorAgent = resource.MonitorAgent;
        Category = resource.Category;
        Application = resource.Application;
    }

    /// <summary>
    /// Entries here and in DynamicValues share ResourceDynamicValueId as their key.
    /// </summary>
    public List<LiveDynamicValuesCount> DynamicValuesCount { get; set; }

    public List<LiveDynamicValue> DynamicValues { get; set; }

    /// <summary>
    /// Typed as dynamic, so members are resolved at run time and a wrong member name fails only
    /// when it is used.
    /// </summary>
    public List<dynamic> Actions { get; set; }
    public List<dynamic> Metrics { get; set; }
}
