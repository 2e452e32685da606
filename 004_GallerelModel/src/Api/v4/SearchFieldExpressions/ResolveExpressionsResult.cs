namespace Gallerel.Model.Api.v4.SearchFieldExpressions;

/// <summary>
/// The distinct values one expression resolved to.
/// </summary>
public class ResolveExpressionsResult
{
    public string Expression { get; set; }

    public int NumberOfValues { get; set; }

    public HashSet<string> Values { get; set; }
}
