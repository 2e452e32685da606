namespace Gallerel.Model.Api.v4.SearchFieldExpressions;

/// <summary>
/// The values an expression found in the test message.
/// </summary>
public class ExpressionTestResult
{
    public string Expression { get; set; }

    public List<string> Values { get; set; }
}
