namespace Gallerel.Model.Generic
{
    /// <summary>
    /// The version of the API that requests are written for (the one SwaggerConfig documents).
    /// </summary>
    public static class Versioning
    {
        public const string ApiVersion = "v1";
    }
}
