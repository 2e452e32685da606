/*
 * CORS provider, usable as an attribute on classes or methods, that returns one fixed policy
 * allowing any origin, method and header without credentials.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Cors;
using System.Web.Http.Cors;

namespace Gallerel.WebApi.Extensions
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false)]
    public class ImCorsPolicyProvider : Attribute, ICorsPolicyProvider
    {
        private CorsPolicy _policy;

        public ImCorsPolicyProvider()
        {
            // Built once in the constructor; both overloads return this same instance, whatever
            // the request is.
            this._policy = new CorsPolicy
            {
                AllowAnyMethod = true,
                AllowAnyHeader = true,
                SupportsCredentials = false,
                AllowAnyOrigin = true
            };
        }

        public Task<CorsPolicy> GetCorsPolicyAsync(HttpRequestMessage request)
        {
            return Task.FromResult(_policy);
        }

        /// <summary>
        /// The overload with a token ignores it and completes synchronously, like the one above.
        /// </summary>
        public Task<System.Web.Cors.CorsPolicy> GetCorsPolicyAsync(HttpRequestMessage request, CancellationToken t)
        {
            return Task.FromResult(_policy);
        }

    }
}
