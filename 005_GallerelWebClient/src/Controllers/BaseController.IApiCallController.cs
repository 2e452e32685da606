using System.Net;
using System.Net.Http;
using System.Web.Mvc;

using Gallerel.Model;
using Gallerel.WebClient.Common;


namespace Gallerel.WebClient.Controllers
{
    public partial class BaseController : Controller, IApiCallController
    {
    }
}
