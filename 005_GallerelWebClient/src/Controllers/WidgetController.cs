/*
 * Serves dashboard widgets as partial views, plus a JSON endpoint that returns the newest log
 * audits from the API, optionally filtered by level.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Web.Mvc;
using IBSS.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Model.Log;
using Gallerel.WebClient.Models.Widget;

namespace Gallerel.WebClient.Controllers
{
	public class WidgetController : BaseController
	{
		// GET: Widget
		public ActionResult Index()
		{
			return View();
		}

		public ActionResult GetIMSummaryWidget()
		{
			return PartialView("WidgetIMStatusSummary");
		}

		[HttpGet]
		public async Task<JsonResult> GetTopXLogAuditsByLevel(int top, int level = -1)
		{
			// A level of -1, the default, leaves the filter off; top=10 with level=2 requests
			// "api/logaudits?top=10&level=2".
			var apiRequest = $"api/logaudits?top={top}";

			if (level > -1)
				apiRequest += $"&level={level}";

			var logAuditTask = GetDataAsAsync(apiRequest);

			await logAuditTask;

			var logAudits = logAuditTask.Result.ToObject<List<LogAudit>>();
			// AllowGet is required because MVC's JsonResult rejects GET requests by default, and
			// this action accepts only GET.
			var json = new JsonResult {Data = logAudits, JsonRequestBehavior = JsonRequestBehavior.AllowGet};
			return json;
		}

		#region Widgets

		public ActionResult LastAuditLogsWidget(int count = 100)
		{
			return PartialView("Widgets/LastAuditLogsWidget");
		}

		public ActionResult LogAuditCountWidget(int level = 3)
		{
			return PartialView("Widgets/LogAuditCountWidget");
		}

		public ActionResult ResponseTimeChartWidget()
		{
			// The fixed chart id is passed to the partial in its model.
			var model = new WidgetGraphIdViewModel() { ChartId = "ResponseTimeChartWidget" };

			return PartialView("Widgets/ResponseTimeChartWidget", model);
		}

		#endregion
	}
}
