namespace Gallerel.Model.Config;

/// <summary>
/// Field names for event comments; each value equals its member name.
/// </summary>
public static class EventCommentNames
{
    public const string CreatedBy = "CreatedBy";
    public const string Created = "Created";
    public const string Text = "Text";
    public const string TextLatest = "TextLatest";
}
