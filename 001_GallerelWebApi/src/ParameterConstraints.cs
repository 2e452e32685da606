namespace Gallerel.WebApi
{
    /// <summary>
    /// Route templates of parameters with their constraints.
    /// </summary>
    internal static class ParameterConstraints
    {
        internal const string id = "{id:int}";
    }
}
