namespace Gallerel.Model.Config;

/// <summary>
/// Bit flags; All is 3, log view plus monitor view.
/// </summary>
[Flags]
public enum DisplayFieldViewType
{
    None = 0,
    LogView = 1,
    MonitorView = 2,
    All = LogView | MonitorView
}
