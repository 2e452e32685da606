/*
 * Takes a JSON array of parcel items posted by an administrator and turns it into the model type
 * that matches the route's parcel type. It then passes the list to the ExportHelper method for
 * that type and returns the result as a multi-item collection. Types without a case get the array
 * back unchanged. Any failure, including JSON that does not fit the chosen type, ends in the
 * exception response, whose message names the type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using Gallerel.Model.Config;
using Gallerel.Model.Parcels.Types;
using Gallerel.WebApi.Attributes;
using Gallerel.WebApi.Extensions;
using Gallerel.WebApi.Helper;
using Newtonsoft.Json.Linq;

namespace Gallerel.WebApi.ApiControllers
{
    /// <summary>
    /// Exports items of one parcel type to import elsewhere: the items as their own routes give them,
    /// complemented by ExportHelper (files as base64, table layouts, article contents, relations
    /// cleared) after ExportExtension fills their missing lists.
    /// </summary>
    [RoutePrefix("api/Export")]
    [GallerelAuthorization(ProtectionLevels.Administrator)]
    public class ExportController : BaseApiController
    {
        /// <summary>
        /// The items (a JSON list) complemented for export; users and roles go as they are.
        /// </summary>
        [Route("{type}")]
        [HttpPost]
        public HttpResponseMessage Post(ParcelType type, [FromBody] JArray items)
        {
            try
            {
                // A missing body leaves items null, and it is refused with 400 before any helper
                // is made.
                if (items == null)
                    return Response_BadRequest("400", "Bad Request", "The items to export are missing");

                var helper = new ExportHelper();
                // This is a non-generic IEnumerable because the branches yield lists of different
                // model types, and the default branch yields the JArray itself.
                IEnumerable export;
                switch (type)
                {
                    // ToObject throws when the JSON does not fit the model, and the catch below
                    // turns that into the exception response. ToList runs
                    // CompleteAndWarnForValuesNull on every item before the helper receives the
                    // list.
                    case ParcelType.INTEGRATION: export = helper.ComplementIntegrations(items.ToObject<List<Integration>>().Select(i => i.CompleteAndWarnForValuesNull()).ToList()); break;
                    case ParcelType.SERVICE: export = helper.ComplementServices(items.ToObject<List<Service>>().Select(i => i.CompleteAndWarnForValuesNull()).ToList()); break;
                    case ParcelType.ENDPOINT: export = helper.ComplementEndPoints(items.ToObject<List<EndPoint>>().Select(i => i.CompleteAndWarnForValuesNull()).ToList()); break;
                    case ParcelType.MESSAGETYPE: export = helper.ComplementMessageTypes(items.ToObject<List<MessageType>>().Select(i => i.CompleteAndWarnForValuesNull()).ToList()); break;
                    // CONDITION items are read as the System model, and CONDITIONGROUP items as
                    // Contract. The name is qualified so it is not taken for the System namespace.
                    case ParcelType.CONDITION: export = helper.ComplementSystems(items.ToObject<List<Model.Config.System>>().Select(i => i.CompleteAndWarnForValuesNull()).ToList()); break;
                    case ParcelType.CONDITIONGROUP: export = helper.ComplementContracts(items.ToObject<List<Contract>>().Select(i => i.CompleteAndWarnForValuesNull()).ToList()); break;
                    // From here on, the items go to the helper without passing through
                    // CompleteAndWarnForValuesNull.
                    case ParcelType.COUSTOMFIELD: export = helper.ComplementCustomFields(items.ToObject<List<CustomField>>()); break;
                    case ParcelType.COUSTOMMETADATA: export = helper.ComplementCustomMetaDatas(items.ToObject<List<CustomMetaData>>()); break;
                    case ParcelType.LOGAGENT: export = helper.ComplementLogAgents(items.ToObject<List<LogAgent>>()); break;
                    case ParcelType.ARTICLE: export = helper.ComplementArticles(items.ToObject<List<Article>>()); break;
                    default: export = items; break;
                }

                return Response_Ok(CreateCollection_MultiOk(export));
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, $"Could not export the items of type {type}");
            }
        }
    }
}
