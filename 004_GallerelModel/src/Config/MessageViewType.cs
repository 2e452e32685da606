namespace Gallerel.Model.Config;

/// <summary>
/// LogView and DefaultView are both 0, ErrorView is 1, and MonitorView is 2.
/// </summary>
[Serializable]
public enum MessageViewType
{
    LogView = DefaultView,
    ErrorView,
    MonitorView,
    DefaultView = 0
}
