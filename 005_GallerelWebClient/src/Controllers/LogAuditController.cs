/*
 * Shows the log audit search page and its results. Index lets only administrators see the search
 * view, and everyone else gets a 403 error partial. Search takes the search criteria as a JSON
 * string and passes it on, URL-encoded, to the Web API's LogAudits search. It then renders the
 * returned entries and paging data as a partial view. Any failure is shown as an error view
 * without the layout.
 */
using Gallerel.Model.Api.v4.LogAuditSearch;
using Gallerel.Model.Log;
using IBSS.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebClient.Attributes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using System.Web.Mvc;
using Newtonsoft.Json;
using Gallerel.WebClient.Models;
using Newtonsoft;
using System.Net.Http;
using System.Web.Http;

namespace Gallerel.WebClient.Controllers
{
    public class LogAuditController : BaseController
    {
        /// <summary>
        /// Manages GET request to /LogAudit
        /// </summary>
        public ActionResult Index()
        {

            if (CurrentUserIsAdministrator)
            {
                // The breadcrumb is set here by hand, not through the Breadcrumb attribute the
                // home controller uses.
                ViewBag.Breadcrumb = BreadcrumbAttribute.ConvertBreadcrumb(BaseController.GetBreadCrumb("Log Audit Search"), this.WebClientUrl);

                return View();

            }

            // Other users get the 403 error as a partial view, not a full page.
            Models.Error.ErrorViewModel errorViewModel = new Models.Error.ErrorViewModel()
            {
                ErrorFromWebApi = false,
                StatusCode = 403
            };

            return PartialView("Error/Index", errorViewModel);
        }

        /// <summary>
        /// Search for specific LogAudits
        /// </summary>
        /// <param name="searchJson"></param>
        /// <param name="isInModal"></param>
        /// <returns></returns>
        [OutputCache(VaryByParam = "*", Duration = 5, NoStore = true)]
        public async Task<ActionResult> Search(string searchJson, bool isInModal = false)
        {
            try
            {
                //Create Log Audit Json Object
                LogAuditSearchJson logAuditJson = JsonConvert.DeserializeObject<LogAuditSearchJson>(searchJson);

                //Get Data
                string searchString =
                    $"api/LogAudits/Search?searchJson={Flurl.Url.Encode(searchJson, false)}";

                // The single request is awaited through WhenAll, so the Result read below does not
                // block.
                Task<ApiCollection> mvField = GetDataAsAsync(searchString);

                await Task.WhenAll(mvField);

                Pagination pageInfo;

                // The API returns the paging totals as an out value next to the list.
                // TotalNumberOfItemsAvailable is the full match count, and the list count is only
                // this page.
                List<LogAudit> logAudits = mvField.Result.ToObject<List<LogAudit>>(out pageInfo);

                return PartialView("LogAudit/SearchResult",

                    new LogAuditSerachReslutViewModel()
                    {

                        IsInModal = isInModal,

                        CopyApiUrl = this.WebClientUrl.AbsoluteUri + searchString,

                        LogAudits = logAudits,

                        TotalNumberOfItemsAvailable = pageInfo.TotalNumberOfItemsAvailable,

                        NumberOfItemsFound = logAudits.Count,

                        Page = logAuditJson.Page,

                        NumberOfItems = logAuditJson.NumberOfItems

                    });

            }
            catch (HttpException hEx) when (hEx.GetType() == typeof(HttpException))
            {

                return View("~/Views/Error/Index.cshtml", new Models.Error.ErrorViewModel()
                {
                    StatusCode = hEx.GetHttpCode(),
                    Exception = hEx.Message,
                    NoLayout = true
                });
            }
            catch (Exception ex)
            {

                return View("~/Views/Error/Index.cshtml", new Models.Error.ErrorViewModel()
                {
                    StatusCode = 500,
                    Exception = ex.Message,
                    NoLayout = true
                });
            }
        }
    }
}
