/*
 * Client for another instance's web API: it opens a connection manager on the given base URI with
 * default credentials and fetches that instance's Settings from its api/settings endpoint.
 */
using IBSS.Libraries.Api;
using IBSS.Libraries.Common.Generic;
using Gallerel.Model.Api.v5;

namespace Gallerel.WebApi.Extensions
{
    public class ExternalInstanceApiHandler : IExternalInstanceInterface
    {
        private static readonly log4net.ILog _log = log4net.LogManager.GetLogger("Gallerel Web API - External Instance");

        private string webApiBaseAddress;

        private ApiConnectionManager apiConnectionManager;

        /// <summary>
        /// The connection is created with the given URI and a fixed "test" argument, then wrapped
        /// in the manager; the manager sends the process's default credentials.
        /// </summary>
        public ExternalInstanceApiHandler(string externalInstanceUri)
        {
            var tempApiConnection = new ApiConnection(externalInstanceUri, "test");
            this.apiConnectionManager = new ApiConnectionManager(tempApiConnection);
            this.apiConnectionManager.UseDefaultCredentials = true;
            // Stored with a trailing slash appended when missing, so relative paths can be joined
            // to it.
            this.webApiBaseAddress = Strings.AddEndingSlashIfNotExistsUri(externalInstanceUri);
        }

        /// <summary>
        /// Performs a GetObject call on the relative path "api/settings", deserializing the
        /// response into Settings.
        /// </summary>
        public Settings GetSettings()
        {
            return this.apiConnectionManager.GetObject<Settings>("api/settings", null, false);           
        }
    }
}
