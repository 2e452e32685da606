namespace Gallerel.WebApi.Areas.HelpPage
{
    /// <summary>
    /// Indicates whether the sample is used for request or response
    /// </summary>
    public enum SampleDirection
    {
        /// <summary>
        /// Request
        /// </summary>
        Request,

        /// <summary>
        /// Response
        /// </summary>
        Response
    }
}
