namespace Gallerel.Model.Config;

/// <summary>
/// Kinds of expression for static search fields; only ContextKey is defined.
/// </summary>
public enum StaticSearchFieldExpressionTypeId
{
    ContextKey = 1
}
