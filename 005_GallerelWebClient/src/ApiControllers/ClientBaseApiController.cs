namespace Gallerel.WebClient.ApiControllers
{
    /// <summary>
    /// Base of the API controllers of the client's own (they hold no calls of their own yet).
    /// </summary>
    public abstract class ClientBaseApiController : BaseApiController
    {
    }
}
