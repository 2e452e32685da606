using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using Swagger.Net.Annotations;
using IBSS.Libraries.Core;
using IBSS.Libraries.Models.Generic.ProductSecurity.IntegrationManager;
using Gallerel.Model.Api.v4.Branding;
using Gallerel.Model.Api.v5;
using Gallerel.Model.Config;
using Gallerel.Model.Config.RepositoryParameters;
using Gallerel.WebApi.Attributes;
using Gallerel.WebApi.ContractResolvers;
using Gallerel.WebApi.Helper;
using Error = IBSS.Libraries.Models.Generic.Api.Collection_Json.Error;

namespace Gallerel.WebApi.ApiControllers
{
    /// <summary>
    /// What a client needs to know of its user and of this installation before it shows a page: the
    /// user with its roles and permissions, the customer and environment, the active parts of the
    /// product, the order of the repository's parts and the branding.
    /// </summary>
    [RoutePrefix("api/settings")]
    [GallerelAuthorization(ProtectionLevels.Authenticated)]
    public class SettingsController : BaseApiController
    {
        /// <summary>
        /// The current user (with its roles), the permissions of its roles merged per object, and the
        /// customer name, environment name and colour of the system parameters.
        /// </summary>
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(Settings))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be known to Gallerel.", Type = typeof(Error))]
        [Route("")]
        [HttpGet]
        [GallerelReformattingJson(typeof(SettingsContractResolver))]
        public HttpResponseMessage Get()
        {
            try
            {
                var settings = new Settings
                {
                    CurrentUser = currentUser,
                    UserPermissions = Merge(CurrentUserPermissions),
                    CustomerName = SystemParameterManager.GetByKey(SystemParameterKeys.CustomerName)?.Value,
                    Environment = SystemParameterManager.GetByKey(SystemParameterKeys.EnvironmentName)?.Value,
                    EnvironmentColor = SystemParameterManager.GetByKey(SystemParameterKeys.EnvironmentColor)?.Value
                };

                return Response_Ok_WithEtag(CreateCollection_SingleOk(settings));
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, "Could not get the settings");
            }
        }

        /// <summary>
        /// Settings holding only the current user's repository permissions.
        /// </summary>
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(Settings))]
        [Route("repository/permissions")]
        [HttpGet]
        [GallerelReformattingJson(typeof(PermissionContractResolver))]
        public HttpResponseMessage RepositoryPermissions()
        {
            return Response_Ok_WithEtag(CreateCollection_SingleOk(new Settings { UserPermissions = Merge(CurrentUserRepositoryPermissions) }));
        }

        /// <summary>
        /// The parts of the product that are active. The product key carries no parts here, so no
        /// part is restricted (None); the key itself is checked in front of every action.
        /// </summary>
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(IntegrationManagerLight))]
        [Route("ActiveParts")]
        [HttpGet]
        public HttpResponseMessage ActiveParts()
        {
            return Response_Ok_WithEtag(CreateCollection_SingleOk(IntegrationManagerLight.None));
        }

        /// <summary>
        /// The order in which clients show the parts of the repository: the order of RepositoryTypes.
        /// </summary>
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(RepositoryTypesOrder))]
        [Route("RepositoryOrder")]
        [HttpGet]
        public HttpResponseMessage RepositoryOrder()
        {
            var types = Enum.GetValues(typeof(RepositoryTypes)).Cast<RepositoryTypes>().Where(t => t != RepositoryTypes.Folder).ToList();
            var order = new RepositoryTypesOrder { Order = new SortedList<int, RepositoryTypes>(types.ToDictionary(t => types.IndexOf(t) + 1)) };

            return Response_Ok_WithEtag(CreateCollection_SingleOk(order));
        }

        /// <summary>
        /// The branding of the branding plugin; no data when there is none.
        /// </summary>
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(BrandingDetails))]
        [Route("Branding")]
        [HttpGet]
        public HttpResponseMessage Branding()
        {
            try
            {
                return Response_Ok_WithEtag(CreateCollection_SingleOk(BrandingPluginHelper.GetBrandingDetails(GallerelConfigDatabaseConnectionString)));
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, "Could not get the branding");
            }
        }

        /// <summary>
        /// One permission per object type and object, as the roles give them together: permitted
        /// only when every role permits it (a denial wins, as Permission.IsPermitted reads them), with
        /// the children merged the same way.
        /// </summary>
        internal static List<Permission> Merge(IEnumerable<Permission> permissions)
        {
            return permissions
                .GroupBy(p => (p.ObjectType, p.ObjectId))
                .Select(g => new Permission
                {
                    ObjectType = g.Key.ObjectType,
                    ObjectId = g.Key.ObjectId,
                    Object = g.First().Object,
                    Permitted = g.All(p => p.Permitted),
                    Permissions = Merge(g.Where(p => p.Permissions != null).SelectMany(p => p.Permissions))
                })
                .ToList();
        }
    }
}
