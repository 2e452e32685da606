/*
 * Web API CORS factory that returns the same ImCorsPolicyProvider for every request.
 */
using System.Net.Http;
using System.Web.Cors;
using System.Web.Http.Cors;

namespace Gallerel.WebApi.Extensions
{
    public class ImCorsPolicyFactory : ICorsPolicyProviderFactory
    {
        /// <summary>
        /// Built once per factory and shared by all requests.
        /// </summary>
        ICorsPolicyProvider _provider = new ImCorsPolicyProvider();

        public ICorsPolicyProvider GetCorsPolicyProvider(HttpRequestMessage request)
        {
            return _provider;
        }
    }
}
