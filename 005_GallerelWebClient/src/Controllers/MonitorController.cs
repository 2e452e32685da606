/*
 * Serves the monitor web pages by fetching monitor views, resources and articles from the web API
 * and turning them into view models and ViewBag values for the views. The monitor view page loads
 * the view and its fields in parallel, checks read permission and deletion, adds any HTML plugin
 * file named after the view id, and derives history-filter ids and a column layout from the
 * fields. The resource pages build their breadcrumbs through one shared lookup that caches the
 * monitor view for 30 seconds. When an optional id is missing, it reaches the views as the text
 * "null". Action downloads arrive gzip-compressed, are unpacked into memory and are returned as a
 * file.
 */
using IBSS.Libraries.Api;
using Gallerel.Model.Config;
using Gallerel.Model.Config.Interfaces;
using IBSS.Libraries.Models.Generic;
using IBSS.Libraries.Models.Generic.Api.Collection_Json;
using log4net;
using Gallerel.WebClient.Attributes;
using Gallerel.WebClient.Helpers;
using Gallerel.WebClient.Models;
using System.Collections.Generic;
using System.Net;
using System.Web.Mvc;
using System;
using System.Threading.Tasks;
using DotLiquid;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Hash = DotLiquid.Hash;
using ProductSecurity = IBSS.Libraries.Models.Generic.ProductSecurity;
using Gallerel.Model.Config.Permissions;
using Gallerel.WebClient.Models.Error;
using Gallerel.WebClient.Models.Widget;

namespace Gallerel.WebClient.Controllers
{
	/// <summary>
	/// Both attributes apply to every action in the controller, so each request passes through them
	/// before any method below runs.
	/// </summary>
	[GallerelAuthorization(ProtectionLevels.MonitorViews)]
	[GallerelActivePart(ProductSecurity.IntegrationManager.IntegrationManagerLight.Monitor)]
	public class MonitorController : BaseController
	{
		private static readonly ILog _log = LogManager.GetLogger("Gallerel Web Client - Monitor");

		internal static string RoutePrefix = "Monitor";

		[Breadcrumb("Monitor")]
		public ActionResult Index(int? statusCode = null, int? integrationId = null)
		{
			// Missing ids become the literal text "null" rather than an empty string, so the view
			// receives either a number or "null" in that slot; for example statusCode 2 gives "2"
			// and no statusCode gives "null".
			string statusCodeIdValue = "null";
			if(statusCode.HasValue)
				statusCodeIdValue = statusCode.Value.ToString();

			string integrationIdValue = "null";
			if(integrationId.HasValue)
				integrationIdValue = integrationId.Value.ToString();

			var grapIdStatusCodeViewModel = new WidgetGrapIdStatusCodeViewModel
			{
				StatusCode = statusCodeIdValue,
				IntegrationId = integrationIdValue,
				OptionTrueFalse = "false"
			};

			return View(grapIdStatusCodeViewModel);
		}

		[Route("Monitor/{id:int}")]
		public async Task<ActionResult> MonitorView(int id)
		{
			try
			{
				ViewBag.MermaidAutoStart = "false";
				ViewBag.MonitorViewId = id;
				ViewBag.DashboardIFrame = null;

				// Both requests start before either is awaited, so the view and its fields load in
				// parallel; the .Result reads further down only run after WhenAll has completed
				// both, so they do not block.
				var mvTask = GetDataAsAsync($"api/MonitorViews/{id}/?extractCustomValues=true");
				var displayFieldsTask = GetDataAsAsync($"api/MonitorViews/{id}/Fields");

				// Run in parallell
				await Task.WhenAll(mvTask, displayFieldsTask);

				var monitorView = mvTask.Result
					.ToObject<MonitorView>();

				// Read permission is checked before the deleted flag, so a user without MonitorView
				// gets the 401 view even for a deleted monitor view, and only permitted users
				// learn that it was deleted.
				if(monitorView.IsPermitted(PermissionObjectTypes.MonitorView))
				{
					if(monitorView.IsDeleted)
					{
						// Forbidden
						var error = new ErrorViewModel
						{
							ErrorFromWebApi = false,
							Exception = null,
							NoLayout = false,
							StatusCode = 403,
							Title = "Forbidden",
							Message = "This Monitor View has been deleted",
							ErrorFromUser = true,
						};

						return View("Error/Index", error);
					}

					List<BreadcrumbNode> textBreadCrumbs = new List<BreadcrumbNode>
					{
						new BreadcrumbNode("Monitor", "/Monitor")
					};
					textBreadCrumbs.Add(new BreadcrumbNode(monitorView.Name, $"/Monitor/{id}"));
					ViewBag.Breadcrumb = BreadcrumbAttribute.ConvertBreadcrumb(textBreadCrumbs, WebClientUrl);

					var displayFields = displayFieldsTask.Result
						.ToObject<List<DisplayField>>();

					// Load html if any
					var pluginsFolder = HttpContext.ApplicationInstance.Server.MapPath("~/Plugins/MonitorViews");
					var msg = "Checking Monitor Views Plugins folder: '" + pluginsFolder + "'";
					_log.Debug(msg);

					if(Directory.Exists(pluginsFolder))
					{
						// The stream reader's path argument is assigned to file, so if reading
						// fails the catch block can log which file it was; a failure is logged and
						// the page still renders without the panel.
						string file = string.Empty;

						try
						{
							// Only files named exactly after the monitor view id match, for
							// example 12.html for view 12; the contents of each match are appended
							// as raw HTML text, and a null ViewBag value plus a string yields just
							// that string.
							var dataFiles = Directory.GetFiles(pluginsFolder, $"{id}.html");

							foreach(var dataFile in dataFiles)
							{
								using(StreamReader reader = new StreamReader(file = dataFile))
								{
									var data = reader.ReadToEnd();

									msg = "Data '" + data + "'";

									ViewBag.DashboardIFrame += data;
								}
							}
						}
						catch(Exception exc)
						{
							msg = "Could not read data from file '" + file + "'";
							_log.Error(msg, exc);
						}

					}

					var mathetmaticalOperators = CommonApiHelper.GetMathematicalOperators();

					// Zero means the resource detail or operator was not found among the display
					// fields, and that zero is passed unchanged into the filter text below.
					var idLogText = 0;
					var idStatusCode = 0;
					var idName = 0;

					var idLogMathematicalOperator = 0;
					var idStatusCodeMathematicalOperator = 0;
					var idNameMathematicalOperator = 0;

					//Find out Ids for ResourceDetails used
					foreach(var displayField in displayFields)
					{
						// Only three detail names are used: LogText and Name take their "Contains"
						// operator, and StatusCode takes its "=" operator. If a name appears more
						// than once, the last field seen wins.
						if(displayField.DisplayFieldType == DisplayFieldType.ResourceDetail && displayField.ResourceDetail != null)
						{
							if(displayField.ResourceDetail.Name == "LogText")
							{
								idLogText = displayField.ResourceDetail.ResourceDetailId;
								var contains = displayField.ResourceDetail.MathematicalOperators.FirstOrDefault(m => m.DisplayName == "Contains");
								if(contains != null)
								{
									idLogMathematicalOperator = contains.MathematicalOperatorId;
								}
							}
							else if(displayField.ResourceDetail.Name == "StatusCode")
							{
								idStatusCode = displayField.ResourceDetail.ResourceDetailId;
								var equals = displayField.ResourceDetail.MathematicalOperators.FirstOrDefault(m => m.DisplayName == "=");
								if(equals != null)
								{
									idStatusCodeMathematicalOperator = equals.MathematicalOperatorId;
								}
							}
							else if(displayField.ResourceDetail.Name == "Name")
							{
								idName = displayField.ResourceDetail.ResourceDetailId;
								var contains = displayField.ResourceDetail.MathematicalOperators.FirstOrDefault(m => m.DisplayName == "Contains");
								if(contains != null)
								{
									idNameMathematicalOperator = contains.MathematicalOperatorId;
								}
							}
						}
					}

					// Builds an object-literal text with unquoted keys, not strict JSON. For
					// example, if LogText has id 7 with Contains id 3 and the other two are
					// absent, the result is {logText:{id:7, mathematicalOperatorId:3 },
					// statusCode:{id:0, mathematicalOperatorId:0}, resourceName:{id:0,
					// mathematicalOperatorId:0} }.
					string historyFilters = $"{{logText:{{id:{idLogText}, mathematicalOperatorId:{idLogMathematicalOperator} }},"
					   + $" statusCode:{{id:{idStatusCode}, mathematicalOperatorId:{idStatusCodeMathematicalOperator}}},"
					   + $" resourceName:{{id:{idName}, mathematicalOperatorId:{idNameMathematicalOperator}}} }}";

					string notificationsFields = $"{{ monitorViewIds:[{id}], alarmPluginIds: [] }}";

					// Administrators always see the actions button. Other users see it when they
					// may execute actions on this monitor view.
					bool showActionsButton = CurrentUserIsAdministrator || monitorView.IsPermitted(PermissionObjectTypes.MonitorView_ExecuteActions);

					var model = new MonitorViewDetailsViewModel
					{
						MonitorView = monitorView,
						HistoryFilters = historyFilters,
						NotificationsFields = notificationsFields,
						ShowActionsButton = showActionsButton
					};

					// Advanced and DisplayFieldConfiguration each take their columns from a
					// different property and sort them by Order. Any other setting falls back to
					// six fixed ResourceDetails columns numbered 0 to 5, which are already in
					// ascending order.
					if(monitorView.ShowCustomizedColumns == CustomizedColumsConfigurationType.Advanced)
					{
						model.Columns = monitorView.CustomizedColumns.OrderBy(cc => cc.Order)
							.ToList();
					}
					else if(monitorView.ShowCustomizedColumns == CustomizedColumsConfigurationType.DisplayFieldConfiguration)
					{
						model.Columns = monitorView.CustomizedColumnsDisplayFieldConfiguration.DisplayFields.OrderBy(cc => cc.Order)
							.ToList();
					}
					else
					{
						model.Columns = new List<DisplayField>
						{
							new DisplayField
							{
								// The status column has an empty display name, so its header shows
								// no text.
								Order = 0,
								DisplayFieldType = DisplayFieldType.ResourceDetail,
								ResourceDetail = new ResourceDetail { Name = "StatusCode", DisplayName = "" }
							},
							new DisplayField
							{
								Order = 1,
								DisplayFieldType = DisplayFieldType.ResourceDetail,
								ResourceDetail = new ResourceDetail { Name = "Name", DisplayName = "Name" }
							},
							new DisplayField
							{
								Order = 2,
								DisplayFieldType = DisplayFieldType.ResourceDetail,
								ResourceDetail = new ResourceDetail { Name = "MonitorAgent", DisplayName = "Monitoring Agent" }
							},
							new DisplayField
							{
								Order = 3,
								DisplayFieldType = DisplayFieldType.ResourceDetail,
								ResourceDetail = new ResourceDetail { Name = "Category", DisplayName = "Category" }
							},
							new DisplayField
							{
								Order = 4,
								DisplayFieldType = DisplayFieldType.ResourceDetail,
								ResourceDetail = new ResourceDetail { Name = "Application", DisplayName = "Application" }
							},
							new DisplayField
							{
								Order = 5,
								DisplayFieldType = DisplayFieldType.ResourceDetail,
								ResourceDetail = new ResourceDetail { Name = "LogText", DisplayName = "Log Text" }
							}
						};
					}

					return View(model);
				}
				
					var url = GetWebApiUri($"api/MonitorViews/{id}");

					// Unauthorized
					var unauthorizedError = new ErrorViewModel
					{
						ErrorFromWebApi = false,
						Exception = null,
						NoLayout = false,
						StatusCode = 401,
						Title = "Unauthorized",
						Message = "You are not authorized to access this Monitor View",
						ErrorFromUser = true
					};

					return View("Error/Index", unauthorizedError);
				
			}
			catch(WebException wex)
			{
				var webApiUrl = GetWebApiUri($"api/MonitorViews/{id}");
				return CreatePartialViewErrorFromWebException(wex, false, new List<string> { webApiUrl });
			}
			catch(Exception exc)
			{
				var webApiUrl = GetWebApiUri($"api/MonitorViews/{id}");
				return CreatePartialViewError500FromException(exc, false, "Error in Monitor View Details", new List<string> { webApiUrl });
			}
		}

		public ActionResult ResourceHistoryDetails(int id, int? monitorViewId = null)
		{
			ViewBag.ResourceId = id;
			// No exception handling here, so a failed API call propagates out of the action; the
			// resource is fetched before the breadcrumb so its name can appear in the
			// administration path.
			var resource = NAgent.Api.Resources(id).Get<Resource>();

			MonitorView monitorView = null;
			if(monitorViewId.HasValue)
			{
				ViewBag.MonitorViewId = monitorViewId.Value;

				// With a monitor view id the path starts from the cached monitor view; without one
				// it goes through the Administration and Resources pages, and the resource name is
				// added only when the resource was found.
				var breadcrumbNodes = this.GetMonitorViewBreadCrumb(monitorViewId.Value, false);
				breadcrumbNodes.Add(new BreadcrumbNode("Resource History"));

				ViewBag.Breadcrumb = BreadcrumbAttribute.ConvertBreadcrumb(breadcrumbNodes, WebClientUrl);
			}
			else
			{
				var breadcrumbNodes = new List<BreadcrumbNode>
				{
					new BreadcrumbNode("Administration", "/Admin"),
					new BreadcrumbNode("Resources", "/Admin/Resources"),
				};

				if(resource != null)
				{
					breadcrumbNodes.Add(new BreadcrumbNode(resource.Name, $"/Admin/Resource/{id}"));
				}

				breadcrumbNodes.Add(new BreadcrumbNode("Resource History"));

				ViewBag.Breadcrumb = BreadcrumbAttribute.ConvertBreadcrumb(breadcrumbNodes, WebClientUrl);

				ViewBag.MonitorViewId = "null";
			}

			// Hämta Monitor View
			if(monitorViewId.HasValue)
			{
				// This fetch does not go through the 30-second cache used for the breadcrumb, so
				// the model always gets a fresh copy of the monitor view.
				monitorView = NAgent.Api.MonitorViews(monitorViewId)
					.Get<MonitorView>();
			}

			var model = new ResourceDetailViewModel
			{
				Resource = resource,
				MonitorView = monitorView,
			};

			return View(model);
		}

		/// <summary>
		/// Loads the same data as ResourceHistoryDetails but sets no breadcrumb and renders the
		/// shared view as a partial. Any exception sets status 500 on both ViewBag and the response
		/// and returns the Error/500 partial with the exception as its model.
		/// </summary>
		public ActionResult ResourceHistoryDetailsPartial(int id, int? monitorViewId = null)
		{
			try
			{
				ViewBag.ResourceId = id;

				if(monitorViewId.HasValue)
				{
					ViewBag.MonitorViewId = monitorViewId;
				}
				else
				{
					ViewBag.MonitorViewId = "null";
				}

				Resource resource = null;
				MonitorView monitorView = null;

				// Hämta Monitor View
				if(monitorViewId.HasValue)
				{
					monitorView = NAgent.Api.MonitorViews(monitorViewId)
						.Get<MonitorView>();
				}

				resource = NAgent.Api.Resources(id)
					.Get<Resource>();

				var model = new ResourceDetailViewModel
				{
					Resource = resource,
					MonitorView = monitorView,
				};

				return PartialView("Monitor/ResourceHistoryDetails", model);
			}
			catch(Exception exc)
			{
				ViewBag.StatusCode = 500;
				Response.StatusCode = 500;

				return PartialView("Error/500", exc);
			}
		}

		public async Task<ActionResult> ResourceDetails(int id, int? monitorViewId = null)
		{
			ViewBag.ResourceId = id;

			var articles = new List<Article>();
			bool articlesUnauthorized = false;

			try
			{
				// A missing monitorViewId leaves the query parameter empty, as in monitorViewId=.
				var articlesTask = GetDataAsAsync($"api/Articles/ListByResource?resourceId={id}&monitorViewId={monitorViewId}");

				await articlesTask;

				articles = articlesTask.Result
					.ToObject<List<Article>>();
			}
			catch(WebException webex)
			{
				// Any WebException leaves the article list empty, but only a 401 response sets the
				// unauthorized flag, so the view can tell missing access apart from other
				// failures. Exceptions of other types are not caught here.
				if(webex.Response != null && ((HttpWebResponse)webex.Response).StatusCode == HttpStatusCode.Unauthorized)
				{
					articlesUnauthorized = true;
				}
			}

			ViewBag.ArticlesUnauthorized = articlesUnauthorized;

			// Hämta Status för Resource
			var resourceTask = GetDataAsAsync($"api/Resources/{id}");

			// Run in parallell
			await Task.WhenAll(resourceTask);

			var resource = resourceTask.Result
					.ToObject<Resource>();

			ViewBag.Articles = articles;
			ViewBag.MonitorViewId = monitorViewId;

			// FirstArticleId is the first article as returned by the API, or the text "null" when
			// there are none.
			if(articles.Count > 0)
			{
				var firstArticle = articles.First();
				ViewBag.FirstArticleId = firstArticle.ArticleId;
			}
			else
			{
				ViewBag.FirstArticleId = "null";
			}

			if(monitorViewId.HasValue)
			{
				ViewBag.MonitorViewId = monitorViewId;

				var breadcrumbNodes = this.GetMonitorViewBreadCrumb(monitorViewId.Value, false);
				breadcrumbNodes.Add(new BreadcrumbNode("Articles Linked To Resource"));

				ViewBag.Breadcrumb = BreadcrumbAttribute.ConvertBreadcrumb(breadcrumbNodes, WebClientUrl);
			}
			else
			{
				ViewBag.MonitorViewId = "null";
			}

			var model = new ResourceDetailViewModel
			{
				Resource = resource,
			};

			return View(model);
		}

		public async Task<ActionResult> Article(int articleId, int resourceId, int monitorViewId)
		{
			ViewBag.ResourceId = resourceId;

			// Hämta Artikel
			var articlesTask = GetDataAsAsync($"api/Articles/{articleId}?resourceId={resourceId}&monitorViewId={monitorViewId}");

			// Run in parallell
			await Task.WhenAll(articlesTask);

			var article = articlesTask.Result.ToObject<Article>();
			ViewBag.MonitorViewId = monitorViewId;

			return PartialView(article);
		}

		public ActionResult ResourceActionDownload(int monitorViewId, int resourceId, string actionName, string identifier = "")
		{
			var url = "";

			try
			{
				// The identifier parameter is appended only when it is non-empty, so an empty
				// default sends no identifier at all.
				url = $"api/Resources/{resourceId}/ExecuteDownloadAction?monitorViewId={monitorViewId}&actionName={actionName}";

				if (!String.IsNullOrEmpty(identifier))
				{
					url += $"&identifier={identifier}";
				}

				var result = GetActionDownloadDataAsString(url);

				// The whole decompressed payload is buffered in memory. The using blocks dispose
				// the response content and the gzip stream, but the memory stream stays open
				// because the File result reads it after this method returns.
				var outStream = new MemoryStream();
				using(result.Content)
				using(GZipStream zipStream = new GZipStream(result.Content, CompressionMode.Decompress))
				{
					IBSS.Libraries.Common.Generic.Streams.CopyTo(zipStream, outStream);
				}
				// The position is reset after copying so the file result writes from the first
				// byte; without this the download would be empty.
				outStream.Position = 0;

				return File(outStream, result.ContentType, result.Filename);
			}
			catch(WebException wex)
			{
				return CreatePartialViewDownloadErrorFromException(wex, true, new List<string> { GetWebApiUri(url) });
			}
		}

		/// <summary>
		/// Caches the monitor view under its API path for 30 seconds, so repeated breadcrumb builds
		/// within that window make no new request. The result always starts with the Monitor node,
		/// and the view's name node is added only when the lookup returns a monitor view.
		/// </summary>
		private List<BreadcrumbNode> GetMonitorViewBreadCrumb(int id, bool linkToView)
		{
			string key = $"api/MonitorViews/{id}";

			var monitorView = _cache.GetOrAdd(
						key,
						() => { return this.GetData(key).ToObject<MonitorView>(); },
						new TimeSpan(0, 0, 30));

			List<BreadcrumbNode> textBreadCrumbs = new List<BreadcrumbNode>
			{
				new BreadcrumbNode("Monitor", "/Monitor")
			};
			if(monitorView != null)
				textBreadCrumbs.Add(new BreadcrumbNode(monitorView.Name, $"/Monitor/{id}"));

			return textBreadCrumbs;
		}
	}
}
