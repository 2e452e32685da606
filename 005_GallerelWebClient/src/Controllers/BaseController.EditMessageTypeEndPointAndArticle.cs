/*
 * Prepares the admin editor pages for message types, end points and articles. Each method loads
 * the entity's custom metadata from the API and stores JSON strings for the page's client-side
 * models in ViewBag, along with the id. It also builds a breadcrumb whose last label reads Add
 * when id is null and Edit otherwise. The view is then returned with a RepositoryItemViewModel
 * built from the same metadata list. The article editor may also preload one resource, one
 * category and one application by id before building an empty article around them.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Web.Mvc;
using Gallerel.Model.Config;
using Gallerel.Model.Config.Permissions;
using IBSS.Libraries.Models.Generic.Api.Collection_Json;
using Newtonsoft.Json;
using Gallerel.WebClient.Attributes;
using Gallerel.WebClient.Common;
using Gallerel.WebClient.Models;

namespace Gallerel.WebClient.Controllers
{
    public partial class BaseController : Controller, IApiCallController
    {
		internal ViewResult EditMessageType(int? id)
		{
			// Passes a permission object type along with the URL; the end point editor does the
			// same, while the article editor fetches its metadata without one.
			var customMetaDatas = IsPermittedGetCustomMetaDatas("api/MessageTypes/CustomMetaDatas",
				PermissionObjectTypes.Repository_MessageTypes);

			ViewBag.CustomMetaDataModel = JsonConvert.SerializeObject(customMetaDatas, _jSettings);
			// Serialized with default settings, unlike the metadata on the line above.
			ViewBag.MessageTypeModel = JsonConvert.SerializeObject(GetDaysToKeepDefaultValuesFromSystemParameters());
			ViewBag.Id = id;
			ViewBag.Breadcrumb = BreadcrumbAttribute.ConvertBreadcrumb(
				GetBreadCrumb("Message Types", "/Admin/MessageTypes", id == null
					? "Add Message Type"
					: "Edit Message Type"),
				WebClientUrl);
			return View("~/Views/Admin/MessageType.cshtml", new RepositoryItemViewModel(customMetaDatas));
		}

		internal ViewResult EditEndPoint(int? id)
		{
			var customMetaDatas = IsPermittedGetCustomMetaDatas("api/EndPoints/CustomMetaDatas",
				PermissionObjectTypes.Repository_EndPoints);

			ViewBag.CustomMetaDataModel = JsonConvert.SerializeObject(customMetaDatas, _jSettings);
			// Empty strings and lists make the new record serialize as "" and [] rather than null.
			ViewBag.EndPointModel = JsonConvert.SerializeObject(new EndPoint() { Name = "", Description = "", WebSite = "", CustomFields = new List<CustomField>(), CustomMetaDatas = new List<CustomMetaData>() });
			ViewBag.CustomField = JsonConvert.SerializeObject(new CustomField() { Name = "", CustomValues = new List<CustomValue>() });
			ViewBag.Id = id;
			ViewBag.Breadcrumb = BreadcrumbAttribute.ConvertBreadcrumb(
				GetBreadCrumb("End Points", "/Admin/EndPoints", id == null ? "Add End Point" : "Edit End Point"),
				WebClientUrl);

			return View("~/Views/Admin/EndPoint.cshtml", new RepositoryItemViewModel(customMetaDatas));
		}

		internal async Task<ViewResult> EditArticle(int? id, int? resourceId, int? categoryId, int? applicationId)
		{
			// Each of the three lists holds at most one item, and stays empty when its id is null.
			List<Resource> resources = new List<Resource>();

			if (resourceId != null)
			{
				ViewBag.ResourceId = resourceId;
				Task<ApiCollection> resourceTask =
					GetDataAsAsync(string.Format("api/Resources/{0}", resourceId));

				// Awaits a single task, so each lookup in this method finishes before the next one
				// starts.
				await Task.WhenAll(resourceTask);

				var resource = resourceTask.Result.ToObject<Resource>();
				resources.Add(resource);
			}

			List<Category> categories = new List<Category>();
			if (categoryId != null)
			{
				ViewBag.CategoryId = categoryId;
				Task<ApiCollection> resourceTask =
					GetDataAsAsync(string.Format("api/Categories/{0}", categoryId));

				await Task.WhenAll(resourceTask);

				var category = resourceTask.Result.ToObject<Category>();
				categories.Add(category);
			}

			List<Application> applications = new List<Application>();
			if (applicationId != null)
			{
				ViewBag.ApplicationId = applicationId;
				Task<ApiCollection> resourceTask =
					GetDataAsAsync(string.Format("api/Applications/{0}", applicationId));

				await Task.WhenAll(resourceTask);

				var application = resourceTask.Result.ToObject<Application>();
				applications.Add(application);
			}

			Article article = new Article()
			{
				Title = "",
				ArticleTags = new List<ArticleTag>(),
				Content = "",
				Resources = resources,
				Categories = categories,
				Applications = applications
			};

			var customMetaDatasResponse = GetData("api/Articles/CustomMetaDatas");
			article.CustomMetaDatas = customMetaDatasResponse.ToObject<List<CustomMetaData>>();

			// Dates are written as ISO strings in UTC, and reference loops are skipped instead of
			// making serialization fail.
			ViewBag.ArticleCustomMetaDataModel = JsonConvert.SerializeObject(article.CustomMetaDatas, new JsonSerializerSettings()
			{
				DateParseHandling = DateParseHandling.DateTimeOffset,
				DateFormatHandling = DateFormatHandling.IsoDateFormat,
				DateTimeZoneHandling = DateTimeZoneHandling.Utc,
				ReferenceLoopHandling = ReferenceLoopHandling.Ignore
			});

			ViewBag.ArticleModel = JsonConvert.SerializeObject(article);

			// Stores the same JSON string under a second key.
			ViewBag.Article = ViewBag.ArticleModel;

			ViewBag.Id = id;
			ViewBag.Breadcrumb =
				BreadcrumbAttribute.ConvertBreadcrumb(GetBreadCrumb("Articles", "/Admin/Articles",
					id == null
						? "Add Article"
						: "Edit Article"),
					WebClientUrl);

			// The view model uses the same metadata list that was stored on the article.
			return View("~/Views/Admin/Article.cshtml", new RepositoryItemViewModel(article.CustomMetaDatas));
		}
    }
}
