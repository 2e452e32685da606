namespace Gallerel.Model.Log;

/// <summary>
/// A comment on an event.
/// </summary>
[Serializable]
public class Comment
{
    public int CommentId { get; set; }
    public Guid EventId { get; set; }
    public string Text { get; set; }
    public string CreatedBy { get; set; }
    public DateTime? Created { get; set; }
}
