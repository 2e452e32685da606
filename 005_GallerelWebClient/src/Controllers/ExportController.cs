/*
 * Produces export files. Index prepares the export page for a parcel type. Items forwards the
 * posted JSON selection to the Web API and caches the reply as an indented JSON file under a new
 * GUID for 60 seconds, then answers with a link. Download must follow within that time to serve
 * the file from the cache; otherwise it shows the 404 partial.
 */
using IBSS.Libraries.Api.Extensions;
using IBSS.Libraries.Common.Generic;
using IBSS.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Model.Parcels.Types;
using Gallerel.WebClient.Attributes;
using Gallerel.WebClient.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Web.Mvc;
using Newtonsoft.Json;

namespace Gallerel.WebClient.Controllers
{
    public class ExportController : BaseController
    {
        public ActionResult Index(ParcelType type, int? id)
        {
            ViewBag.Breadcrumb = BreadcrumbAttribute.ConvertBreadcrumb(GetBreadCrumb("Import / Export", "/Admin/Port", "Export"), WebClientUrl);

            // The partial page is the enum member's name, for example "USER".
            ViewBag.PartialPage = Enum.GetName(typeof(ParcelType), type);

            if (id != null)
            {
                ViewBag.Id = id.Value.ToString();
            }
            else
            {
                // Id is always a string; a missing id becomes the literal text "null".
                ViewBag.Id = "null";
            }

            return View();
        }

        /// <summary>
        /// The chosen items (the request's JSON list, as their own routes give them), complemented
        /// by the Web API, as an export file kept 60 seconds for Download; answers the file's Href.
        /// </summary>
        [HttpPost]
        public ActionResult Items(ParcelType type)
        {
            // MVC's JSON value provider has read the body already: read it again from the start.
            string items;
            Request.InputStream.Position = 0;
            using (var reader = new StreamReader(Request.InputStream, Encoding.UTF8))
                items = reader.ReadToEnd();

            // The Web API reply is read as UTF-8 and parsed as collection+json; the second output
            // of PostDataAsStream is discarded.
            ApiCollection reply;
            using (var stream = PostDataAsStream($"api/Export/{type}", items, out _))
            using (var reader = new StreamReader(stream, Encoding.UTF8))
                reply = JsonConvert.DeserializeObject<ApiCollection>(reader.ReadToEnd());

            // A missing collection or an error in it gives a 400 with the reply, or an empty
            // collection when nothing could be parsed.
            if (reply?.Collection == null || reply.Collection.Error != null)
            {
                Response.StatusCode = 400;
                return Json(reply ?? new ApiCollection());
            }

            var file = Guid.NewGuid().ToString();
            // Null items are written as an empty JSON array.
            var data = JsonConvert.SerializeObject(reply.ToObject<List<object>>() ?? new List<object>(), Formatting.Indented);
            // The file name carries the local time in yyyy-MM-dd HHmmss form; the cache entry
            // lives 60 seconds.
            new Cache().Add(file, new DownloadModel { Data = data, Filename = $"Export-{type}-{DateTime.Now:yyyy-MM-dd HHmmss}.json" }, CachePriority.Default, 60d);

            // The link is resolved against the application root, so it points to Export/Download
            // under the site's own path.
            var href = new Uri(new Uri(Request.Url, Url.Content("~/")), "Export/Download?file=" + file);
            return Json(new ApiCollection { Collection = new Collection { Href = Request.Url, Items = new List<Item> { new Item { Href = href } } } });
        }

        [HttpGet]
        public ActionResult Download(string file)
        {
            var cache = new Cache();

            // An unknown or expired key gives null, which leads to the 404 partial below.
            var item = (DownloadModel)cache.Get(file);

            if (item == null)
            {
                ViewBag.Message = $"The export '{file}' could not be found any more download must begin within 60 seconds";
                ViewBag.StatusCode = 404;
                Response.StatusCode = 404;

                return PartialView("Error/404");
            }

            return File(item.Data.GenerateStreamFromString(), "application/json", item.Filename);
        }
    }
}
