/*
 * Sets up the ASP.NET application. At startup it runs the connection-string encryption step
 * (skipped under Mono), registers MVC areas, the Web API configuration, global MVC filters, routes
 * and bundles, then fixes JSON output and starts log4net and audit tagging. Web API ends up
 * answering in JSON only, with UTC dates and reference loops skipped. At shutdown it empties a
 * shared cache. Unhandled errors and 404 responses are not redirected: both are rendered in place
 * by running ErrorController directly against the current request's context, with route data
 * naming the action and, for errors, the exception and status code.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net.Http.Formatting;
using System.Web;
using System.Web.Http;
using System.Web.Http.ExceptionHandling;
using System.Web.Mvc;
using System.Web.Routing;
using System.Xml.Linq;
using LazyCache;
using log4net;
using log4net.Appender;
using log4net.Config;
using Gallerel.ProtectionService;
using Gallerel.WebApi.Controllers;
using Gallerel.WebApi.Filters;
using System.Web.Http.Filters;
using System.Web.Configuration;
using Newtonsoft.Json;
using Audit.Core;
using IBSS.Libraries.Common.Cache;

namespace Gallerel.WebApi
{
    public class WebApiApplication : System.Web.HttpApplication
    {
        /// <summary>
        /// Shared log4net logger; its output depends on XmlConfigurator.Configure having run during
        /// startup.
        /// </summary>
        internal static readonly ILog log = LogManager.GetLogger("WebApiApplication");

        protected void Application_Start()
        {
            // Encrypt sensitive configs; not on Mono, whose Configuration.Save() damages Web.config.
            if (Type.GetType("Mono.Runtime") == null)
                DataProtectionExtensions.EncryptConnectionString(WebConfigurationManager.OpenWebConfiguration("~"));

            //Security protocols allowed for outgoing communication. https://msdn.microsoft.com/en-us/library/system.net.securityprotocoltype(v=vs.110).aspx
            System.Net.ServicePointManager.SecurityProtocol =
                System.Net.SecurityProtocolType.Ssl3 |
                System.Net.SecurityProtocolType.Tls |
                System.Net.SecurityProtocolType.Tls11 |
                System.Net.SecurityProtocolType.Tls12;

            AreaRegistration.RegisterAllAreas();
            // GlobalConfiguration.Configure runs WebApiConfig.Register and then initializes the
            // Web API configuration; its routes enter the route table before the MVC default route
            // added by RouteConfig below, so they are matched first.
            GlobalConfiguration.Configure(WebApiConfig.Register); //Calls to WebApiConfig.Register in App_Start easier to identify options.

            FilterConfig.RegisterGlobalFilters(GlobalFilters.Filters);
            RouteConfig.RegisterRoutes(RouteTable.Routes);
            BundleConfig.RegisterBundles(System.Web.Optimization.BundleTable.Bundles);

            JsonSerializerSettings jsonSerializerSettings = new JsonSerializerSettings
            {
                DateTimeZoneHandling = DateTimeZoneHandling.Utc,
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore
            };
            // Assigning a new settings object replaces the formatter's settings wholesale, so only
            // these two options differ from Json.NET defaults: DateTime values are converted to
            // UTC, and circular references are dropped instead of throwing.
            GlobalConfiguration.Configuration.Formatters.JsonFormatter.SerializerSettings = jsonSerializerSettings;

            // Remove the XML formatter for the Web API
            RemoveXmlFormatter();

            #region Logging

            //Adding for backward compatibility.
            XmlConfigurator.Configure();

            // Every audit scope created in the process gets a custom field Source set to WebAPI,
            // so stored audit events carry their origin.
            Audit.Core.Configuration.AddCustomAction(ActionType.OnScopeCreated, scope => { scope.SetCustomField("Source", "WebAPI"); });

            // Logged after log4net is configured, so the entry reaches the configured appenders.
            log.Info("Application_Start");

            #endregion
        }

        /// <summary>
        /// Empties the cache that CacheManager returns for the GallerelConfigDatabase connection
        /// string, logging and removing each key; the loop does not filter, so every entry goes,
        /// lock-related or not.
        /// </summary>
        protected void Application_End()
        {
            log.Info("Application_End");

            // Clear File Locks
            var cache = new CachingService(CacheManager.Instance.GetCache(ConfigurationManager.ConnectionStrings["GallerelConfigDatabase"].ConnectionString));

            log.Info("Clear cache for file locks");

            foreach (var cacheKey in from kvp in cache.ObjectCache select kvp.Key)
            {
                log.Info("cacheKey:" + cacheKey);
                cache.ObjectCache.Remove(cacheKey);
            }

            log.Info("Clear cache for file locks DONE!");
        }

        //WebForms
        protected void Application_EndRequest()
        {
            // Runs at the end of every request, including ones MVC or Web API already handled, so
            // any 404 status is turned into the GlobalError404 page.
            if (Context.Response.StatusCode == 404)
            {
                Redirect("GlobalError404");
            }
        }

        /// <summary>
        /// Not an HTTP redirect: it clears the buffered response and executes ErrorController
        /// synchronously with hand-built route data, so the client stays on the original URL and
        /// gets the error page as the body.
        /// </summary>
        private void Redirect(string actionName)
        {
            Response.Clear();

            var rd = new RouteData();
            rd.Values["controller"] = "Error";
            rd.Values["action"] = actionName;

            IController c = new ErrorController();
            c.Execute(new RequestContext(new HttpContextWrapper(Context), rd));
        }

        private static void RegisterWebApiFilters(HttpFilterCollection filters)
        {
            filters.Add(new WebApiValidateAntiForgeryTokenAttribute());
        }

        private static string GetIP()
        {
            // Prefers the X-Forwarded-For value set by a proxy and falls back to the direct peer
            // address when that header is absent or empty.
            string ipAdd = HttpContext.Current.Request.ServerVariables["HTTP_X_FORWARDED_FOR"];

            if (string.IsNullOrEmpty(ipAdd))
            {
                ipAdd = HttpContext.Current.Request.ServerVariables["REMOTE_ADDR"];
            }

            return ipAdd;
        }

        private static void RemoveXmlFormatter()
        {
            var formatters = GlobalConfiguration.Configuration.Formatters;
            // With the XML formatter gone, content negotiation falls back to JSON even when a
            // client asks for application/xml.
            formatters.Remove(formatters.XmlFormatter);
        }

        /// <summary>
        /// Clearing the error first stops ASP.NET from showing its own error page; the error
        /// controller then receives the exception and a status code through route data.
        /// </summary>
        protected void Application_Error(Object sender, EventArgs e)
        {
            // Code that runs when an unhandled error occurs
            Exception exc = Server.GetLastError();

            // Handle specific exception.
            Server.ClearError();

            var rd = new RouteData();
            rd.Values.Add("controller", "error");
            rd.Values.Add("action", "Index");
            rd.Values.Add("exception", exc);
            // The exact type is compared, so subclasses fall to 500: an HttpException with code
            // 404 yields 404, while an HttpUnhandledException, which derives from HttpException,
            // yields 500, as does a null error.
            if (exc != null && exc.GetType() == typeof(HttpException))
            {
                rd.Values.Add("statusCode", ((HttpException)exc).GetHttpCode());
            }
            else
            {
                rd.Values.Add("statusCode", 500);
            }


            IController c = new ErrorController();
            c.Execute(new RequestContext(new HttpContextWrapper(Context), rd));
            // Response.End stops the rest of the pipeline, so nothing is appended after the error
            // page.
            Response.End();
        }
    }

}
