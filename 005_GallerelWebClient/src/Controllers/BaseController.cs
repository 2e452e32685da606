/*
 * Base MVC controller that holds state shared by derived controllers: a cache, the web API base
 * address read from app settings in the constructor, and user and feature flags. Before each
 * action, OnActionExecuting runs Init, which records the site root URL from the current request.
 * Derived controllers can call SetActiveTab to put a tab name into ViewBag.
 */
using IBSS.Libraries.Common.Generic;
using Gallerel.Model;
using Gallerel.Model.Config;
using Gallerel.Model.Config.RepositoryParameters;
using IBSS.Libraries.Models.Generic.ProductSecurity.IntegrationManager;
using Newtonsoft.Json;
using Gallerel.WebClient.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web;
using System.Web.Mvc;
using System.Web.Configuration;
using LazyCache;
using System.Configuration;
using System.Runtime.CompilerServices;

namespace Gallerel.WebClient.Controllers
{
	public partial class BaseController : Controller, IApiCallController
	{
		internal Gallerel.Model.Config.User currentUser;
		internal readonly string webApiBaseAddress;
		internal IAppCache _cache;

        internal List<Permission> UserPermissions { get; private set; }
        public string WebApiBaseAddress { get { return webApiBaseAddress; } }

		public string WebClientAddress { get { return this.Url.Content("~/api/"); } }
		public bool UseActiveDirectoryGroups { get; internal set; }
		public Uri WebClientUrl { get; internal set; }
		public bool UseContracts { get; internal set; }
        public RepositoryTypesOrder RepositoryOrder { get; internal set; }

        public bool CurrentUserIsAdministrator
		{
			get
			{
				// True when any of the user's roles has RoleId 0; currentUser must be assigned
				// before this is read.
				return this.currentUser.Roles.Any(r => r.RoleId == 0);
			}
		}

        public IntegrationManagerLight ActiveParts { get; internal set; }

        private readonly JsonSerializerSettings _jSettings = new JsonSerializerSettings
        {
            DateParseHandling = DateParseHandling.DateTimeOffset,
            DateFormatHandling = DateFormatHandling.IsoDateFormat,
            DateTimeZoneHandling = DateTimeZoneHandling.Utc,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore
        };

        public BaseController()
		{
			this._cache = new CachingService();
            this.ActiveParts = IntegrationManagerLight.InterchangePagesNumWidgetMiles;
            // The WebApiBaseAddress setting must exist, because ToString on a missing (null)
            // setting throws.
            this.webApiBaseAddress = System.Configuration.ConfigurationManager.AppSettings["WebApiBaseAddress"].ToString();

            if (webApiBaseAddress.Last<char>() != '/')
            {
                webApiBaseAddress += "/";
            }
		}

		protected override void OnActionExecuting(ActionExecutingContext filterContext)
		{
			base.OnActionExecuting(filterContext);
			// Init runs before every action, so WebClientUrl and ViewBag.WebClientApiUrl reflect
			// the current request.
			this.Init();
		}

		protected override void OnException(ExceptionContext filterContext)
		{
			base.OnException(filterContext);
		}

		public void Init()
		{
			var baseUri = new Uri(Request.Url, Url.Content("~/"));
			var baseUrilong = baseUri.AbsoluteUri.Substring(baseUri.AbsoluteUri.IndexOf("://") + 1); //Trims off the http or https bit;

            this.WebClientUrl = baseUri;
            ViewBag.WebClientApiUrl = baseUrilong;
		}

        internal void SetActiveTab(string activeTab, string[] tabs)
        {
            // A blank activeTab leaves ViewBag.ActiveTab unset.
            if(String.IsNullOrWhiteSpace(activeTab))
                return;

            // The first tab that Strings.Compare matches is stored, and the search stops there.
            foreach (string tab in tabs)
            {
                if(Strings.Compare(tab, activeTab))
                {
                    ViewBag.ActiveTab = tab;
                    return;
                }
            }
        }
    }
}
