using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using Gallerel.WebApi.Attributes;
using IBSS.Libraries.Models.Generic;
using IBSS.Libraries.Models.Generic.Api.Collection_Json;
using Swagger.Net.Annotations;
using System.Web.Http.Cors;
using Gallerel.Model.Config;

namespace Gallerel.WebApi.ApiControllers
{
    [RoutePrefix("api/MathematicalOperators")]
    #if !DEBUG
            [GallerelAuthorization(ProtectionLevels.Administrator)]
    #endif
    public class MathematicalOperatorsController : BaseApiController
    {

        [Route]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(IEnumerable<LogicalOperator>))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [HttpGet]
        [GallerelAuthorization(ProtectionLevels.Authenticated)]
        public HttpResponseMessage List()
        {
            try
            {
                var operators = MathematicalOperatorsManager.GetAll();
                return Response_Ok_WithEtag(CreateCollection_MultiOk_WithLinks(operators, operators.Count, -1, -1), eTag: null);
            }
            catch (Exception exception)
            {
                return Response_Exception(exception, "Could not get Mathematical operators");
            }

        }

    }
}
