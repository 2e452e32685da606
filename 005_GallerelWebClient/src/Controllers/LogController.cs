 /*
  * Serves the MVC pages for log views: the search form, search results (paged, grouped, lazily
  * grouped, printable or CSV), a multi-event flow view and single-event details. Actions fetch
  * configuration and results from the Web API through base-controller helpers, usually starting
  * several requests at once and awaiting them together before checking that the log view is
  * permitted. FlowSearch and the print/CSV path both go through FlowSearchInternal, which builds
  * the result model, its columns and group statistics; PerformPrint repeats it page by page.
  * Search forms are seeded by hand-built single-quoted object literals written into an ng-init
  * attribute, with JsonSafe escaping text for that context. Failures become error views that carry
  * API URLs for a health check.
  */
 using IBSS.Libraries.Api;
using Gallerel.Model.Api.v4.FlowSearch;
using IBSS.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Model.Config;
using Filter = Gallerel.Model.Config.Filter;
using Gallerel.Model.Config.Comparers;
using Gallerel.Model.Api.v4.FlowSearchResult;
using Gallerel.Model.Api.v1_0;
using Gallerel.Model.Config.Extensions;
using Gallerel.Model.Api.v4.MessageControl;
using IBSS.Libraries.Api.Extensions;

using Gallerel.Model.Config.Permissions;
using Gallerel.Model.Api.v4.FlowEventDetails;
using IBSS.Libraries.Models.Generic.ProductSecurity.IntegrationManager;
using IBSS.Libraries.Common.Generic;

using Gallerel.WebClient.Attributes;
using Gallerel.WebClient.Exceptions;
using Gallerel.WebClient.Models;
using Gallerel.WebClient.Models.Error;
using Gallerel.WebClient.Helpers;
using CsvHelper;
using CsvHelper.Configuration;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;
using System.Web.Mvc;
using Microsoft.Web.Administration;
using System.Security.Principal;
using Flurl;
using Gallerel.Model.Config.Interfaces;
using System.Web.SessionState;
using Gallerel.WebClient.Models.FlowSearch;

namespace Gallerel.WebClient.Controllers
{
	[GallerelActivePart(IntegrationManagerLight.ActivePart_to_Control_Access)]
	[GallerelAuthorization(ProtectionLevels.LogViews)]
	public class LogController : BaseController
	{
		internal static string RoutePrefix = "Log";

		/// <summary>
		/// One log4net logger shared by every instance; search-form and search-result failures are
		/// written here before an error view is returned.
		/// </summary>
		private static readonly log4net.ILog _log = log4net.LogManager.GetLogger("Gallerel Web Client - Log");

		// GET: Log - the Search Form for all Log Views
		[Breadcrumb("Log")]
		public ActionResult Index()
		{
			return View();
		}

		// GET: Log for a specific Log View
		public async Task<ActionResult> LogView(int id
			, bool? displayCollapsed = null
			, bool? displayGroupSummary = null
			, bool? lazyLoading = null
			, bool? groupSortByDescending = null
			, bool? groupHeaderLastEvent = null)
		{
			// Builds the search form for one log view; the nullable display flags are passed to
			// the model unchanged. ViewBag.LogViewId is set before anything can fail, so it is
			// present on every path except the SearchFieldException one, which resets it and
			// restores it only for administrators.
			ViewBag.LogViewId = id;
			ViewBag.MermaidAutoStart = false;

			try
			{
				// Get the Log View
				LogView logView = null;
				Task<ApiCollection> displayFieldsTask;
				List<LogDatabase> logDatabases;
				try
				{
					// The log view and its display fields are requested concurrently; LogDatabases
					// runs synchronously, from cache or the API, while both are in flight, and a
					// failure there also lands in the catch below.
					var getLogViewTask = GetLogViewIncludingTimeIntervals(id);

					// Get the display fieds
					displayFieldsTask = GetDataAsAsync($"api/LogViews/{id}/Fields");

					logDatabases = LogDatabases();

					// Only the two tasks are awaited; any fetch failure, including the 'Could not
					// find Log View' exception from GetLogViewIncludingTimeIntervals, is rethrown
					// by the await and reported through the 404 helper.
					await Task.WhenAll(new Task[] { getLogViewTask, displayFieldsTask });

					logView = getLogViewTask.Result;
				}
				catch (Exception e)
				{
					// Minimum API call to check for fundamental health
					string urlWelcomeList = GetWebApiUri("api/logViews?includeDeleted=false&numberOfItems=50&page=1&byRole=true");

					_log.Error("Error in Search", e);

					// Failures while loading the configuration go to the 404 helper with the true
					// flag and the health-check URL, not to the 500 helper used by the outer
					// catch.
					return CreatePartialViewError404FromException(e, true, "Error in Search Form"
						, new List<string>() { urlWelcomeList });
				}

				// Permission is checked before the deleted flag, so a user without permission gets
				// the 401 view even for a deleted view, while permitted users get a 403 page for
				// it.
				if (logView.IsPermitted(PermissionObjectTypes.LogView))
				{
					if (logView.IsDeleted)
					{
						ErrorViewModel viewmodel = new ErrorViewModel
						{
							ErrorFromWebApi = false,
							Exception = null,
							NoLayout = false,
							StatusCode = 403,
							Title = "Forbidden",
							Message = $"This Log View has been deleted",
							ErrorFromUser = true
						};

						return View("Error/Index", viewmodel);
					}

					// Breadcrumb is the Log root followed by the view name, which links back to
					// this action.
					var breadcrumb = new List<BreadcrumbNode>
					{
						new BreadcrumbNode("Log", "/Log")
					};

					if (logView != null)
						breadcrumb.Add(new BreadcrumbNode(logView.Name, $"/Log/LogView/{id}"));

					ViewBag.Breadcrumb = BreadcrumbAttribute.ConvertBreadcrumb(breadcrumb, this.WebClientUrl);

					// Log Operators
					var logicalOperators = CommonApiHelper.GetLogicalOperators();

					var defaultLogicalOperatorId = logicalOperators.First().LogicalOperatorId;

					// Log Mathematical Operators
					var mathematicalOperators = CommonApiHelper.GetMathematicalOperators();

					// The task was awaited above, so Result returns at once instead of blocking.
					var displayFields = displayFieldsTask.Result.ToObject<List<DisplayField>>();

					// Saved search filters and post-group filters both become ng-init attributes;
					// the second targets postGroupSearchParameters instead of the default
					// searchParameters. A filter naming a search field not among displayFields
					// throws SearchFieldException, handled by the catch below.
					ViewBag.SearchFieldsInit = this.CreateSearchFieldsInit(logView, logView.SearchFields, displayFields);

					ViewBag.PostGroupFilterGroupInit = this.CreateSearchFieldsInit(logView, logView.PostGroupFilterGroups, displayFields, "postGroupSearchParameters");

					// Fills empty ArtifactRenaming on the group-by fields from the view's
					// customized and available columns before the view renders them.
					this.ApplyArtifactRenamingTo(logView.GroupByFields, logView);

					var model = new SearchFormViewModel
					{
						GroupBySearchFields = new List<SearchField>(),
						LogView = logView,
						SearchFields = logView.SearchFields,
						Restrictions = logView.Restrictions,
						PostGroupFilterGroups = logView.PostGroupFilterGroups,
						LogicalOperators = logicalOperators,
						MathematicalOperators = mathematicalOperators,
						CurrentUserIsAdministrator = this.CurrentUserIsAdministrator,
						LogDatabases = logDatabases,
						DisplayCollapsed = displayCollapsed,
						DisplayGroupSummary = displayGroupSummary,
						GroupCountFilter = logView.GroupCountFilter,
						LazyLoading = lazyLoading,
						GroupHeaderLastEvent = groupHeaderLastEvent,
						GroupSortByDescending = groupSortByDescending
					};

					return View(model);
				}
				else
				{
					// Unauthorized
					return this.UnauthorizedToAccessThisLogView(id);
				}
			}
			catch (MathematicalOperatorException ex)
			{
				// Operator configuration errors render the 500 view without layout; administrators
				// additionally get an HTML link to the log view's admin page.
				ViewBag.Title = "Error in Search Form, Mathematical Operator";

				ViewBag.UseLayout = false;

				ViewBag.Message = ex.Message;

				if (this.CurrentUserIsAdministrator == true)
				{
					ViewBag.HtmlMessage = $"<br /><a href=\"~/Admin/LogView/{id}\" class=\"btn btn-default\"><i class=\"fa fa-pen-to-square\"></i> Edit Log View</a>";
				}

				ViewBag.ApiUrl = "";

				// 500
				Response.StatusCode = 500;
				return View("Error/500", ex);
			}
			catch (SearchFieldException ex)
			{
				ViewBag.Title = "Error in Search Form, Search Field";

				ViewBag.UseLayout = false;

				ViewBag.Message = ex.Message;

				ViewBag.SearchFieldId = null;

				ViewBag.LogViewId = null;

				var error = new ErrorViewModel()
				{
					ErrorFromWebApi = true,
					Exception = ex.ToString(),
					Message = ex.Message,
					StatusCode = 500,
					Title = ViewBag.Title
				};

				// Only administrators get the offending search field id and the log view id in
				// ViewBag; for other users both stay null, and everyone sees the message in the
				// 500SearchFieldException view.
				if (this.CurrentUserIsAdministrator)
				{
					ViewBag.SearchFieldId = ex.SearchFieldId;
					ViewBag.LogViewId = id;
				}

				ViewBag.ApiUrl = "";

				// 500
				Response.StatusCode = 500;

				return View("Error/500SearchFieldException", error);
			}
			catch (WebException wexceptionn)
			{
				// Minimum API call to check for fundamental health
				string urlWelcomeList = GetWebApiUri("api/logViews?includeDeleted=false&numberOfItems=50&page=1&byRole=true");

				// WebException is caught ahead of the general clause, so API transport errors go
				// to the web-exception helper and everything else to the 500 helper, each with the
				// same health-check URL.
				_log.Error("Error in Search", wexceptionn);

				// WebException
				return CreatePartialViewErrorFromWebException(wexceptionn, false
					, new List<string>() { urlWelcomeList });
			}
			catch (Exception ex)
			{
				// Minimum API call to check for fundamental health
				string urlWelcomeList = GetWebApiUri("api/logViews?includeDeleted=false&numberOfItems=50&page=1&byRole=true");

				_log.Error("Error in Search", ex);

				// Http500
				return CreatePartialViewError500FromException(ex, false, "Error in Search Form"
					, new List<string>() { urlWelcomeList });
			}
		}

		/// <summary>
		/// Shared 401 result for any failed permission check on a log view; the search-result paths
		/// pass noLayout true because they return partial fragments.
		/// </summary>
		private ActionResult UnauthorizedToAccessThisLogView(int id, bool noLayout = false)
		{
			ErrorViewModel viewmodel = new ErrorViewModel
			{
				ErrorFromWebApi = false,
				Exception = null,
				NoLayout = noLayout,
				StatusCode = 401,
				Title = "Unauthorized",
				Message = $"Unauthorized to access Log View with Id: {id}",
				ErrorFromUser = true
			};

			return View("Error/Index", viewmodel);
		}

		/// <summary>
		/// Breadcrumb for pages below a log view. The view is cached for 30 seconds under its API
		/// path as key, so repeated detail pages for one view share a request; with a null view
		/// only the Log root is returned.
		/// </summary>
		private List<BreadcrumbNode> GetLogViewBreadCrumb(int id, bool linkToView)
		{
			string getLogViewUri = $"api/LogViews/{id}";
			var logView = this._cache.GetOrAdd(getLogViewUri, () => GetData(getLogViewUri).ToObject<LogView>(), System.TimeSpan.FromSeconds(30));

			var breadcrumb = new List<BreadcrumbNode>
					{
						new BreadcrumbNode("Log", "/Log")
					};

			if (logView != null)
			{
				breadcrumb.Add(new BreadcrumbNode(logView.Name, $"/Log/LogView/{id}"));
			}

			return breadcrumb;
		}

		/// <summary>
		/// Serializes any object with Json.NET using a single quote as the quote character, then
		/// turns any double quote left in the output into &amp;#x22; so the text can sit inside a
		/// double-quoted HTML attribute.
		/// </summary>
		internal static string CreateSingleQuoteJson(object objectToSerialize)
		{
			var output = new StringBuilder();

			using (var writer = new StringWriter(output))
			{
				using (var jwriter = new JsonTextWriter(writer))
				{
					jwriter.QuoteChar = '\'';

					var serializer = new JsonSerializer();

					serializer.Serialize(jwriter, objectToSerialize);
				}
			}

			return output.ToString().Replace("\"", "&#x22;");
		}

		/// <summary>
		/// Captures the request's Windows identity on the calling thread because the lambda runs on
		/// a thread-pool task, where it impersonates that identity for the API calls. Throws when
		/// the API returns no view; TimeIntervals are fetched only when the view has a
		/// time-interval configuration.
		/// </summary>
		private async Task<LogView> GetLogViewIncludingTimeIntervals(int id)
		{
			var impersonatedUser = WindowsIdentity.GetCurrent();

			return await Task<LogView>.Factory.StartNew(() =>
			{
				// need to impersonate to fetch the config from the API
				using (impersonatedUser)
				using (impersonatedUser.Impersonate())
				{
					// Fetch Log View
					var logView = this.NAgent.Api.LogViews(id).Get<LogView>();

					if (logView == null)
					{
						throw new Exception($"Could not find Log View matching the provided id: {id}");
					}

					// Fetch Time Intervals
					if (logView.TimeIntervalConfig != null)
					{
						logView.TimeIntervalConfig.TimeIntervals = this.NAgent.Api.TimeIntervalConfigurations(logView.TimeIntervalConfig.TimeIntervalConfigId).TimeIntervals().Get<List<TimeInterval>>();
					}

					return logView;
				}
			});
		}

		/// <summary>
		/// Builds the object literal for a filter's field and, through the out parameters, literals
		/// for its main and post-group operators. The field is looked up by whichever id the filter
		/// sets, checked as search field, then event detail, then event comment; a filter with none
		/// of them yields the text null. All three results start as the text null.
		/// </summary>
		private string StringField(LogView logView, Filter filter, List<DisplayField> fields, out string mathematicalOperatorString, out string postGroupOperatorString
			, bool failSilently = false)
		{
			mathematicalOperatorString = "null";
			postGroupOperatorString = "null";
			string searchFieldString = "null";
			MathematicalOperator searchFieldMathematicalOperator = null;
			MathematicalOperator searchFieldPostOperator = null;
			DisplayFieldType displayFieldType = DisplayFieldType.EventDetail;
			if (filter.SearchFieldId != null)
			{
				displayFieldType = DisplayFieldType.SearchField;

				// A search field id missing from the display fields throws SearchFieldException
				// even when failSilently is set, because this happens before that check.
				var searchField = fields.SingleOrDefault(f => f.DisplayFieldType == DisplayFieldType.SearchField && f.SearchField.SearchFieldId.Value == filter.SearchFieldId.Value);
				if (searchField == null)
				{
					throw new SearchFieldException($"Missing or Deleted Search Field id '{filter.SearchFieldId}', please check with a Gallerel administrator to update the configuration of the Log View '{logView.Name}' with id {logView.LogViewId}")
					{
						DisplayFieldType = DisplayFieldType.SearchField,
						SearchFieldId = filter.SearchFieldId
					};
				}

				// Operators are matched by id against the field's own operator list; no match
				// leaves them null for the failSilently and exception checks below.
				searchFieldMathematicalOperator = searchField.SearchField.MathematicalOperators.SingleOrDefault(mo => mo.MathematicalOperatorId == filter.MathematicalOperatorId);
				searchFieldPostOperator = searchField.SearchField.MathematicalOperators.SingleOrDefault(mo => mo.MathematicalOperatorId == filter.PostGroupOperatorId);

				// Strings in the literal are single-quoted and passed through JsonSafe;
				// DisplayFieldType is written as 3 here, 1 for event details and 4 for event
				// comments.
				searchFieldString = "{DisplayFieldType:3,ArtifactRenaming:'" + JsonSafe(searchField.ArtifactRenaming) + "',"
								  + "SearchField:{"
								  + $"SearchFieldId:{searchField.SearchField.SearchFieldId.Value},"
								  + $"Name:'{JsonSafe(searchField.SearchField.Name)}',"
								  + $"SearchFieldDataType:{{SearchFieldDataTypeId:{searchField.SearchField.SearchFieldDataType.SearchFieldDataTypeId}}},"
								  + $"MathematicalOperators:[{MoString(searchField.SearchField.MathematicalOperators)}]"
								  + "}}";
			}
			else if (filter.EventDetailId != null)
			{
				displayFieldType = DisplayFieldType.EventDetail;

				var eventDetail = fields.SingleOrDefault(f => f.DisplayFieldType == DisplayFieldType.EventDetail && f.EventDetail.EventDetailId == filter.EventDetailId);

				searchFieldMathematicalOperator = eventDetail.EventDetail.MathematicalOperators.SingleOrDefault(mo => mo.MathematicalOperatorId == filter.MathematicalOperatorId);

				searchFieldPostOperator = eventDetail.EventDetail.MathematicalOperators.SingleOrDefault(mo => mo.MathematicalOperatorId == filter.PostGroupOperatorId);

				searchFieldString = "{DisplayFieldType:1,ArtifactRenaming:'" + JsonSafe(eventDetail.ArtifactRenaming) + "',"
								  + "EventDetail:{"
								  + $"EventDetailId:{eventDetail.EventDetail.EventDetailId},"
								  + $"Name:'{eventDetail.EventDetail.Name}',"
								  + $"DisplayName:'{JsonSafe(eventDetail.EventDetail.DisplayName)}',"
								  + $"SearchFieldDataType:{{SearchFieldDataTypeId:{eventDetail.EventDetail.SearchFieldDataType.SearchFieldDataTypeId} }},"
								  + $"MathematicalOperators:[{MoString(eventDetail.EventDetail.MathematicalOperators)}]"
								  + "}}";
			}
			else if (filter.EventCommentId != null)
			{
				displayFieldType = DisplayFieldType.EventComment;

				var eventComment = fields.SingleOrDefault(f => f.DisplayFieldType == DisplayFieldType.EventComment && f.EventComment.EventCommentId == filter.EventCommentId);

				searchFieldMathematicalOperator = eventComment.EventComment.MathematicalOperators.SingleOrDefault(mo => mo.MathematicalOperatorId == filter.MathematicalOperatorId);

				searchFieldPostOperator = eventComment.EventComment.MathematicalOperators.SingleOrDefault(mo => mo.MathematicalOperatorId == filter.PostGroupOperatorId);

				searchFieldString = "{DisplayFieldType:4,ArtifactRenaming:'" + JsonSafe(eventComment.ArtifactRenaming) + "',"
								  + "EventComment:{"
								  + $"EventCommentId:{eventComment.EventComment.EventCommentId},"
								  + $"Name:'{eventComment.EventComment.Name}',"
								  + $"DisplayName:'{JsonSafe(eventComment.EventComment.DisplayName)}',"
								  + $"SearchFieldDataType:{{SearchFieldDataTypeId:{eventComment.EventComment.SearchFieldDataType.SearchFieldDataTypeId} }},"
								  + $"MathematicalOperators:[{MoString(eventComment.EventComment.MathematicalOperators)}]"
								  + "}}";
			}

			// With failSilently the whole field becomes null when the main operator is not one of
			// the field's operators, or when a nonzero PostGroupOperatorId has no match; a
			// PostGroupOperatorId of 0 needs no post-group operator. Both out strings keep their
			// null text then.
			if (failSilently)
			{
				if (searchFieldString == null || searchFieldMathematicalOperator == null || (filter.PostGroupOperatorId != 0 && searchFieldPostOperator == null))
				{
					return "null";
				}
			}

			// Without failSilently the same two conditions throw MathematicalOperatorException
			// tagged with the field type found above.
			if (searchFieldMathematicalOperator == null)
			{
				throw new MathematicalOperatorException($"Missing Mathematical Operator, please check with a Gallerel administrator to update the configuration of the Log View '{logView.Name}' with id {logView.LogViewId}")
				{
					DisplayFieldType = displayFieldType
				};
			}
			else if (filter.PostGroupOperatorId != 0 && searchFieldPostOperator == null)
			{
				throw new MathematicalOperatorException($"Missing Post-group Operator, please check with a Gallerel administrator to update the configuration of the Log View '{logView.Name}' with id {logView.LogViewId}")
				{
					DisplayFieldType = displayFieldType
				};
			}

			// The main operator is written with IsPostGroup false and the post-group one with
			// true, whatever the operators' own flags say; postGroupOperatorString stays null text
			// when there is no post-group operator.
			mathematicalOperatorString = $"{{MathematicalOperatorId:{searchFieldMathematicalOperator.MathematicalOperatorId},"
				+ $"DisplayName:'{ JsonSafe(searchFieldMathematicalOperator.DisplayName) }',"
				+ $"SearchFieldDataTypeId:{ searchFieldMathematicalOperator.SearchFieldDataTypeId },"
				+ $"IsPostGroup:false}}";

			if (searchFieldPostOperator != null)
			{
				postGroupOperatorString = $"{{MathematicalOperatorId:{searchFieldPostOperator.MathematicalOperatorId},"
						+ $"DisplayName:'{ JsonSafe(searchFieldPostOperator.DisplayName) }',"
						+ $"SearchFieldDataTypeId:{ searchFieldPostOperator.SearchFieldDataTypeId },"
						+ $"IsPostGroup:true}}";
			}

			return searchFieldString;
		}

		/// <summary>
		/// Joins a field's operators into comma-separated object literals for a
		/// MathematicalOperators array, keeping each operator's own IsPostGroup flag; an empty list
		/// gives an empty string, so the caller writes [].
		/// </summary>
		private string MoString(IList<MathematicalOperator> mathematicalOperators)
		{
			var mos = mathematicalOperators.Select(mo => "{"
				+ $"MathematicalOperatorId:{mo.MathematicalOperatorId},"
				+ $"DisplayName:'{JsonSafe(mo.DisplayName)}',"
				+ $"SearchFieldDataTypeId:{mo.SearchFieldDataTypeId},"
				+ $"IsPostGroup:{(mo.IsPostGroup ? "true" : "false")}"
				+ "}").ToList();

			return string.Join(",", mos);
		}

		/// <summary>
		/// Only id 2 maps to OR; every other id, including 0 or unknown values, falls back to AND.
		/// </summary>
		private string StringLogicalOperator(int logicalOperatorId)
		{
			if (logicalOperatorId == 2)
			{
				return "LogicalOperator:{LogicalOperatorId:2,DisplayName:'OR'}";
			}

			// Default
			return "LogicalOperator:{LogicalOperatorId:1,DisplayName:'AND'}";
		}

		/// <summary>
		/// Flattens nested filter groups depth first: a group's own filters come before those of
		/// its subgroups, in list order, and a null list at any level adds nothing. Example: groups
		/// A(f1, subgroup B(f2)) and C(f3) give f1, f2, f3.
		/// </summary>
		public List<Filter> RecursiveGetFilters(List<FilterGroup> filterGroups)
		{
			var filters = new List<Filter>();

			if (filterGroups != null)
				foreach (var filterGroup in filterGroups)
				{
					if (filterGroup.Filters != null)
						filters.AddRange(filterGroup.Filters);

					filters.AddRange(RecursiveGetFilters(filterGroup.FilterGroups));
				}

			return filters;
		}

		/// <summary>
		/// Escapes text for a single-quoted literal inside a double-quoted HTML attribute.
		/// Backslashes are doubled first so the backslashes added for quotes are not doubled again;
		/// line breaks become spaces; quotes and angle brackets become escapes or entities. Null,
		/// empty or whitespace-only text returns an empty string. Example: O'Neil &lt;a&gt; becomes
		/// O\'Neil &amp;lt;a&amp;gt;.
		/// </summary>
		public static string JsonSafe(string text)
		{
			if (string.IsNullOrWhiteSpace(text))
			{
				return string.Empty;
			}

			return text.Replace("\\", "\\\\").Replace("\r\n", " ").Replace("\r", " ").Replace("\n", " ").Replace("'", "\\'").Replace("\"", "&quot;").Replace("<", "&lt;").Replace(">", "&gt;");
		}

		/// <summary>
		/// Prepares a print or CSV run from the search JSON. A printString of -1 or anything that
		/// is not a number means no cap, fetched 5000 items per request; a number n caps the
		/// download at NumberOfItems times the pages from the current page to n, with at least one
		/// page.
		/// </summary>
		private PrintInfo GetInfoForPrint(string searchJsonString, string printString, int logViewId, bool? displayCollapsed = null, bool? displayGroupSummary = null, bool? lazyLoading = null, long? groupNumber = null, string groupByValuesJson = null)
		{
			var print = new PrintInfo();

			print.PageSize = 5000;
			print.MaxNumberOfItemsToDownload = -1;
			print.FlowSearchJson = JsonConvert.DeserializeObject<FlowSearchJson>(searchJsonString);
			print.logViewId = logViewId;
			print.displayCollapsed = displayCollapsed;
			print.displayGroupSummary = displayGroupSummary;
			print.lazyLoading = lazyLoading;
			print.groupNumber = groupNumber;
			print.groupByValuesJson = groupByValuesJson;

			int pages;
			// Example: 50 items per page, Page 1 and print 3 give a cap of 150 fetched as one
			// request of 150; Page 2 and print 3 give a cap of 100 fetched as two pages of 50,
			// keeping page numbers aligned with the user's page size.
			if (int.TryParse(printString, out pages) && pages != -1)
			{
				print.MaxNumberOfItemsToDownload = (print.FlowSearchJson.NumberOfItems * Math.Max(1, 1 + pages - print.FlowSearchJson.Page));

				if (print.FlowSearchJson.Page == 1)
				{
					print.PageSize = Math.Min(print.PageSize, (int)print.MaxNumberOfItemsToDownload);
				}
				else
				{
					print.PageSize = print.FlowSearchJson.NumberOfItems;
				}
			}

			// The search sent to the API is rewritten to ask for PageSize items per page.
			print.FlowSearchJson.NumberOfItems = print.PageSize;

			return print;
		}

		/// <summary>
		/// Runs FlowSearchInternal repeatedly and hands each page to fetchCallback. Returns null
		/// when done, or the 401 view when a page comes back unauthorized, which callers return in
		/// place of their own result.
		/// </summary>
		private async Task<ActionResult> PerformPrint(PrintInfo pf, Action<FlowSearchResultViewModel> fetchCallback)
		{
			bool keepGoing = true;

			while (keepGoing)
			{
				// Each page is a separate search round trip; the page number is advanced after the
				// call so the next pass requests the following page of the same search. Groups are
				// asked for with their events (not lazily): print and CSV list every event.
				var model = await this.FlowSearchInternal(pf.logViewId, JsonConvert.SerializeObject(pf.FlowSearchJson), pf.displayCollapsed, pf.displayGroupSummary, false);

				pf.FlowSearchJson.Page++;

				if (model == null)
				{
					return UnauthorizedToAccessThisLogView(pf.logViewId, true);
				}
				else
				{
					fetchCallback(model);

					// A page shorter than PageSize is taken as the last; with a cap, the loop also
					// stops once the fetched count reaches it. Example: cap 100 and page size 50
					// stop after two full pages without a third request.
					keepGoing = model.Count == pf.PageSize;

					if (pf.MaxNumberOfItemsToDownload != -1)
					{
						pf.MaxNumberOfItemsToDownload -= model.Count;

						if (pf.MaxNumberOfItemsToDownload <= 0)
						{
							break;
						}
					}
				}
			}

			return null;
		}

		public async Task<ActionResult> FlowSearch(int logViewId
												   , string searchJson
												   , string print = null
												   , string csv = null
												   , bool? displayCollapsed = null
												   , bool? displayGroupSummary = null
												   , bool? lazyLoading = null
												   , long? groupNumber = null
												   , string groupByValuesJson = null
												   , string csvDelimeter = ";"
												  )
		{
			// This URL only feeds the health-check lists in the catch blocks; FlowSearchInternal
			// builds the same URL again for the real request.
			string urlSearch = $"api/Search/FlowSearch?logViewId={logViewId}&searchJson={Flurl.Url.Encode(searchJson)}";

			if (lazyLoading != null && lazyLoading.Value == true)
			{
				urlSearch += "&lazyLoading=true";
			}

			try
			{
				// csv is checked before print, so a request carrying both gets the CSV; empty, 0
				// or false disable either flag, and any other value goes to GetInfoForPrint as the
				// page count.
				if (String.IsNullOrEmpty(csv) == false && csv != "0" && csv != "false")
				{
					// Handle CSV Output

					DownloadHandler dh = new DownloadHandler();

					CsvWriter csvWriter;
					StringWriter csvString = new StringWriter();

					csvWriter = null;

					var pf = this.GetInfoForPrint(searchJson, csv, logViewId, displayCollapsed, displayGroupSummary, lazyLoading, groupNumber, groupByValuesJson);

					var redirect = await this.PerformPrint(pf, (model) =>
					{
						// The CSV writer is created from the first page's model, so BeginCSV runs
						// once and every page, the first included, is then appended through the
						// same writer into csvString.
						if (csvWriter == null)
						{
							csvWriter = dh.BeginCSV(model, csvString, csvDelimeter);
						}

						dh.AppendCSV(model, csvWriter);
					});

					if (redirect != null)
					{
						return redirect;
					}

					return dh.DownloadCSV(csvString);
				}
				else if (String.IsNullOrEmpty(print) == false && print != "0" && print != "false")
				{
					var pf = this.GetInfoForPrint(searchJson, print, logViewId, displayCollapsed, displayGroupSummary, lazyLoading, groupNumber, groupByValuesJson);

					FlowSearchResultViewModel resultModel = null;

					// The first page becomes the result model and later pages are merged into it,
					// keeping its lazy group-by, group-by or flat shape.
					var redirect = await this.PerformPrint(pf, (model) => {
						// Only the row lists are merged; Count, statistics and
						// NumberOfSearchResults stay those of the first page.
						if (resultModel == null)
						{
							resultModel = model;
						}
						else if (resultModel.IsSearchResultLazyGroupBy)
						{
							resultModel.SearchResultLazyGroupBy.AddRange(model.SearchResultLazyGroupBy);
							resultModel.SearchResultLazyGroupBySearchJson.AddRange(model.SearchResultLazyGroupBySearchJson);
						}
						else if (resultModel.IsSearchResultGroupBy)
						{
							resultModel.SearchResultGroupBy.AddRange(model.SearchResultGroupBy);
						}
						else
						{
							resultModel.SearchResult.AddRange(model.SearchResult);
						}
					});

					if (redirect != null)
					{
						return redirect;
					}

					return PartialView("Log/FlowSearchResultPrint", resultModel);
				}

				// Normal path: a single page, with lazyLoading passed on as given.
				FlowSearchResultViewModel model = await this.FlowSearchInternal(logViewId, searchJson, displayCollapsed, displayGroupSummary, lazyLoading);

				if (model == null)
				{
					return UnauthorizedToAccessThisLogView(logViewId, true);
				}

				// A groupNumber means one group's events are requested and the group partial is
				// rendered; group-by values come from groupByValuesJson, and a value that cannot
				// be parsed is ignored, leaving an empty list.
				if (groupNumber.HasValue)
				{
					model.GroupByValues = new List<FlowSearchGroupByWithValue>();

					if (!string.IsNullOrWhiteSpace(groupByValuesJson))
					{
						try
						{
							model.GroupByValues = JsonConvert.DeserializeObject<List<FlowSearchGroupByWithValue>>(groupByValuesJson);
						}
						catch
						{ }
					}

					model.GroupNumber = groupNumber.Value;

					return PartialView("Log/FlowSearchResultGroup", model);
				}

				return PartialView("Log/FlowSearchResult", model);
			}
			catch (WebException e)
			{
				// Both catch blocks offer the search URL plus the view's search-field and view
				// URLs for health checking; only the general case is logged here.
				var urlsForApiHealthCheck = new List<string>
				{
					this.GetWebApiUri(urlSearch),
					this.GetWebApiUri($"api/LogViews/{logViewId}/SearchFields/"),
					this.GetWebApiUri($"api/LogViews/{logViewId}")
				};

				return CreatePartialViewErrorFromWebException(e, false, urlsForApiHealthCheck);
			}
			catch (Exception e)
			{
				// Minimum API call to check for fundamental health
				var urlsForApiHealthCheck = new List<string>
				{
					this.GetWebApiUri(urlSearch),
					this.GetWebApiUri($"api/LogViews/{logViewId}/SearchFields/"),
					this.GetWebApiUri($"api/LogViews/{logViewId}")
				};

				var serializedUrls = Newtonsoft.Json.JsonConvert.SerializeObject(urlsForApiHealthCheck);

				_log.Error("Error in Search Result, API: " + serializedUrls, e);

				// Http500
				return CreatePartialViewError500FromException(e, false, "Error in Search Result", urlsForApiHealthCheck);
			}
		}

		/// <summary>
		/// Fetches one page of results and builds the result view model; returns null when the log
		/// view is not permitted, which callers map to the 401 view. The search, the view with all
		/// display fields and all fields are requested concurrently.
		/// </summary>
		private async Task<FlowSearchResultViewModel> FlowSearchInternal(int logViewId, string searchJson, bool? displayCollapsed = null, bool? displayGroupSummary = null, bool? lazyLoading = null)
		{
			string urlSearch = $"api/Search/FlowSearch?logViewId={logViewId}&searchJson={Flurl.Url.Encode(searchJson)}";

			// lazyLoading is set to false when it is not true, so the copy URL below always
			// carries an explicit lazyLoading value.
			if (lazyLoading != null && lazyLoading.Value == true)
			{
				urlSearch += "&lazyLoading=true";
			}
			else
			{
				lazyLoading = false;
			}

			// The search JSON is parsed here too, for the group-by, filter and display settings
			// that shape columns and result type; invalid JSON throws before any request starts.
			FlowSearchJson flowSearchJson = JsonConvert.DeserializeObject<FlowSearchJson>(searchJson);

			var searchResultTask = GetDataAndHeadersAsAsync(urlSearch);

			var getLogViewTask = GetDataAsAsync($"api/LogViews/{logViewId}?allDisplayFields=true");

			var displayFieldsTask = GetDataAsAsync($"api/LogViews/{logViewId}/Fields?includeAll=true");

			await Task.WhenAll(new Task[] { getLogViewTask, searchResultTask, displayFieldsTask });

			var logView = getLogViewTask.Result.ToObject<LogView>();

			if (logView.IsPermitted(PermissionObjectTypes.LogView))
			{
				var displayFields = displayFieldsTask.Result.ToObject<List<DisplayField>>();

				string headerString = "";

				bool groupHeaderLastEvent = flowSearchJson.GroupHeaderLastEvent;

				// A view with locked group-by fields supplies displayCollapsed and
				// displayGroupSummary when the caller left them null and always overrides
				// groupHeaderLastEvent; searches inside a group (IsPartOfGroup) are left as they
				// are.
				if (logView.LockGroupByFields && logView.GroupByFields != null && logView.GroupByFields.Count > 0 && flowSearchJson.IsPartOfGroup == false)
				{
					if (displayCollapsed == null)
						displayCollapsed = logView.GroupDisplayCollapsed;

					if (displayGroupSummary == null)
						displayGroupSummary = logView.GroupDisplaySummary;

					groupHeaderLastEvent = logView.GroupHeaderLastEvent;
				}

				// headerString adds settings to CopyUrl; groupHeaderLastEvent and
				// groupSortByDescending appear only when false. Example: displayCollapsed true, no
				// lazy loading, header last event true and sort descending false give
				// &displayCollapsed=true&lazyLoading=false&groupSortByDescending=false.
				if (displayCollapsed != null)
					headerString += "&displayCollapsed=" + displayCollapsed.Value.ToString().ToLower();

				if (displayGroupSummary != null)
					headerString += "&displayGroupSummary=" + displayGroupSummary.Value.ToString().ToLower();

				if (lazyLoading != null)
					headerString += "&lazyLoading=" + lazyLoading.Value.ToString().ToLower();

				if (!groupHeaderLastEvent)
					headerString += "&groupHeaderLastEvent=false";

				if (!flowSearchJson.GroupSortByDescending)
					headerString += "&groupSortByDescending=false";

				var model = new FlowSearchResultViewModel
				{
					LogView = logView,
					ActiveSearchFields = new List<SearchFieldConfiguration>(),
					CopyApiUrl = this.WebClientUrl.AbsoluteUri + urlSearch,
					CopyUrl = this.WebClientUrl.AbsoluteUri + $"Log/LogView/{logViewId}?searchJson={Flurl.Url.Encode(searchJson)}{headerString}",
					DisplayCollapsed = displayCollapsed,
					DisplayGroupSummary = displayGroupSummary,
					GroupCountFilter = flowSearchJson.GroupCountFilter,
					GroupHeaderLastEvent = groupHeaderLastEvent
				};

				// Advanced uses the view's customized columns and DisplayFieldConfiguration its
				// configured display fields, both ordered by Order; any other setting builds the
				// default set below.
				if (logView.ShowCustomizedColumns == CustomizedColumsConfigurationType.Advanced)
				{
					model.Columns = logView.CustomizedColumns.OrderBy(cc => cc.Order).ToList();
				}
				else if (logView.ShowCustomizedColumns == CustomizedColumsConfigurationType.DisplayFieldConfiguration)
				{
					model.Columns = logView.CustomizedColumnsDisplayFieldConfiguration.DisplayFields.OrderBy(cc => cc.Order).ToList();
				}
				else
				{
					// Default columns take Order 0 to 4; further fields are numbered from 5 and
					// LogText is placed last.
					model.Columns = new List<DisplayField>
					{
						new DisplayField() {
							Order = 0,
							DisplayFieldType = DisplayFieldType.EventDetail,
							EventDetail = new EventDetail
							{
								Name = "LogDateTime",
								DisplayName = "Log Date Time",
							}
						},
						new DisplayField() {
							Order = 1,
							DisplayFieldType = DisplayFieldType.EventDetail,
							EventDetail = new EventDetail
							{
								Name = "ProcessingState",
								DisplayName = "State",
							}
						},
						new DisplayField() {
							Order = 2,
							DisplayFieldType = DisplayFieldType.Repository,
							Repository = new Repository()
							{
								Name = "MessageType",
								DisplayName = "Message Type",
							}
						},
						new DisplayField() {
							Order = 3,
							DisplayFieldType = DisplayFieldType.Repository,
							Repository = new Repository()
							{
								Name = "EndPoint",
								DisplayName = "End Point",
							}
						},
						new DisplayField() {
							Order = 4,
							DisplayFieldType = DisplayFieldType.EventDetail,
							EventDetail = new EventDetail
							{
								Name = "EndPointDirection",
								DisplayName = "Direction",
							}
						}
					};

					// A filter counts as active when it has a non-blank value or uses an operator
					// named Empty or Not Empty, which need no value; operators are matched by id.
					var noValueMathematicalOperators = CommonApiHelper.GetMathematicalOperators().Where(mo => mo.DisplayName == "Empty" || mo.DisplayName == "Not Empty").ToList();

					var searchFilters = FilterRecursive(flowSearchJson.FilterGroups).Where(f =>
					{
						if (String.IsNullOrWhiteSpace(f.Value) == false)
						{
							return true;
						}

						return noValueMathematicalOperators.Any(mo => mo.MathematicalOperatorId == f.MathematicalOperatorId);
					}).ToList();

					int order = 5;
					// Fields are visited by Order then Name, and each added field's Order is
					// overwritten with the running counter, so the DisplayField objects from the
					// API are changed in place.
					foreach (var displayField in displayFields.OrderBy(df => df.Order).ThenBy(df => df.Name))
					{
						if (displayField.DisplayFieldType == DisplayFieldType.EventDetail)
						{
							// These names are either default columns or LogText, which is appended
							// at the end, so they are not added here; MessageTypeName is skipped
							// as well.
							if (displayField.EventDetail.Name == "LogDateTime" || displayField.EventDetail.Name == "ProcessingState" || displayField.EventDetail.Name == "EndPointDirection" || displayField.EventDetail.Name == "LogText" || displayField.EventDetail.Name == "MessageTypeName") // those above already configured
							{
								// continue!
							}
							else
							{
								// In a view that is not a system property every event detail is
								// shown except LocalInterchangeId, LogStatusId and SequenceNo; in
								// a system-property view an event detail appears only when an
								// active filter or the search's group-by uses it.
								var showField = !logView.IsSystemProperty;

								if (showField && (displayField.EventDetail.Name == "LocalInterchangeId" || displayField.EventDetail.Name == "LogStatusId" || displayField.EventDetail.Name == "SequenceNo"))
								{
									showField = false;
								}

								if (showField || searchFilters.Any(f => f.Type == FilterType.EventDetail && f.Id == displayField.EventDetail.EventDetailId) || (flowSearchJson.GroupBy != null && flowSearchJson.GroupBy.Any(g => g.Type == FilterType.EventDetail && g.Id == displayField.EventDetail.EventDetailId)))
								{
									// only add if not already added!
									if (model.Columns.Any(c => c.DisplayFieldType == DisplayFieldType.EventDetail
																&& c.EventDetail.EventDetailId == displayField.EventDetail.EventDetailId) == false)
									{
										displayField.Order = order++;
										model.Columns.Add(displayField);
									}
								}
							}
						}
						else if (displayField.DisplayFieldType == DisplayFieldType.SearchField)
						{
							// Search fields, and event comments below, follow the same rule
							// without exceptions: all are shown unless the view is a system
							// property, and then only those used by an active filter or group-by;
							// an id already among the columns is not added again.
							if (logView.IsSystemProperty == false || searchFilters.Any(f => f.Type == FilterType.SearchField && f.Id == displayField.SearchField.SearchFieldId) || (flowSearchJson.GroupBy != null && flowSearchJson.GroupBy.Any(g => g.Type == FilterType.SearchField && g.Id == displayField.SearchField.SearchFieldId)))
							{
								// only add if not already added!
								if (model.Columns.Any(c => c.DisplayFieldType == DisplayFieldType.SearchField
															&& c.SearchField.SearchFieldId == displayField.SearchField.SearchFieldId) == false)
								{
									displayField.Order = order++;
									model.Columns.Add(displayField);
								}
							}
						}
						else if (displayField.DisplayFieldType == DisplayFieldType.EventComment)
						{
							if (logView.IsSystemProperty == false || searchFilters.Any(f => f.Type == FilterType.EventComment && f.Id == displayField.EventComment.EventCommentId) || (flowSearchJson.GroupBy != null && flowSearchJson.GroupBy.Any(g => g.Type == FilterType.EventComment && g.Id == displayField.EventComment.EventCommentId)))
							{
								// only add if not already added!
								if (model.Columns.Any(c => c.DisplayFieldType == DisplayFieldType.EventComment
															&& c.EventComment.EventCommentId == displayField.EventComment.EventCommentId) == false)
								{
									displayField.Order = order++;
									model.Columns.Add(displayField);
								}
							}
						}
					}

					// EventDetailLogText is always added last
					model.Columns.Add(new DisplayField()
					{
						Order = order,
						DisplayFieldType = DisplayFieldType.EventDetail,
						EventDetail = new EventDetail
						{
							Name = "LogText",
							DisplayName = "Log Text",
						}
					});
				}

				Pagination pagination;

				// Create some basic statistics
				if (flowSearchJson.IsPartOfGroup == false && (flowSearchJson.GroupBy != null || (logView.LockGroupByFields && logView.GroupByFields != null && logView.GroupByFields.Count > 0)))
				{
					// For Builtin
					if (logView.LockGroupByFields && logView.GroupByFields != null && logView.GroupByFields.Count > 0 && flowSearchJson.IsPartOfGroup == false)
					{
						model.GroupByField = new List<DisplayField>();

						foreach (var groupByField in logView.GroupByFields)
						{
							// The field's DisplayFieldType is cast to FilterType to pick the
							// lookup by id; kinds other than the three listed add nothing.
							switch ((FilterType)groupByField.DisplayFieldType)
							{
								case FilterType.EventDetail:
									model.GroupByField.Add(displayFields.FirstOrDefault(df => df.DisplayFieldType == DisplayFieldType.EventDetail && df.EventDetail.EventDetailId == groupByField.EventDetail.EventDetailId));
									break;
								case FilterType.SearchField:
									model.GroupByField.Add(displayFields.FirstOrDefault(df => df.DisplayFieldType == DisplayFieldType.SearchField && df.SearchField.SearchFieldId == groupByField.SearchField.SearchFieldId));
									break;
								case FilterType.EventComment:
									model.GroupByField.Add(displayFields.FirstOrDefault(df => df.DisplayFieldType == DisplayFieldType.EventComment && df.EventComment.EventCommentId == groupByField.EventComment.EventCommentId));
									break;
							}
						}
					}
					// Users own Group By
					else if (flowSearchJson.GroupBy.Count > 0)
					{
						model.GroupByField = new List<DisplayField>();

						foreach (var groupBy in flowSearchJson.GroupBy)
						{
							var type = groupBy.Type;
							var groupById = groupBy.Id;

							if (type == FilterType.EventDetail)
							{
								var df = displayFields.FirstOrDefault(df => df.DisplayFieldType == DisplayFieldType.EventDetail && df.EventDetail.EventDetailId == groupById);

								if (df != null)
								{
									model.GroupByField.Add(df);
								}
								else
								{
									_log.Error($"Could not find Event Detail Id: {groupById} to group by");
								}
							}
							else if (type == FilterType.SearchField)
							{
								var df = displayFields.FirstOrDefault(df => df.DisplayFieldType == DisplayFieldType.SearchField && df.SearchField.SearchFieldId == groupById);

								if (df != null)
								{
									model.GroupByField.Add(df);
								}
								else
								{
									_log.Error($"Could not find Search Field Id: {groupById} to group by");
								}
							}
							else if (type == FilterType.EventComment)
							{
								var df = displayFields.FirstOrDefault(df => df.DisplayFieldType == DisplayFieldType.EventComment && df.EventComment.EventCommentId == groupById);

								if (df != null)
								{
									model.GroupByField.Add(df);
								}
								else
								{
									_log.Error($"Could not find Event Comment Id: {groupById} to group by");
								}
							}
						}
					}

					// Lazy grouping applies when the view locks group-by with lazy loading or the
					// request asks for it; groups are read as FlowSearchResultLazyGroupBy with
					// event counts from NumberOfEvents, and a null result becomes an empty list.
					if ((logView.LockGroupByFields && logView.GroupByLazyLoading) || (lazyLoading != null && lazyLoading.Value == true))
					{
						var resultLazyGroupBy = searchResultTask.Result.ApiCollection.ToObject<List<FlowSearchResultLazyGroupBy>>(out pagination) ?? new List<FlowSearchResultLazyGroupBy>();

						model.SearchResultLazyGroupBy = resultLazyGroupBy;
						model.IsSearchResultGroupBy = true;
						model.IsSearchResultLazyGroupBy = true;
						model.Count = resultLazyGroupBy.Count;
						model.EventsCount = resultLazyGroupBy.Sum(sr => sr.NumberOfEvents);

						model.SearchResultLazyGroupBySearchJson = new List<string>();

						// For each item, the searchJson query value of every events link named
						// next is kept, in item order, with double quotes turned into &#x22; for
						// use in an HTML attribute.
						foreach (var item in searchResultTask.Result.ApiCollection.Collection.Items)
						{
							foreach (var kv in item.Links)
							{
								if (kv.Rel == "events")
								{
									if (kv.Name == "next")
									{
										var queryParameters = HttpUtility.ParseQueryString(kv.Href.Query);
										var searchJsonFromLazyLoad = queryParameters["searchJson"];
										model.SearchResultLazyGroupBySearchJson.Add(searchJsonFromLazyLoad.Replace("\"", "&#x22;"));
									}
								}
							}
						}

						SetStatistics(searchResultTask, model, pagination);
					}
					else
					{
						var resultGroupBy = searchResultTask.Result.ApiCollection.ToObject<List<FlowSearchResultGroupBy>>(out pagination) ?? new List<FlowSearchResultGroupBy>();

						model.SearchResultGroupBy = resultGroupBy;
						model.IsSearchResultGroupBy = true;
						model.Count = resultGroupBy.Count;
						model.EventsCount = resultGroupBy.Sum(sr => sr.Events.Count);

						// Grouped results carry their events; each event with a message type gets
						// that type's stylesheets from the cached lookup.
						foreach (var grp in model.SearchResultGroupBy)
						{
							foreach (var e in grp.Events)
							{
								if (e.MessageType != null)
								{
									e.MessageType.Stylesheets = this.GetStylesheetsForMessageType(e.MessageTypeId);
								}
							}
						}

						SetStatistics(searchResultTask, model, pagination);
					}
				}
				else
				{
					// Flat results: TotalEventsCount is just this page's count, since
					// SetStatistics, which reads the total header, is not called here.
					var result = searchResultTask.Result.ApiCollection.ToObject<List<FlowSearchResultEvent>>(out pagination) ?? new List<FlowSearchResultEvent>();

					model.SearchResult = result;
					model.IsSearchResultGroupBy = false;
					model.Count = result.Count;
					model.TotalEventsCount = (long)result.Count;

					foreach (var e in model.SearchResult)
					{
						if (e.MessageType != null)
						{
							e.MessageType.Stylesheets = this.GetStylesheetsForMessageType(e.MessageTypeId);
						}
					}
				}

				// pagination is always assigned by whichever ToObject branch ran above.
				model.NumberOfSearchResults = pagination;

				return model;
			}
			else
			{
				// Unauthorized
				return null;
			}
		}

		/// <summary>
		/// Reads the total events header into TotalEventsCount when present and numeric, otherwise
		/// keeps the value already set. Statistics are built only when the page has at least one
		/// group: elapsed time per group, events per group on this page and overall, and the group
		/// count filter.
		/// </summary>
		private static void SetStatistics(Task<ApiCollectionAndHeaders> searchResultTask, FlowSearchResultViewModel model, Pagination numberOfSearchResults)
		{
			// Events on all pages 
			{
				long totalEventsCount;

				var headerValue = searchResultTask.Result.Headers["X-Total-Number-Of-Events"];

				if (headerValue != null && long.TryParse(headerValue, out totalEventsCount))
				{
					model.TotalEventsCount = totalEventsCount;
				}
			}

			// Statistics
			{
				model.Statistics = new();

				// Only when we have GroupByValues
				if ((model.SearchResultGroupBy != null && model.SearchResultGroupBy.Count > 0)
				 || (model.SearchResultLazyGroupBy != null && model.SearchResultLazyGroupBy.Count > 0))
				{
					// Elapsed time counts only groups with more than one event, while the average
					// divides by every group on the page. Example: 3 events over 2s, 1 event, and
					// 2 events over 4s give min 2s, max 4s and average 6s / 3 = 2s; events per
					// group give min 1, max 3, average 2.
					long eventsOnThisPageSummarized = 0;
					long eventsOnThisPageMin = 0;
					long eventsOnThisPageMax = 0;
					TimeSpan timeSpanSummarized = new TimeSpan();
					// MaxValue and MinValue are sentinels: if no group has two or more events, min
					// and max stay at them and show N/A.
					TimeSpan timeSpanMin = TimeSpan.MaxValue;
					TimeSpan timeSpanMax = TimeSpan.MinValue;

					if (model.SearchResultGroupBy != null)
					{
						eventsOnThisPageSummarized = model.SearchResultGroupBy.Sum(sr => sr.Events.Count);

						eventsOnThisPageMin = model.SearchResultGroupBy.Min(sr => sr.Events.Count);

						eventsOnThisPageMax = model.SearchResultGroupBy.Max(sr => sr.Events.Count);

						foreach (var group in model.SearchResultGroupBy)
						{
							if (group.Events.Count > 1)
							{
								TimeSpan diff = LogController.GetTimeDiffrence(group);

								timeSpanSummarized = timeSpanSummarized.Add(diff);

								if (diff < timeSpanMin)
								{
									timeSpanMin = diff;
								}

								if (diff > timeSpanMax)
								{
									timeSpanMax = diff;
								}
							}
						}
					}

					if (model.SearchResultLazyGroupBy != null)
					{
						eventsOnThisPageSummarized = model.SearchResultLazyGroupBy.Sum(sr => sr.NumberOfEvents);

						eventsOnThisPageMin = model.SearchResultLazyGroupBy.Min(sr => sr.NumberOfEvents);

						eventsOnThisPageMax = model.SearchResultLazyGroupBy.Max(sr => sr.NumberOfEvents);

						foreach (var group in model.SearchResultLazyGroupBy)
						{
							if (group.NumberOfEvents > 1)
							{
								TimeSpan diff = group.LastLogDateTime - group.FirstLogDateTime;

								timeSpanSummarized = timeSpanSummarized.Add(diff);

								if (diff < timeSpanMin)
								{
									timeSpanMin = diff;
								}

								if (diff > timeSpanMax)
								{
									timeSpanMax = diff;
								}
							}
						}
					}

					// Show Stats
					model.Statistics.Add(new FlowSearchStatisticViewModel()
					{
						Name = $"Elapsed Time on this page",
						Min = timeSpanMin != TimeSpan.MaxValue ? timeSpanMin.ToReadableString() : "N/A",
						Max = timeSpanMax != TimeSpan.MinValue ? timeSpanMax.ToReadableString() : "N/A",
						Avg = model.Count != 0 ? (TimeSpan.FromMilliseconds(timeSpanSummarized.TotalMilliseconds / model.Count).ToReadableString()) : "N/A"
					});

					model.Statistics.Add(new FlowSearchStatisticViewModel()
					{
						Name = $"Events per Group on this page",
						Min = eventsOnThisPageMin.ToString(),
						Max = eventsOnThisPageMax.ToString(),
						Avg = $"{Math.Round(((double)eventsOnThisPageSummarized / (double)model.Count), 1)}"
					});

					// Group size extremes across all pages come from the X-Max and X-Min headers;
					// a missing or non-numeric value shows N/A.
					long? maxNumberOfEventInGroups = null;

					var headerValue = searchResultTask.Result.Headers["X-Max-Number-Of-Events-Per-Group"];

					if (headerValue != null)
					{
						long maxNumberOfEventInGroup;

						if (long.TryParse(headerValue, out maxNumberOfEventInGroup))
						{
							maxNumberOfEventInGroups = maxNumberOfEventInGroup;
						}
					}

					long? minNumberOfEventInGroups = null;

					headerValue = searchResultTask.Result.Headers["X-Min-Number-Of-Events-Per-Group"];

					if (headerValue != null)
					{
						long minNumberOfEventInGroup;

						if (long.TryParse(headerValue, out minNumberOfEventInGroup))
						{
							minNumberOfEventInGroups = minNumberOfEventInGroup;
						}
					}

					// The overall average divides the total events header value by the total
					// number of groups in pagination.
					model.Statistics.Add(new FlowSearchStatisticViewModel()
					{
						Name = $"Events per Group",
						Min = minNumberOfEventInGroups.HasValue ? minNumberOfEventInGroups.ToString() : "N/A",
						Max = maxNumberOfEventInGroups.HasValue ? maxNumberOfEventInGroups.ToString() : "N/A",
						Avg = $"{Math.Round(((double)model.TotalEventsCount / (double)numberOfSearchResults.TotalNumberOfItemsAvailable), 1)}"
					});

					if (model.SearchResultGroupBy != null || model.SearchResultLazyGroupBy != null)
					{
						// Show Group Count Filter only if not 0..0
						if (model.GroupCountFilter.From != 0 || model.GroupCountFilter.To != 0)
						{
							model.Statistics.Add(new FlowSearchStatisticViewModel()
							{
								Name = $"Group count filter",
								Min = model.GroupCountFilter.From.ToString(),
								Max = model.GroupCountFilter.To.ToString(),
								Avg = ""
							});
						}
					}
				}
			}
		}

		/// <summary>
		/// Span between the earliest and latest LogDateTime in a group; a single-event group gives
		/// zero, and the caller only passes groups with more than one event.
		/// </summary>
		public static TimeSpan GetTimeDiffrence(FlowSearchResultGroupBy group)
		{
			var minLogDateTime = group.Events.Min(e => e.LogDateTime);

			var maxLogDateTime = group.Events.Max(e => e.LogDateTime);

			return maxLogDateTime - minLogDateTime;
		}

		/// <summary>
		/// Same depth-first flattening as RecursiveGetFilters, for the search JSON's filter groups;
		/// used to find active filters when building default columns.
		/// </summary>
		private List<FlowSearchFilter> FilterRecursive(List<FlowSearchFilterGroup> filterGroups)
		{
			var filters = new List<FlowSearchFilter>();

			if (filterGroups != null)
			{
				foreach (var filterGroup in filterGroups)
				{
					if (filterGroup.Filters != null)
					{
						filters.AddRange(filterGroup.Filters);
					}

					if (filterGroup.FilterGroups != null)
					{
						filters.AddRange(FilterRecursive(filterGroup.FilterGroups));
					}
				}
			}

			return filters;
		}

		/// <summary>
		/// Shows several events together. events is a JSON list of event and log database ids; one
		/// FlowEvent request per item starts at once alongside the log view, results are read only
		/// after the permission check, and they keep the input order.
		/// </summary>
		public async Task<ActionResult> ViewFlow(int logViewId, string events)
		{
			var eventItems = JsonConvert.DeserializeObject<List<EventItem>>(events);

			var logViewTask = GetDataAsAsync($"api/logViews/{logViewId}");
			var tasks = new List<Task<ApiCollection>>();

			foreach (var eventItem in eventItems)
			{
				var task = GetDataAsAsync($"api/Search/FlowEvent?eventId={eventItem.EventId}&logViewId={logViewId}&logDatabaseId={eventItem.LogDatabaseId}");
				tasks.Add(task);
			}

			// Only the log view is awaited before the permission check; the event requests keep
			// running meanwhile.
			await Task.WhenAll(new Task[] { logViewTask });

			var logView = logViewTask.Result.ToObject<LogView>();

			if (logView.IsPermitted(PermissionObjectTypes.LogView))
			{
				await Task.WhenAll(tasks);

				var viewModel = new ViewFlowViewModel();

				foreach (var task in tasks)
				{
					var flowEvent = task.Result.ToObject<FlowEventDetailsEvent>();
					viewModel.Events.Add(flowEvent);
				}

				ViewBag.logViewId = logViewId;

				return View(viewModel);
			}

			return UnauthorizedToAccessThisLogView(logViewId, false);
		}

		/// <summary>
		/// Full-page event details. The breadcrumb is built before the try, so a failure loading
		/// the log view for it is not handled here; any failure loading the event itself renders
		/// ViewDetailsNoEvent.
		/// </summary>
		public async Task<ActionResult> ViewDetails(int logViewId, Guid eventId, int logDatabaseId)
		{
			ViewBag.eventId = eventId;
			ViewBag.logViewId = logViewId;
			ViewBag.logDatabaseId = logDatabaseId;

			var breadcrumb = GetLogViewBreadCrumb(logViewId, false);
			breadcrumb.Add(new BreadcrumbNode("Event Details"));

			ViewBag.Breadcrumb = BreadcrumbAttribute.ConvertBreadcrumb(breadcrumb, this.WebClientUrl);

			try
			{
				var viewModel = await this.GetFlowEventViewModel(logViewId, eventId, logDatabaseId);

				// With no search field values the additional-fields tab is marked active;
				// otherwise the view gets the count of values that are neither Shared nor
				// PendingShare.
				if (viewModel.FlowEvent.EventDetailsSearchFields == null || viewModel.FlowEvent.EventDetailsSearchFields.Count == 0)
				{
					ViewBag.additionalFieldsActive = "active";
					ViewBag.VisibleSearchFieldValues = 0;
				}
				else
				{
					ViewBag.VisibleSearchFieldValues = viewModel.FlowEvent.EventDetailsSearchFields.Where(sf => sf.SearchFieldState.HasFlag(FlowEventDetailsSearchFieldState.Shared) == false && sf.SearchFieldState.HasFlag(FlowEventDetailsSearchFieldState.PendingShare) == false).Sum(sf => sf.TotalNumberOfSearchFieldValues);
				}

				return View(viewModel);
			}
			catch
			{
				return PartialView("ViewDetailsNoEvent");
			}
		}

		/// <summary>
		/// Event details as a partial: header selects the full partial, otherwise the no-header
		/// variant gets the group number and an mb-1 margin class. Failures are logged as warnings
		/// and rendered as a 500 partial.
		/// </summary>
		public async Task<ActionResult> FlowEvent(int logViewId, Guid eventId, int logDatabaseId, long? flowSearchGroup = null, bool header = true, string tab = null)
		{
			try
			{
				var viewModel = await this.GetFlowEventViewModel(logViewId, eventId, logDatabaseId);

				if (viewModel.FlowEvent.EventDetailsSearchFields == null || viewModel.FlowEvent.EventDetailsSearchFields.Count == 0)
				{
					ViewBag.additionalFieldsActive = "active";
					ViewBag.VisibleSearchFieldValues = 0;
				}
				else
				{
					ViewBag.VisibleSearchFieldValues = viewModel.FlowEvent.EventDetailsSearchFields.Where(sf => sf.SearchFieldState.HasFlag(FlowEventDetailsSearchFieldState.Shared) == false && sf.SearchFieldState.HasFlag(FlowEventDetailsSearchFieldState.PendingShare) == false).Sum(sf => sf.TotalNumberOfSearchFieldValues);
				}

				// One tuple per integration: its id and name, ids of the event's services linked
				// to it, the system ids of those services, and the message type and endpoint ids,
				// with -1 where the event has none.
				ViewBag.Integrations = viewModel.FlowEvent.Integrations.Select((i) =>
				{
					int integrationId = (int)i.IntegrationId;

					string name = i.Name;

					var serviceIds = viewModel.FlowEvent.Services.Where(s => s.Integrations.Any(ii => ii.IntegrationId == i.IntegrationId) && s.ServiceId.HasValue).Select(s => s.ServiceId.Value).ToList();
					var systemIds = viewModel.FlowEvent.Services.Where(s => s.Integrations.Any(ii => ii.IntegrationId == i.IntegrationId) && s.System != null && s.System.SystemId.HasValue).Select(s => s.System.SystemId.Value).ToList();

					int messageTypeId = (viewModel.FlowEvent.MessageType != null && viewModel.FlowEvent.MessageType.MessageTypeId.HasValue ? viewModel.FlowEvent.MessageType.MessageTypeId.Value : -1);

					int endPointId = (viewModel.FlowEvent.EndPoint != null && viewModel.FlowEvent.EndPoint.EndPointId.HasValue ? viewModel.FlowEvent.EndPoint.EndPointId.Value : -1);

					return new Tuple<int, string, List<int>, List<int>, int, int>(integrationId, name, serviceIds, systemIds, messageTypeId, endPointId);

				}).ToList();

				if (header)
				{
					// Normal
					return this.PartialView("Log/FlowEvent", viewModel);
				}

				viewModel.FlowSearchGroup = flowSearchGroup;

				viewModel.Margin = "mb-1";

				// No header. Used in LogView
				return this.PartialView("Log/FlowEventNoHeader", viewModel);
			}
			catch (Exception ex)
			{
				_log.Warn("Problem to display Message", ex);

				ViewBag.StatusCode = 500;

				Response.StatusCode = 500;

				return PartialView("Error/500", ex);
			}
		}

		/// <summary>
		/// Assembles the event view model from three concurrent requests, optional message
		/// destinations and a cached system parameter; the search fields are renamed and sorted
		/// before the model is built.
		/// </summary>
		private async Task<FlowEventViewModel> GetFlowEventViewModel(int logViewId, Guid eventId, int logDatabaseId)
		{
			var logViewTask = GetDataAsAsync($"api/logViews/{logViewId}?allDisplayFields=true");

			var displayFieldsTask = GetDataAsAsync($"api/LogViews/{logViewId}/Fields");

			var eventMessageTask = GetDataAsAsync($"api/Search/FlowEvent?logViewId={logViewId}&eventId={eventId}&logDatabaseId={logDatabaseId}&numberOfSearchFieldValues=25");

			await Task.WhenAll(new Task[] { logViewTask, eventMessageTask, displayFieldsTask });

			var displayFields = displayFieldsTask.Result.ToObject<List<DisplayField>>();

			var flowEvent = eventMessageTask.Result.ToObject<FlowEventDetailsEvent>();

			var logView = logViewTask.Result.ToObject<LogView>();

			MessageDestination defaultMessageDestination = null;
			MessageDestination defaultMessageDestinationAlternative = null;

			try
			{
				// Destinations are requested only for events with a message, once without and once
				// with custom-location resolving; any failure leaves both null, which
				// ConvertMessageWrapperToJson accepts.
				if (flowEvent.MessageGuid.HasValue)
				{
					var eventDestinationTask = GetDataAsAsync($"api/Message/Destination?logViewId={logViewId}&eventId={eventId}&logDatabaseId={logDatabaseId}&tryResolveCustomLocation=false");

					var eventDestinationAlternativeTask = GetDataAsAsync($"api/Message/Destination?logViewId={logViewId}&eventId={eventId}&logDatabaseId={logDatabaseId}&tryResolveCustomLocation=true");

					await Task.WhenAll(new Task[] { eventDestinationTask, eventDestinationAlternativeTask });

					defaultMessageDestination = eventDestinationTask.Result.ToObject<MessageDestination>();

					defaultMessageDestinationAlternative = eventDestinationAlternativeTask.Result.ToObject<MessageDestination>();
				}
			}
			catch
			{
				// Fail Silently
			}

			// Renaming is applied before sorting, so the sort below orders by renamed names.
			this.ApplyArtifactRenamingTo(flowEvent.EventDetailsSearchFields, logView);

			// Cached for one hour under HideAdditionalFieldValuesInLogViews. The parameter's first
			// item is parsed as a string dictionary; the result is null when every value is show,
			// or when reading or parsing fails.
			var hiddenAdditionalFieldValues = this.GetCacheValue<Dictionary<string, string>>("HideAdditionalFieldValuesInLogViews", () =>
			{
				try
				{
					var hiddenAdditionalFieldValues = JsonConvert.DeserializeObject<Dictionary<string, string>>(GetData("api/systemParameters/HideAdditionalFieldValuesInLogViews").Collection.Items[0].Data.ToString());

					if (hiddenAdditionalFieldValues.Any(kv => kv.Value != "show"))
					{
						return hiddenAdditionalFieldValues;
					}

					return null;
				}
				catch
				{
					return null;
				}
			}, new TimeSpan(1, 0, 0));

			if (flowEvent.EventDetailsSearchFields != null && flowEvent.EventDetailsSearchFields.Count > 0)
			{
				// Starred fields come first, then PendingShare, then the rest; within each, by
				// renaming if set, otherwise Name, descending. A field both Starred and
				// PendingShare counts as Starred.
				flowEvent.EventDetailsSearchFields = flowEvent.EventDetailsSearchFields
					.OrderBy(
						sf => sf.SearchFieldState.HasFlag(FlowEventDetailsSearchFieldState.Starred)
						? 1 :
							(
								sf.SearchFieldState.HasFlag(FlowEventDetailsSearchFieldState.PendingShare)
								? 2 : 3
							)
					)
					.ThenByDescending(
						sf => string.IsNullOrWhiteSpace(sf.ArtifactRenaming) ? sf.Name : sf.ArtifactRenaming
					).ToList();
			}

			var viewModel = new FlowEventViewModel
			{
				FlowEvent = flowEvent,
				LogView = logView,
				CopyUrl = this.WebClientUrl.AbsoluteUri + $"Log/ViewDetails?eventId={eventId}&logViewId={logViewId}&logDatabaseId={logDatabaseId}",
				DisplayFields = displayFields,
				MessageWrapperJson = ConvertMessageWrapperToJson(defaultMessageDestination, defaultMessageDestinationAlternative),
				HiddenAdditionalFieldValues = hiddenAdditionalFieldValues
			};

			return viewModel;
		}

		/// <summary>
		/// Fills empty ArtifactRenaming on event search fields. Candidates come from
		/// CustomizedColumns then AvailableDisplayFields; Union keeps the first element of each
		/// pair SearchField_Id_Comparer calls equal, so customized columns win. Building the lookup
		/// also writes each column's renaming onto its SearchField, changing the log view's
		/// objects.
		/// </summary>
		private void ApplyArtifactRenamingTo(List<FlowEventDetailsSearchField> searchFields, LogView logView)
		{
			var artifactRenaming = logView.CustomizedColumns.Where(i => i.DisplayFieldType == DisplayFieldType.SearchField && i.SearchField.SearchFieldId.HasValue).Select(i =>
			{
				i.SearchField.ArtifactRenaming = i.ArtifactRenaming;
				return i.SearchField;
			}).Union
				(logView.AvailableDisplayFields.Where(i => i.DisplayFieldType == DisplayFieldType.SearchField && i.SearchField.SearchFieldId.HasValue).Select(i =>
					{
						i.SearchField.ArtifactRenaming = i.ArtifactRenaming;
						return i.SearchField;
					}), new SearchField_Id_Comparer())
			.ToDictionary(i => i.SearchFieldId.Value, i => i);

			foreach (var searchField in searchFields)
			{
				if (string.IsNullOrEmpty(searchField.ArtifactRenaming) && artifactRenaming.ContainsKey(searchField.SearchFieldId))
				{
					// Only set if this is empty
					searchField.ArtifactRenaming = artifactRenaming[searchField.SearchFieldId].ArtifactRenaming;
				}
			}
		}

		/// <summary>
		/// Same rule for display fields keyed by DisplayFieldId: fields without an id or already
		/// renamed are left unchanged.
		/// </summary>
		private void ApplyArtifactRenamingTo(List<DisplayField> displayFields, LogView logView)
		{
			var artifactRenaming = logView.CustomizedColumns.Where(i => i.DisplayFieldId.HasValue)
			.Union(logView.AvailableDisplayFields.Where(i => i.DisplayFieldId.HasValue), new DisplayField_Id_Comparer())
			.ToDictionary(i => i.DisplayFieldId.Value, i => i);

			foreach (var displayField in displayFields)
			{
				if (string.IsNullOrEmpty(displayField.ArtifactRenaming))
				{
					if (displayField.DisplayFieldId.HasValue)
					{
						if (artifactRenaming.ContainsKey(displayField.DisplayFieldId.Value))
						{
							// Only set if this is empty
							displayField.ArtifactRenaming = artifactRenaming[displayField.DisplayFieldId.Value].ArtifactRenaming;
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns an ng-init attribute that assigns filterGroups on the named scope object.
		/// totalNumberOfFilters is incremented by the local FilterJson while the saved groups are
		/// serialized; if it stays 0 the saved JSON is discarded and a default group is emitted
		/// instead.
		/// </summary>
		private MvcHtmlString CreateSearchFieldsInit(LogView logView, List<FilterGroup> filterGroups, List<DisplayField> displayFields, string nameOfField = "searchParameters")
		{
			int totalNumberOfFilters = 0;

			if (filterGroups != null && filterGroups.Count > 0)
			{
				// Init Group
				string filterGroupInit = CreateFilterGroupToJson(filterGroups);

				if (totalNumberOfFilters > 0)
				{
					return new MvcHtmlString("ng-init=\"" + nameOfField + ".filterGroups=" + filterGroupInit + "\"");
				}
			}

			// Default, create 1 empty group with 1 empty field
			filterGroups = new List<FilterGroup>
			{
				new FilterGroup()
				{
					// Default is one group with logical operator 2 (OR in StringLogicalOperator)
					// holding one filter with 1 (AND); that filter has no field id, so its field
					// and operators are written as null.
					LogicalOperatorId = 2,
					Filters = new List<Filter>
					{
						new Filter()
						{
							LogicalOperatorId = 1
						}
					}
				}
			};

			return new MvcHtmlString("ng-init=\"" + nameOfField + ".filterGroups=" + CreateFilterGroupToJson(filterGroups) + "\"");

			// Serializes groups ordered by DisplayOrder, writing nested subgroups before filters;
			// a group with neither subgroups nor filters is dropped. Text passes through JsonSafe
			// so the literal fits inside the double-quoted attribute.
			string CreateFilterGroupToJson(List<FilterGroup> fgs)
			{
				var output = fgs.OrderBy(fg => fg.DisplayOrder).Select(fg =>
				{
					if ((fg.FilterGroups == null || fg.FilterGroups.Count == 0) && (fg.Filters == null || fg.Filters.Count == 0))
					{
						return null;
					}

					var fgJs = $"{{FilterGroupId:null,DisplayOrder:{fg.DisplayOrder},{StringLogicalOperator(fg.LogicalOperatorId)}";

					if (fg.FilterGroups != null && fg.FilterGroups.Count > 0)
					{
						fgJs += $",FilterGroups:{CreateFilterGroupToJson(fg.FilterGroups)}";
					}

					if (fg.Filters != null && fg.Filters.Count > 0)
					{
						string FilterJson(Filter f)
						{
							totalNumberOfFilters++;

							string fieldMOString, fieldPostOString;

							// StringField runs with failSilently, so an unmatched operator gives
							// Field null instead of an exception, while a missing search field
							// still throws to the caller.
							return "{FilterId:null,FilterGroupId:null,"
								   + $"{StringLogicalOperator(f.LogicalOperatorId)},"
								   + $"Field:{StringField(logView, f, displayFields, out fieldMOString, out fieldPostOString, failSilently: true)},"
								   + $"MathematicalOperator:{fieldMOString},"
								   + $"PostGroupOperator:{fieldPostOString},"
								   + $"Value:'{JsonSafe(f.Value ?? "")}',"
								   + $"DisplayOrder:{f.DisplayOrder},"
								   + "ShowSelect2:true,"
								   + "Placeholder:" + (f.Placeholder != null ? $"'{JsonSafe(f.Placeholder)}'" : "null")
								   + '}';
						}

						List<string> filtersJson = fg.Filters.OrderBy(f => f.DisplayOrder).Select(f => FilterJson(f)).Where(s => !string.IsNullOrEmpty(s)).ToList();

						fgJs += ",Filters:[" + string.Join(",", filtersJson) + "]";
					}

					fgJs += "}";

					return fgJs;
				}).Where(s => !string.IsNullOrEmpty(s)).ToList();

				return "[" + string.Join(",", output) + "]";
			}
		}

		/// <summary>
		/// Builds the destination settings as a single-quoted literal that lists four destinations
		/// in the order File (0), Msmq (1), ActiveMq (2), Webhook (3). Only the one matching the
		/// default destination's type is filled; the rest get blank templates. With no default, the
		/// type becomes None and DefaultDestinationType is omitted.
		/// </summary>
		private static string ConvertMessageWrapperToJson(MessageDestination defaultMessageDestination, MessageDestination defaultMessageDestinationAlternative)
		{
			if (defaultMessageDestination == null)
			{
				defaultMessageDestination = new MessageDestination()
				{
					DestinationType = MessageDestinationType.None
				};
			}

			StringBuilder sb = new StringBuilder();

			sb.Append("{'AllowAnyDestination':true");

			if (defaultMessageDestination.DestinationType != MessageDestinationType.None)
			{
				sb.Append($",DefaultDestinationType:{(int)defaultMessageDestination.DestinationType}");
			}

			sb.Append(",'Destinations':[");

			// File
			{
				if (defaultMessageDestination.DestinationType == MessageDestinationType.File)
				{
					sb.Append("{'DestinationType':0, File: {'Filename': '" + JsonSafe(defaultMessageDestination.File.Filename) + "', Path: '" + JsonSafe(defaultMessageDestination.File.Path) + "', 'Encoding': 'utf-8', Body:'', Overwrite:" + (defaultMessageDestination.File.Overwrite ? "true" : "false") + "}}");

					// A second File entry is added only when both destinations are File and
					// Strings.Compare returns false for their paths.
					if (defaultMessageDestinationAlternative != null)
					{
						if (defaultMessageDestinationAlternative.DestinationType == MessageDestinationType.File)
						{
							// There are an alternative, compare !
							if (!Strings.Compare(defaultMessageDestination.File.Path, defaultMessageDestinationAlternative.File.Path))
							{
								sb.Append(",{'DestinationType':0, File: {'Filename': '" + JsonSafe(defaultMessageDestinationAlternative.File.Filename) + "', Path: '" + JsonSafe(defaultMessageDestinationAlternative.File.Path) + "', 'Encoding': 'utf-8', Body:'', Overwrite:" + (defaultMessageDestinationAlternative.File.Overwrite ? "true" : "false") + "}}");
							}
						}
					}
				}
				else
				{
					sb.Append("{'DestinationType':0, File: {'Filename': '', Path: '', 'Encoding': 'utf-8', Body:'', Overwrite: false}}");
				}
			}

			sb.Append(",");

			// MSMQ
			{
				if (defaultMessageDestination.DestinationType == MessageDestinationType.Msmq)
				{
					sb.Append("{'DestinationType':1, Msmq: {Label: '" + JsonSafe(defaultMessageDestination.Msmq.Label) + "', Destination: '" + JsonSafe(defaultMessageDestination.Msmq.Destination) + "', Transactional: " + defaultMessageDestination.Msmq.Transactional.ToString().ToLower() + ", 'Encoding': 'utf-8', Body:''}}");
				}
				else
				{
					sb.Append("{'DestinationType':1, Msmq: {Label: '', Destination: '', Transactional: false, 'Encoding': 'utf-8', Body:''}}");
				}
			}

			sb.Append(",");

			// ActiveMQ
			{
				string contextJson = "";

				if (defaultMessageDestination.DestinationType == MessageDestinationType.ActiveMQ)
				{
					// Context pairs become Key/Value objects; each value is cast to string before
					// escaping.
					if (defaultMessageDestination.ActiveMq.Context != null && defaultMessageDestination.ActiveMq.Context.Count > 0)
					{
						List<string> output = defaultMessageDestination.ActiveMq.Context.Select(c => "{Key:'" + JsonSafe(c.Key) + "',Value:'" + JsonSafe((string)c.Value) + "'}").ToList();

						contextJson = string.Join(",", output);
					}

					sb.Append(@$"{{'DestinationType':2, ActiveMq: {{ConnectionString: '{JsonSafe(defaultMessageDestination.ActiveMq.ConnectionString)}', Destination: '{JsonSafe(defaultMessageDestination.ActiveMq.Destination)}', DestinationType: {(int)defaultMessageDestination.ActiveMq.DestinationType}, CorrelationId: '{JsonSafe(defaultMessageDestination.ActiveMq.CorrelationId)}', EnabledBasicAuthentication: {defaultMessageDestination.ActiveMq.EnabledBasicAuthentication.ToString().ToLower()}, Username: '{defaultMessageDestination.ActiveMq.Username ?? ""}', Password: '{defaultMessageDestination.ActiveMq.Password ?? ""}', 'Encoding': 'utf-8', Body:'', Context:[{contextJson}] }}}}");
				}
				else
				{
					sb.Append(@$"{{'DestinationType':2, ActiveMq: {{ConnectionString: '', Destination: '', DestinationType: 0, EnabledBasicAuthentication: false, Username: '', Password: '', 'Encoding': 'utf-8', Body: '', Context:[]}}}}");
				}
			}

			sb.Append(",");

			// Webhook
			{
				sb.Append("{'DestinationType':3, Webhook: {Uri: '");

				// The Webhook URI is filled only for a Webhook default, but its Context is written
				// whenever the default destination has a Webhook with context entries.
				if (defaultMessageDestination.DestinationType == MessageDestinationType.Webhook)
				{
					sb.Append(JsonSafe(defaultMessageDestination.Webhook.Uri));
				}

				string contextJson = "";

				if (defaultMessageDestination.Webhook != null && defaultMessageDestination.Webhook.Context != null && defaultMessageDestination.Webhook.Context.Count > 0)
				{
					List<string> output = defaultMessageDestination.Webhook.Context.Select(c => "{Key:'" + JsonSafe(c.Key) + "',Value:'" + JsonSafe((string)c.Value) + "'}").ToList();

					contextJson = string.Join(",", output);
				}

				sb.Append("', Body:'', Context:[" + contextJson + "] }}");
			}

			sb.Append("]}");

			return sb.ToString();
		}

		/// <summary>
		/// Returns a message type's stylesheets, or null with no id or none configured. The
		/// MessageType wrapper is cached under StylesheetsForMessageType_{id} even when its list is
		/// empty, so such a type is not requested again until the entry expires.
		/// </summary>
		private List<Gallerel.Model.Config.Stylesheet> GetStylesheetsForMessageType(int? messageTypeId)
		{
			if (messageTypeId.HasValue)
			{
				string getStyleSheeturl = $"StylesheetsForMessageType_{messageTypeId.Value}";

				IBSS.Libraries.Api.Extensions.Cache cache = new IBSS.Libraries.Api.Extensions.Cache();

				MessageType messageType = (MessageType)cache.Get(getStyleSheeturl);

				if (messageType == null)
				{
					var stylesheetsForMessageTypes = GetData($"api/Stylesheets/ByMessageType?messageTypeId={messageTypeId.Value}").ToObject<List<Gallerel.Model.Config.Stylesheet>>();

					messageType = new MessageType() { MessageTypeId = messageTypeId.Value, Stylesheets = stylesheetsForMessageTypes };

					cache.Add(getStyleSheeturl, messageType, IBSS.Libraries.Api.Extensions.CachePriority.Default, 15.0);
				}

				if (messageType != null && messageType.Stylesheets != null && messageType.Stylesheets.Count > 0)
				{
					return messageType.Stylesheets.ToList();
				}
			}

			return null;
		}

		/// <summary>
		/// Log databases with their dates, cached under LogDatabases: a result is kept for 3600 and
		/// a null response is stored as an empty list for 60, in the cache's own units, so a null
		/// source is asked again sooner.
		/// </summary>
		private List<LogDatabase> LogDatabases()
		{
			string cacheKey = "LogDatabases";

			IBSS.Libraries.Api.Extensions.Cache cache = new IBSS.Libraries.Api.Extensions.Cache();

			List<LogDatabase> logDatabases = (List<LogDatabase>)cache.Get(cacheKey);

			if (logDatabases == null)
			{
				logDatabases = GetData("api/LogDatabases/Dates").ToObject<List<Gallerel.Model.Config.LogDatabase>>();

				if (logDatabases != null)
				{
					cache.Add(cacheKey, logDatabases, IBSS.Libraries.Api.Extensions.CachePriority.Default, 3600);
				}
				else
				{
					logDatabases = new List<LogDatabase>();

					cache.Add(cacheKey, new List<LogDatabase>(), IBSS.Libraries.Api.Extensions.CachePriority.Default, 60);
				}
			}

			return logDatabases;
		}

		/// <summary>
		/// State of one print or CSV run; PerformPrint advances FlowSearchJson.Page and lowers
		/// MaxNumberOfItemsToDownload as pages arrive, with -1 meaning no cap.
		/// </summary>
		private class PrintInfo
		{
			public FlowSearchJson FlowSearchJson { get; set; }

			public int PageSize { get; set; }

			public long MaxNumberOfItemsToDownload { get; set; }

			public int logViewId { get; set; }

			public bool? displayGroupSummary { get; set; }

			public bool? displayCollapsed { get; set; }

			public bool? lazyLoading { get; set; }

			public long? groupNumber { get; set; }

			public string groupByValuesJson { get; set; }
		}
	}
}
