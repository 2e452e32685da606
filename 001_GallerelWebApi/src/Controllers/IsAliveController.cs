using System.Web.Mvc;

namespace Gallerel.WebApi.Controllers
{
    /// <summary>
    /// Liveness probe that always answers true.
    /// </summary>
    public class IsAliveController : Controller
    {
        /// <summary>
        /// Always replies "true" to check if the web services is alive. Use is alive to check that the API service is running or not!
        /// Cache output to improve performance! Note: Remove this behavior if you need to monitor the service during start time, proxy startup or internal interface startup
        /// </summary>
        [AllowAnonymous]
        [OutputCache(Duration = 180, VaryByParam = "none")]
        public JsonResult Index()
        {
            return Json(true, JsonRequestBehavior.AllowGet);
        }
    }
}
