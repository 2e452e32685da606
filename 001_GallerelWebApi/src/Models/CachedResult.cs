using System.Collections.Generic;
using System.Net.Http;
using Gallerel.WebApi.ApiControllers;
using IBSS.Libraries.Models.Generic.Api.Collection_Json;

namespace Gallerel.WebApi.Models
{
    /// <summary>
    /// A collection kept in the cache, answered again for each request that finds it there.
    /// </summary>
    public class CachedResult
    {
        public Collection Collection { get; set; }

        /// <summary>
        /// Headers sent with the collection (e.g. the unfiltered number of items).
        /// </summary>
        public Dictionary<string, string> Headers { get; set; }

        /// <summary>
        /// The cached collection as the controller's reply (200 with its ETag).
        /// </summary>
        public HttpResponseMessage Response(BaseApiController controller)
        {
            return controller.Response_Ok_WithEtag(Collection, Headers);
        }
    }
}
