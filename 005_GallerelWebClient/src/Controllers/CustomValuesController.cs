/*
 * Serves a stored custom value as a file download for the id in the request, passing the id
 * through to a download handler.
 */
using System.IO;
using System.Net.Http;
using System.Web.Mvc;

using Newtonsoft.Json;

using Gallerel.Model;
using Gallerel.WebClient.Attributes;
using Gallerel.WebClient.Models;


namespace Gallerel.WebClient.Controllers
{
    public class CustomValuesController : BaseController
    {
        public FileResult File(int id)
        {
            // A fresh handler is created on every call.
            var downloadHandler = new DownloadHandler();

            return downloadHandler.DownloadCustomValue(id);
        }
    }
}
