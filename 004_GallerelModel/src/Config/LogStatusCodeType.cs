namespace Gallerel.Model.Config;

/// <summary>
/// Log severity, rising from None at 0 to Error at 4 (Unknown below them all).
/// </summary>
public enum LogStatusCodeType
{
    Unknown = -1,
    None = 0,
    Information = 1,
    Success = 2,
    Warning = 3,
    Error = 4,
    NotAllowed = 5,
    ReIndexing = 6,
    ExternalError = 7
}
