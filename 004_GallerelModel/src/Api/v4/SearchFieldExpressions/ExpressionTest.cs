namespace Gallerel.Model.Api.v4.SearchFieldExpressions;

/// <summary>
/// An expression of a search field expression type to try on a message.
/// </summary>
public class ExpressionTest
{
    public int SearchFieldExpressionTypeId { get; set; }

    public string Expression { get; set; }

    public string Message { get; set; }
}
