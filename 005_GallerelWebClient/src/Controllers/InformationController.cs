/*
 * Serves a JSON status report for this web client, and it can be read without logging in. Index
 * gathers the file version, host and IIS site details of the running assembly, then runs two
 * health checks: TestWebAPI calls the configured Web API through GetDataRaw, and TestWebConfig
 * looks at impersonation and IIS authentication settings. Each check returns a dictionary of
 * problem descriptions, or null when it finds none. The problems are merged and added to the
 * report only if there are any. The report is wrapped as the single item of a collection-style
 * response.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Web;
using System.Web.Configuration;
using System.Web.Mvc;
using IBSS.Libraries.Api.Extensions;
using IBSS.Libraries.Models.Generic.Artifacts;
using IBSS.Libraries.Models.Generic.Api.Collection_Json;
using Microsoft.Web.Administration;
using System.Web.Hosting;
using System.Reflection;
using System.Diagnostics;

namespace Gallerel.WebClient.Controllers
{
    /// <summary>
    /// Get version information.
    /// </summary>
    public class InformationController : Controller
    {
        private static readonly log4net.ILog _log = log4net.LogManager.GetLogger("InformationController");

        /// <summary>
        /// Always ends in '/' once the constructor has run, so GetDataRaw can add a relative path
        /// straight after it.
        /// </summary>
        private readonly string _webApiBaseAddress;

        /// <summary>
        /// Initializes a new instance of the <see cref="InformationController"/> class.
        /// </summary>
        public InformationController()
        {
            this._webApiBaseAddress = ConfigurationManager.AppSettings["WebApiBaseAddress"].ToString();
            if (this._webApiBaseAddress.Last() != '/')
            {
                this._webApiBaseAddress = this._webApiBaseAddress + "/";
            }
        }

        /// <summary>
        /// Get information about me.
        /// </summary>
        /// <returns>Information</returns>
        [AllowAnonymous]
        [OutputCache(VaryByParam = "none", Duration = 5)]
        public JsonResult Index()
        {
            Information information = new Information();

            // Reads the Win32 version resource of the assembly file on disk. FileVersion becomes
            // the version, and ProductVersion is reported as build information.
            var fileVersionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(typeof(InformationController)).Location);
            string assemblyVersion = fileVersionInfo.FileVersion;

            information.Type = ArtifactType.Web;
            information.Version = assemblyVersion;

            information.Properties =
                new Dictionary<string, string>
                {
                    {"MachineName", System.Environment.MachineName},
                    {"InstallationPath", Path.GetDirectoryName(HostingEnvironment.ApplicationPhysicalPath)},
                    {"Site", HostingEnvironment.SiteName},
                    {
                        "ApplicationPool",
                        System.Environment.GetEnvironmentVariable("APP_POOL_ID", EnvironmentVariableTarget.Process)
                    },
                    {"VirtualPath", HostingEnvironment.ApplicationVirtualPath},
                    {"BuildInformation", fileVersionInfo.ProductVersion}
                };

            var detectedErrors = new Dictionary<string, string>();

            // TestWebAPI catches its own request failures, so it is not wrapped in a try block
            // here.
            var webApiTestResult = TestWebAPI();
            if (webApiTestResult != null)
            {
                foreach (KeyValuePair<string, string> item1 in webApiTestResult)
                {
                    // The two checks use different key texts, so merging both into one dictionary
                    // with Add does not hit a duplicate key.
                    detectedErrors.Add(item1.Key, item1.Value);
                }
            }

            try
            {
                var webConfigTestResult = TestWebConfig();
                if (webConfigTestResult != null)
                {
                    foreach (KeyValuePair<string, string> item2 in webConfigTestResult)
                    {
                        detectedErrors.Add(item2.Key, item2.Value);
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error("There is a problem testing the Web.Config file", ex);
            }

            // Errors is left unset when both checks pass, so a healthy report has no error
            // entries.
            if (detectedErrors.Count > 0)
            {
                information.Errors = detectedErrors;
            }

            var collection = new Collection { Version = assemblyVersion, Items = new List<Item>() };

            var item = new Item { Data = information };
            collection.Items.Add(item);

            var model = new ApiCollection { Collection = collection };
            // MVC refuses to return JSON to a GET request unless AllowGet is given.
            return this.Json(model, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Reports a problem when ASP.NET impersonation is off. When it is on, it reads IIS
        /// applicationHost configuration and reports anonymous authentication being on or Windows
        /// authentication being off. Each IIS read has its own catch, so a setting that cannot be
        /// read is silently left out of the report.
        /// </summary>
        private Dictionary<string, string> TestWebConfig()
        {
            var test = new Dictionary<string, string>();

            try
            {
                object impersonationValueObject = ConfigurationManager.GetSection("system.web/identity");
                if (impersonationValueObject != null)
                {
                    var impersonateConfigurationValue = ((IdentitySection)impersonationValueObject).Impersonate;
                    // The IIS authentication checks only run when impersonation is enabled.
                    if (!impersonateConfigurationValue)
                    {
                        test.Add("web.config Impersonation", "ASP.NET impersonation is not Enabled");
                    }
                    else
                    {
                        //Check for enabled anonymous authentication
                        try
                        {
                            // ServerManager needs the process to be allowed to read
                            // applicationHost.config. When it is not, the outer catch drops both
                            // IIS checks.
                            using (ServerManager iisManager = new ServerManager())
                            {
                                Microsoft.Web.Administration.Configuration iisConfig = iisManager.GetApplicationHostConfiguration();

                                // The configuration location is the site name plus the virtual
                                // path, for example "Default Web Site" and "/Gallerel" giving
                                // "Default Web Site/Gallerel".
                                string site = HostingEnvironment.SiteName +
                                              HostingEnvironment.ApplicationVirtualPath;

                                try
                                {
                                    var siteId = HostingEnvironment.SiteName;

                                    Microsoft.Web.Administration.ConfigurationSection authenticationSection =
                                        iisConfig.GetSection(
                                            "system.webServer/security/authentication/anonymousAuthentication",
                                            site);

                                    if ((bool)authenticationSection["enabled"])
                                    {
                                        test.Add("web.config Anonymous Authentication",
                                            "Anonymous Authentication is Enabled");
                                    }
                                }
                                catch
                                {
                                    // ignored
                                }

                                try
                                {
                                    Microsoft.Web.Administration.ConfigurationSection authenticationSection =
                                        iisConfig.GetSection(
                                            "system.webServer/security/authentication/windowsAuthentication", site);

                                    if (!(bool)authenticationSection["enabled"])
                                    {
                                        test.Add("web.config Windows Authentication",
                                            "Windows Authentication is Disabled");
                                    }
                                }
                                catch
                                {
                                    // ignored
                                }
                            }
                        }
                        catch
                        {
                            // ignored
                        }
                    }
                }
                else
                {
                    // A missing identity section is reported under the same key as disabled
                    // impersonation, with its own message.
                    test.Add("web.config Impersonation",
                        "ASP.NET impersonation is not Enabled, missing i web.config");
                }
            }
            catch
            {
            }

            // Returns null instead of an empty dictionary, which matches the null checks in Index.
            if (test.Count > 0)
            {
                return test;
            }

            return null;
        }

        private Dictionary<string, string> TestWebAPI()
        {
            Dictionary<string, string> test = new Dictionary<string, string>();

            try
            {
                // An entry is added only when the request throws or the reply cannot be parsed as
                // "true" or "false". A reply of "false" adds nothing.
                bool alive = Boolean.Parse(this.GetDataRaw("IsAlive"));
            }
            catch (Exception ex)
            {
                // Includes the base address it used, so a wrong WebApiBaseAddress setting is
                // visible in the report.
                test.Add("Can not query the WebAPI", "WebApiBaseAddress: " + _webApiBaseAddress + "\r\nError: " + ex.Message);
            }

            try
            {
                // The same parse-or-fail test is used for the product key status endpoint.
                var productTest = Boolean.Parse(this.GetDataRaw("api/status/product"));
            }
            catch (Exception ex)
            {
                test.Add("Bad product key", ex.Message);
            }


            if (test.Count > 0)
            {
                return test;
            }

            return null;
        }

        /// <summary>
        /// Downloads the reply as a raw string from the configured base address plus requestUri.
        /// Any network or HTTP failure comes back to the caller as an exception.
        /// </summary>
        public string GetDataRaw(string requestUri)
        {
            using (var client = new WebClientExtension())
            {
                // Sends the Windows credentials of the current identity, so the Web API can
                // authenticate this site without a login form.
                client.UseDefaultCredentials = true;
                // The reply body is decoded as UTF-8.
                client.Encoding = System.Text.Encoding.UTF8;

                try
                {
                    return client.DownloadString(_webApiBaseAddress + requestUri);
                }
                finally
                {
                    client.Dispose();
                }
            }
        }


    }
}
