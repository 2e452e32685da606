using System;
using System.Net;
using System.Net.Http;
using System.Security.Principal;
using System.Web.Mvc;

namespace Gallerel.WebClient.Controllers
{
    /// <summary>
    /// Returns true if the controller is alive.
    /// </summary>
    public class IsAliveController : BaseController
    {
        /// <summary>
        /// Gets the default action (Index) for the Default controller.
        /// </summary>
        /// <returns>true.</returns>
        public string Index()
        {
            return "true";
        }
    }
}
