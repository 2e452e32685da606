namespace Gallerel.Model.Api.v1_0;

/// <summary>
/// The outcome of an action as a reply's item reports it (the spellings callers use).
/// </summary>
public enum ActionStatus
{
    OK,
    Ok,
    Success,
    Successful,
    Completed,
    CREATED,
    Updated,
    Queued,
    Delete,
    Deleted,
    Restore,
    Restored,
    NothingExecuted,
    Fail,
    Failed
}
