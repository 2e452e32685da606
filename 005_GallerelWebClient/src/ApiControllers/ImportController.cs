/*
 * Web API controller deriving from ClientBaseApiController that defines no actions, only an empty
 * parameterless constructor, so its behavior comes from the base.
 */
using System.IO.Compression;
using IBSS.Libraries.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Web;
using System.Web.Http;
using System.Net.Http;
using Gallerel.WebClient.Attributes;


namespace Gallerel.WebClient.ApiControllers {
    public class ImportController : ClientBaseApiController {

        public ImportController() { }
    }
}
