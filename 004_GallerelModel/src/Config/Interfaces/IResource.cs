namespace Gallerel.Model.Config.Interfaces;

/// <summary>
/// A monitor resource with category, application, agent, auto-healings, current status and error
/// code, and four optional expected status codes.
/// </summary>
public interface IResource : IMonitorItem
{
    Application Application { get; set; }
    List<AutoHealing> AutoHealings { get; set; }

    Category Category { get; set; }

    int ErrorCode { get; set; }

    MonitorStatusCode? ExpectedErrorStatusCode { get; set; }

    MonitorStatusCode? ExpectedOkStatusCode { get; set; }

    /// <summary>
    /// Read-only, like UsingAutoHealing and UsingExpectedState, so implementers compute these
    /// values.
    /// </summary>
    MonitorStatusCode ExpectedStatusCode { get; }
    MonitorStatusCode? ExpectedUnavailableStatusCode { get; set; }
    MonitorStatusCode? ExpectedWarningStatusCode { get; set; }

    string LogText { get; set; }
    int? ResourceId { get; set; }
    MonitorAgent MonitorAgent { get; set; }
    int Status { get; set; }

    MonitorStatusCode StatusCode { get; set; }

    bool UsingAutoHealing { get; }

    bool UsingExpectedState { get; }
}
