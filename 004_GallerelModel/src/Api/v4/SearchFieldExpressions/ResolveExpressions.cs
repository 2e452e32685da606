namespace Gallerel.Model.Api.v4.SearchFieldExpressions;

/// <summary>
/// Expressions to resolve against a message and its context (for context expressions, the selected
/// context key).
/// </summary>
public class ResolveExpressions
{
    public int SearchFieldExpressionTypeId { get; set; }

    public List<string> Expressions { get; set; }

    public string Message { get; set; }

    public string ContextKeySelected { get; set; }

    public Dictionary<string, object> Context { get; set; }
}
