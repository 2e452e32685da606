/*
 * Serves an authenticated, paged and filtered list of message encodings. Before listing, List runs
 * GetEncodingPlugins through the shared cache, so the scan happens at most once per five minutes.
 * That method loads encoding plugins from the plugin directory and logs those that failed. It then
 * inserts a row for each plugin whose GUID is unknown and rewrites rows whose name, version or
 * description changed. A failed scan is logged and an empty result cached, and the listing still
 * runs from the database.
 */
using IBSS.Libraries.Common.Assemblies;
using IBSS.Libraries.Common.Generic;
using Gallerel.Model.Config;
using IBSS.Libraries.Plugins.Core.MessageEncodingPlugin.Interfaces;

using Gallerel.WebApi.Attributes;

using Swagger.Net.Annotations;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Principal;
using System.Web;
using System.Web.Http;

using Gallerel.Model.Log;
using IBSS.Libraries.Utils.Helpers;
using IBSS.Libraries.Api;


namespace Gallerel.WebApi.ApiControllers
{
    [RoutePrefix("api/MessageEncodings")]
    [GallerelAuthorization(ProtectionLevels.Authenticated)]
    public class MessageEncodingsController : BaseApiController
    {
        internal static string RoutePrefix = "MessageEncodings";

       [SwaggerResponse(HttpStatusCode.OK, Type = typeof(IEnumerable<MessageEncoding>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be authenticated and be a member of a role that permits the use of this function.", Type = typeof(IBSS.Libraries.Models.Generic.Api.Collection_Json.Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(IBSS.Libraries.Models.Generic.Api.Collection_Json.Error))]
        [Route]
        [HttpGet]
        public HttpResponseMessage List(bool includeDeleted = false, int numberOfItems = 25, int page = 1, string filter = "", string orderBy = null)
        {
            LogAuditHelper logAuditHelper;

            IList<MessageEncoding> messageEncodings = new List<MessageEncoding>();
            int totalItems = 0;

            // The try covers only the plugin sync, so a scan failure never stops the listing
            // below.
            try
            {
                // The sequential GUID becomes the correlation id that GetEncodingPlugins passes to
                // every Save, tying those writes to this request's audit entry.
                logAuditHelper = new LogAuditHelper("Web API", "MessageEncodingsController List",
                    String.Concat("IP-address: ",
                        HttpContext.Current.Request.UserHostAddress))
                { CorrelationId = SequentialGuid.NewSequentialGuid() };
                logAuditHelper.StartTimer();

                // Get Assemblies and check for changes in the database (New ones will be added, old ones will be updated)
                _cache.GetOrAdd("MessageController_GetEncodingPlugins", () => GetEncodingPlugins(logAuditHelper), DateTimeOffset.Now.AddMinutes(5));
            }
            catch (Exception e)
            {
                log.Warn("Could not get message encoding plugins check WebAPI plugins folder and permissions", e);
                // Caching an empty list under the same key for five minutes stops every following
                // request from retrying a failing scan.
                _cache.Add("MessageController_GetEncodingPlugins", new List<IMessageEncodingPluginBase>(), DateTimeOffset.Now.AddMinutes(5));
            }

            totalItems = MessageEncodingManager.CountAll(includeDeleted, filter);

            // GetAll runs only when ValidPaginationGetAll accepts the page; otherwise the empty
            // list is returned together with the real total count.
            if (ValidPaginationGetAll(totalItems, numberOfItems, page))
            {
                messageEncodings = MessageEncodingManager.GetAll(includeDeleted, numberOfItems, page, filter,
                    orderBy ?? "");
            }

            return Response_Ok_WithEtag(CreateCollection_MultiOk_WithLinks(messageEncodings, totalItems, page,
                numberOfItems), eTag: null);
        }

        private List<IMessageEncodingPluginBase> GetEncodingPlugins(LogAuditHelper logAuditHelper)
        {
            List<IMessageEncodingPluginBase> plugins;
            List<PluginLoadingError> loadingErrors;

            // Impersonating IntPtr.Zero reverts to the process identity, so the plugin folder is
            // read with the service account rather than the caller's.
            using (WindowsIdentity.Impersonate(IntPtr.Zero))
            {
                plugins = Plugins.GetPluginsSafe<IMessageEncodingPluginBase>(GetAssemblyPluginDirectory, out loadingErrors, "*.dll");
            }

            LogNotLoadedPlugins(logAuditHelper, loadingErrors);

            // Encodings that carry a PluginGUID, deleted ones included, take part in matching;
            // rows without a GUID are never touched.
            List<MessageEncoding> allEncodings = MessageEncodingManager.GetAll(true, -1, -1, "", "");
            IEnumerable<MessageEncoding> savedPlugins = allEncodings.Where(sp => sp.PluginGUID.HasValue);

            var newPlugins = plugins.Where(ep => savedPlugins.All(sp => sp.PluginGUID != ep.PluginGUID));
            foreach (var newPlugin in newPlugins)
            {
                MessageEncodingManager.Save(new MessageEncoding
                {
                    Name = newPlugin.Name,
                    Version = newPlugin.Version,
                    PluginGUID = newPlugin.PluginGUID,
                    Description = newPlugin.Description
                }, (Guid)logAuditHelper.CorrelationId);
            }

            var existingPlugins = plugins.Where(ep => savedPlugins.Any(sp => sp.PluginGUID == ep.PluginGUID));
            foreach (var oldPlugin in existingPlugins)
            {
                // Single throws if two saved encodings share a GUID; the exception reaches the
                // catch in List, which then caches the empty list.
                MessageEncoding savedPlugin = savedPlugins.Single(sp => sp.PluginGUID == oldPlugin.PluginGUID);

                // The row is saved only when a field differs, so an unchanged plugin causes no
                // database write.
                if (!Strings.Compare(savedPlugin.Name, oldPlugin.Name) ||
                    !Strings.Compare(savedPlugin.Version, oldPlugin.Version) ||
                    !Strings.Compare(savedPlugin.Description, oldPlugin.Description))
                {
                    savedPlugin.Name = oldPlugin.Name;
                    savedPlugin.Version = oldPlugin.Version;
                    savedPlugin.Description = oldPlugin.Description;
                    MessageEncodingManager.Save(savedPlugin, (Guid)logAuditHelper.CorrelationId);
                }
            }

            // List discards this return value; only its presence in the cache matters.
            return plugins;
        }
    }
}
