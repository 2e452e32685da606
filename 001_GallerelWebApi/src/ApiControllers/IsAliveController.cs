using Gallerel.WebApi.Attributes;
using Swagger.Net.Annotations;
using System.Net;
using System.Net.Http;
using System.Web.Http;

namespace Gallerel.WebApi.ApiControllers
{
	/// <summary>
	/// IsAliveController is used as a reliable ping service. 
	/// <para>Does not need authentication as this only returns a true value.</para>
	/// </summary>
	[RoutePrefix("api/IsAlive")]
	public class IsAliveController : BaseApiController
	{
		/// <summary>
		/// * * * This API is used to check if the service is alive. ALWAYS returns true. * * *
		/// <para>Example request: <code>https://localhost/Gallerel/api/IsAlive/</code></para>
		/// </summary>
		[Route("")]
		[GallerelAuthorization(ProtectionLevels.None)]
		[SwaggerResponse(HttpStatusCode.OK, Description = "Will always return true", Type = typeof(bool))]
		[HttpGet]
		public HttpResponseMessage True()
		{
			// Writes the lowercase text "true" so the body is a valid JSON boolean;
			// bool.TrueString on its own is "True".
			return this.Response_Json(HttpStatusCode.OK, bool.TrueString.ToLower());
		}
	}
}
