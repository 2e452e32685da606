/*
 * Serves an anonymous, output-cached JSON information document for the running web API. Index
 * fills an Information object with the assembly version, host and IIS details, and the findings of
 * TestWebConfig. It also adds a maintenance-mode flag read from a cache chosen by the
 * GallerelConfigDatabase connection string. Index then returns the object as the single item of an
 * ApiCollection. TestWebConfig inspects the system.web/identity section, and when impersonation
 * uses a specific user it also checks the IIS anonymous and Windows authentication settings,
 * collecting findings as label/message pairs. Failures in either method are logged and do not stop
 * the response.
 */
using IBSS.Libraries.Common.Cache;
using IBSS.Libraries.Models.Generic.Api;
using IBSS.Libraries.Models.Generic.Api.Collection_Json;
using IBSS.Libraries.Models.Generic.Artifacts;
using log4net;
using LazyCache;
using Microsoft.Web.Administration;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.Caching;
using System.Security.Principal;
using System.Web.Configuration;
using System.Web.Hosting;
using System.Web.Mvc;

namespace Gallerel.WebApi.Controllers
{
    public class InformationController : Controller
    {
        private static readonly ILog _log = LogManager.GetLogger("InformationController");

        /// <summary>
        /// The output is cached for 10 seconds with no variation by parameter, so every caller in
        /// that window receives the same document, maintenance state included.
        /// </summary>
        [AllowAnonymous]
        [OutputCache(Duration = 10, VaryByParam = "none")]
        public JsonResult Index()
        {
            // Create object with application information
            Information information = new Information { Version = "UNKNOWN", Errors = new Dictionary<string, string>() };

            // Wrap outgoing object as an item
            Collection collection = new Collection { Version = information.Version, Items = new List<Item>() };

            // Any exception here is logged and the finally block still adds whatever information
            // holds, so a failure partway through leaves the later properties unset.
            try
            {
                // Reads the file version resource of the assembly containing this controller;
                // FileVersion becomes Version and ProductVersion is reported as BuildInformation.
                FileVersionInfo info = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(typeof(InformationController)).Location);
                string productVersion = info.FileVersion;

                // Assign current WebApi informaiton
                information.Type = ArtifactType.WebAPI;
                information.Version = productVersion;
                // APP_POOL_ID is read from the process environment, so ApplicationPool is null
                // when the host does not set it.
                information.Properties = new Dictionary<string, string>
                {
                    {"MachineName", Environment.MachineName},
                    {
                        "InstallationPath",
                        System.IO.Path.GetDirectoryName(HostingEnvironment.ApplicationPhysicalPath)
                    },
                    {"Site", HostingEnvironment.SiteName},
                    {"ApplicationPool", Environment.GetEnvironmentVariable("APP_POOL_ID", EnvironmentVariableTarget.Process)},
                    {"ImpersonationAccount", WindowsIdentity.GetCurrent().Name},
                    {"VirtualPath", HostingEnvironment.ApplicationVirtualPath},
                    {"BuildInformation", info.ProductVersion}
                };

                try
                {
                    // TestWebConfig returns null when it has no findings, which replaces the empty
                    // dictionary; the maintenance branch below re-creates it before adding.
                    information.Errors = TestWebConfig(out string _);
                }
                catch (Exception exception)
                {
                    // If TestWebConfig throws, the assignment never happens, so Errors is still
                    // the initial empty dictionary and this Add cannot hit null.
                    information.Errors.Add("Error", exception.Message);
                    _log.Error("There is a problem with TestWebConfig", exception);
                }

                // Get cache
                CachingService lazyCache = new CachingService(CacheManager.Instance.GetCache(ConfigurationManager.ConnectionStrings["GallerelConfigDatabase"].ConnectionString));

                // A missing or null cache entry counts as not in maintenance. If the
                // GallerelConfigDatabase connection string is absent, the cache line above throws,
                // the outer catch logs it, and InMaintenanceMode is never added.
                bool? inMaintenanceMode = lazyCache.Get<bool?>("SystemParameters/MaintenanceMode");

                if (inMaintenanceMode.HasValue && inMaintenanceMode.Value)
                {
                    // This check is needed because TestWebConfig returns null when it has no
                    // findings.
                    if (information.Errors == null)
                    {
                        information.Errors = new Dictionary<string, string>();
                    }

                    information.Errors.Add("Maintenance mode", "Note: This service is in maintenance mode (should only be in this state during an update of Gallerel)");

                    information.Properties.Add("InMaintenanceMode", "true");
                }
                else
                {
                    information.Properties.Add("InMaintenanceMode", "false");
                }
            }
            catch (Exception exp)
            {
                _log.Error("There is a problem fetching Information", exp);
            }
            finally
            {
                // This runs after a caught exception too, so the collection ends with exactly one
                // item.
                Item item = new Item
                {
                    Data = information
                };

                collection.Items.Add(item);
            }

            return Json(new ApiCollection { Collection = collection }, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Returns findings keyed by a short label, or null when there are none. userName receives
        /// the impersonation user, or stays empty. For example, with an unencrypted section,
        /// impersonation with a specific user, anonymous authentication on and Windows
        /// authentication off, the result has three entries.
        /// </summary>
        private Dictionary<string, string> TestWebConfig(out string userName)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            userName = "";

            try
            {
                // A missing section is reported as impersonation not enabled instead of being
                // treated as an error.
                object section = ConfigurationManager.GetSection("system.web/identity");
                if (section != null)
                {
                    IdentitySection idSection = (IdentitySection)section;
                    // ProtectionProvider is null when the identity section is not encrypted in
                    // configuration.
                    if (idSection.SectionInformation != null && idSection.SectionInformation.ProtectionProvider == null)
                    {

                        result.Add("web.config is not encrypted", "The web.config is not encrypted, see documentation for how to encrypt impersonation credentials");
                    }
                    if (idSection.Impersonate)
                    {
                        // Either a blank user name or a blank password counts as not using a
                        // specific user.
                        if (string.IsNullOrWhiteSpace(idSection.UserName) || string.IsNullOrWhiteSpace(idSection.Password))
                        {
                            result.Add("web.config Impersonation", "ASP.NET impersonation is not using Specific user");
                        }
                        else
                        {
                            // ok, we have impersonation.
                            userName = idSection.UserName;

                            try
                            {
                                // ServerManager reads the IIS applicationHost configuration; any
                                // failure here is logged and both authentication checks are
                                // skipped.
                                using (ServerManager manager = new ServerManager())
                                {
                                    Microsoft.Web.Administration.Configuration config = manager.GetApplicationHostConfiguration();
                                    // Builds the location path from the site name plus the virtual
                                    // path, so site "MySite" with virtual path "/api" gives
                                    // "MySite/api".
                                    string mySitePath = HostingEnvironment.SiteName +
                                                        HostingEnvironment.ApplicationVirtualPath;

                                    try
                                    {
                                        // Each authentication check has its own try, so a failure
                                        // reading one still lets the other run.
                                        Microsoft.Web.Administration.ConfigurationSection serverRuntimeSection = config.GetSection("system.webServer/security/authentication/anonymousAuthentication", mySitePath);
                                        bool enabled = (bool)serverRuntimeSection["enabled"];
                                        if (enabled == true)
                                        {
                                            result.Add("web.config Anonymous Authentication", "Anonymous Authentication is Enabled");
                                        }
                                    }
                                    catch (Exception exception)
                                    {
                                        _log.Error("There is a problem testing the web.config file", exception);
                                    }

                                    try
                                    {
                                        Microsoft.Web.Administration.ConfigurationSection serverRuntimeSection = config.GetSection("system.webServer/security/authentication/windowsAuthentication", mySitePath);
                                        bool enabled = (bool)serverRuntimeSection["enabled"];

                                        // This is reported only when disabled, the opposite
                                        // condition from the anonymous check above.
                                        if (enabled == false)
                                        {
                                            result.Add("web.config Windows Authentication", "Windows Authentication is Disabled");
                                        }
                                    }
                                    catch (Exception exception)
                                    {
                                        _log.Error("There is a problem testing the web.config file", exception);
                                    }
                                }
                            }
                            catch (Exception exception)
                            {
                                _log.Error("There is a problem testing the web.config file", exception);
                            }
                        }
                    }
                    else
                    {
                        result.Add("web.config Impersonation", "ASP.NET impersonation is not Enabled");
                    }
                }
                else
                {
                    result.Add("web.config Impersonation", "ASP.NET impersonation is not Enabled, missing i web.config");
                }
            }
            catch (Exception exception)
            {
                _log.Error("There is a problem testing the web.config file", exception);
            }

            // An empty result becomes null, which Index handles before adding the maintenance
            // entry.
            if (result.Count > 0)
                return result;

            return null;
        }
    }
}
