using IBSS.Libraries.Api.Extensions;
using IBSS.Libraries.Common.Generic;
using Gallerel.Model.Parcels.Types;
using Gallerel.WebClient.Attributes;
using Gallerel.WebClient.Models;
using System;
using System.IO;
using System.Web.Mvc;

namespace Gallerel.WebClient.Controllers
{
    public class ExportController : BaseController
    {
        public ActionResult Index(ParcelType type, int? id)
        {
            ViewBag.Breadcrumb = BreadcrumbAttribute.ConvertBreadcrumb(GetBreadCrumb("Import / Export", "/Admin/Port", "Export"), WebClientUrl);

            // The enum name selects which export partial the view renders; an undefined value
            // yields null.
            ViewBag.PartialPage = Enum.GetName(typeof(ParcelType), type);

            if (id != null)
            {
                ViewBag.Id = id.Value.ToString();
            }
            else
            {
                // The literal string "null" is passed to the view so it can be written directly
                // into script.
                ViewBag.Id = "null";
            }

            return View();
        }

        [HttpGet]
        public ActionResult Download(string file)
        {
            var cache = new Cache();

            // Exports are cached under the file key; a missing or expired entry gives a 404
            // partial instead of an exception.
            var item = (DownloadModel)cache.Get(file);

            if (item == null)
            {
                ViewBag.Message = $"The export '{file}' could not be found any more download must begin within 60 seconds";
                ViewBag.StatusCode = 404;
                Response.StatusCode = 404;

                return PartialView("Error/404");
            }

            // Item data is stored as a string and streamed back as JSON under its original file
            // name.
            return File(item.Data.GenerateStreamFromString(), "application/json", item.Filename);
        }
    }
}
