/*
 * Serves the api/Status endpoints. These report whether the product key is valid, a license
 * description, a per-user status summary and an administrator overview of the product's
 * components. Each key-related path reads the customer name and product key from system parameters
 * and verifies them first as a developer key, then with type value 1; an exception there counts as
 * an invalid key. The status summary is a ShuttleStatus with Log, Monitor and, when it has parts,
 * Gallerel modules. It combines service checks, key expiry warnings, maintenance mode,
 * role-filtered notifications and monitor view counts, and is cached per user for ten seconds. The
 * overview gathers liveness and details for the configuration database, every log database, five
 * product artifacts and every active monitor agent, running slow remote probes on workers that
 * impersonate the Windows identity captured from the request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Description;
using System.Security.Principal;
using Gallerel.WebApi.Attributes;

using IBSS.Libraries.Api;

using IBSS.Libraries.Common.Generic;
using Gallerel.Model.Api.v4.Status;

using IBSS.Libraries.Models.Generic.Api.Collection_Json;

using Gallerel.Model.Config;
using IBSS.Libraries.Models.Generic.Artifacts;
using IBSS.Libraries.Models.Generic.Artifacts.Extensions;
using IBSS.Libraries.Models.Generic.ProductSecurity;
using Gallerel.WebApi.Models.Database;
using Microsoft.Data.SqlClient;
using System.Transactions;
using IBSS.Libraries.Utils;
using Swagger.Net.Annotations;
using IBSS.Libraries.Core;
using Gallerel.Model.Config.Extensions;
using Gallerel.Model.Config.Interfaces;
using IBSS.Libraries.Common.ProductSecurity;
using Newtonsoft.Json;

namespace Gallerel.WebApi.ApiControllers
{
    /// <summary>
    /// API Controller for product key, license, status and overview information
    /// </summary>
    [RoutePrefix("api/Status")]
    [GallerelAuthorization(ProtectionLevels.Administrator)]
    public class StatusController : BaseApiController
    {
        /// <summary>
        /// ProductKeyValid
        /// </summary>
        /// <returns></returns>
        [Route("product")]
        [ActionName("product")]
        [HttpGet]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(bool))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be authenticated and be a member of a role that permits the use of this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.UpgradeRequired, Description = "Expired or invalid product key", Type = typeof(bool))]
        [GallerelAuthorization(ProtectionLevels.Authenticated)]
        public HttpResponseMessage ProductKeyValid()
        {
            // Answers with the text of bool.TrueString ("True") and status 200, or
            // bool.FalseString ("False") and 426 UpgradeRequired. The catch maps any failure to
            // the same False response, for example GetByKey returning null so that reading Value
            // throws.
            try
            {
                var customerName = ((Gallerel.Model.Config.Interfaces.Parameter)SystemParameterManager.GetByKey(SystemParameterKeys.CustomerName)).Value;
                var productKey = ((Gallerel.Model.Config.Interfaces.Parameter)SystemParameterManager.GetByKey(SystemParameterKeys.ProductKey)).Value;

                // Verification is tried as a developer key first; only if that result is invalid
                // is the same name and key verified again with type value 1, and that second
                // result decides.
                var serialKey = IBSS.Libraries.Common.ProductSecurity.SerialKeyVerification.VerifyKey((int)SerialKeyType.Developer, customerName, productKey);

                if (!serialKey.IsValid)
                {
                    serialKey = IBSS.Libraries.Common.ProductSecurity.SerialKeyVerification.VerifyKey(1, customerName, productKey);
                }

                if (serialKey.IsValid)
                {
                    return Response_Json(HttpStatusCode.OK, Request, bool.TrueString.GenerateStreamFromString());
                }
                else
                {
                    return Response_Json(HttpStatusCode.UpgradeRequired, Request, bool.FalseString.GenerateStreamFromString());
                }
            }
            catch
            {
                return Response_Json(HttpStatusCode.UpgradeRequired, Request, bool.FalseString.GenerateStreamFromString());
            }
        }

        /// <summary>
        /// Get Gallerel license information
        /// </summary>
        /// <returns></returns>
        [Route("license")]
        [ActionName("license")]
        [HttpGet]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(string))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be authenticated and be a member of a role that permits the use of this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.UpgradeRequired, Description = "Expired or invalid product key")]
        [GallerelAuthorization(ProtectionLevels.Authenticated)]
        public HttpResponseMessage LicenseInformation()
        {
            // Uses the same two-step key verification as ProductKeyValid. An invalid key, or any
            // exception, yields a bare 426 response with no body instead of a False payload.
            try
            {
                var customerName = ((Gallerel.Model.Config.Interfaces.Parameter)SystemParameterManager.GetByKey(SystemParameterKeys.CustomerName)).Value;
                var productKey = ((Gallerel.Model.Config.Interfaces.Parameter)SystemParameterManager.GetByKey(SystemParameterKeys.ProductKey)).Value;

                var serialKey = IBSS.Libraries.Common.ProductSecurity.SerialKeyVerification.VerifyKey((int)SerialKeyType.Developer, customerName, productKey);

                if (!serialKey.IsValid)
                {
                    serialKey = IBSS.Libraries.Common.ProductSecurity.SerialKeyVerification.VerifyKey(1, customerName, productKey);
                }

                if (serialKey.IsValid)
                {
                    // Trial, Rental and Developer keys report their expiration converted to the
                    // server's local time in yyyy-MM-dd HH:mm:ss form; any other valid type is
                    // described as a full license with no date.
                    var licenseType = string.Empty;

                    if (serialKey.Type == SerialKeyType.Trial)
                    {
                        licenseType = String.Format("Trial license, valid until {0:yyyy-MM-dd HH:mm:ss}", serialKey.ExpirationDate.ToLocalTime());
                    }
                    else if (serialKey.Type == SerialKeyType.Rental)
                    {
                        licenseType = String.Format("Rental license, valid until {0:yyyy-MM-dd HH:mm:ss}", serialKey.ExpirationDate.ToLocalTime());
                    }
                    else if (serialKey.Type == SerialKeyType.Developer)
                    {
                        licenseType = String.Format("Developer license, valid until {0:yyyy-MM-dd HH:mm:ss}", serialKey.ExpirationDate.ToLocalTime());
                    }
                    else
                    {
                        licenseType = "Full license";
                    }

                    // The text is wrapped by CreateCollection_SingleOk and returned through
                    // Response_Ok_WithEtag.
                    return Response_Ok_WithEtag(CreateCollection_SingleOk(licenseType), null);
                }
                else
                {
                    return new HttpResponseMessage(HttpStatusCode.UpgradeRequired);
                }
            }
            catch
            {
                return new HttpResponseMessage(HttpStatusCode.UpgradeRequired);
            }
        }

        /// <summary>
        /// Get Gallerel 'Your Status'.
        /// </summary>
        /// <returns></returns>
        /// <remarks>
        /// Returns ShuttleStatus object.
        /// </remarks>
        [Route("")]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(ShuttleStatus))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be authenticated and be a member of a role that permits the use of this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [GallerelAuthorization(ProtectionLevels.Authenticated)] // Everyone may fetch View STATUS information
        public async Task<HttpResponseMessage> Get()
        {
            // The current Windows identity is captured on the request thread so the cache factory
            // and its worker tasks can impersonate it. The using disposes it when the method
            // returns, which is after the awaited status has been produced.
            try
            {
                using var impersonatedUser = System.Security.Principal.WindowsIdentity.GetCurrent();

                // The cache key is per user: the numeric user id when present, otherwise the
                // domain user name. For example, user id 42 gives api/status/get?userId=42. A call
                // made before the ten-second expiry is expected to get the cached Collection
                // instead of running GetStatus again.
                var cacheKey = currentUser.UserId.HasValue ? string.Format("api/status/get?userId={0}", currentUser.UserId.Value) : "api/status/get?domainUserName=" + currentUser.DomainUserName;
                var status = await _cache.GetOrAddAsync(cacheKey, () => this.GetStatus(impersonatedUser), DateTimeOffset.Now.AddSeconds(10));

                return Response_Ok_WithEtag(status, null);
            }
            catch (Exception ex)
            { 
                // Any failure, including one thrown while building the status, becomes the
                // controller's standard exception response.
                return Response_Exception(ex, "Failed   to fetch status information");
            }

        }

        /// <summary>
        /// Builds the status collection while impersonating the captured identity. The logging and
        /// monitoring checks are started first through cache entries with constant keys, so every
        /// user shares them for ten seconds. They are awaited only near the end, so the key,
        /// maintenance and notification work overlaps with them.
        /// </summary>
        private async Task<Collection> GetStatus(WindowsIdentity impersonatedUser)
        {
            using (impersonatedUser.Impersonate())
            {
                var loggingServiceView = _cache.GetOrAddAsync("StatusController_GetLoggingServiceStatus", () => GetLoggingServiceStatus(impersonatedUser), DateTimeOffset.Now.AddSeconds(10));
                var monitoringServiceView = _cache.GetOrAddAsync("StatusController_GetMonitoringServiceStatus", () => GetMonitoringServiceStatus(impersonatedUser), DateTimeOffset.Now.AddSeconds(10));

                var shuttle = new Gallerel.Model.Api.v4.Status.ShuttleStatus();
                shuttle.Modules = new List<ModuleStatus>();

                // The Log and Monitor modules are always in the shuttle; the Gallerel module is
                // only added at the end if it has collected at least one part.
                var logView = new Gallerel.Model.Api.v4.Status.ModuleStatus();
                logView.Name = "Log";
                logView.Parts = new List<PartStatus>();
                shuttle.Modules.Add(logView);

                var monitorView = new Gallerel.Model.Api.v4.Status.ModuleStatus();
                monitorView.Name = "Monitor";
                monitorView.Parts = new List<PartStatus>();
                shuttle.Modules.Add(monitorView);

                var productView = new Gallerel.Model.Api.v4.Status.ModuleStatus();
                productView.Name = "Gallerel";
                productView.Parts = new List<PartStatus>();

                // Gallerel Key
                PartStatus keyMessage = null;
                // Key part for the Gallerel module. An invalid key or any exception adds a
                // promoted error part. Trial and Rental keys add an expiry part only when
                // KeyExpireWarnings returns one, and every other valid type adds nothing.
                try
                {
                    var customerName = ((Gallerel.Model.Config.Interfaces.Parameter)SystemParameterManager.GetByKey(SystemParameterKeys.CustomerName)).Value;
                    var productKey = ((Gallerel.Model.Config.Interfaces.Parameter)SystemParameterManager.GetByKey(SystemParameterKeys.ProductKey)).Value;

                    var serialKey = IBSS.Libraries.Common.ProductSecurity.SerialKeyVerification.VerifyKey((int)SerialKeyType.Developer, customerName, productKey);

                    if (!serialKey.IsValid)
                    {
                        serialKey = IBSS.Libraries.Common.ProductSecurity.SerialKeyVerification.VerifyKey(1, customerName, productKey);
                    }

                    if (!serialKey.IsValid)
                    {
                        keyMessage = KeyNotValidMessage();
                    }
                    else
                    {
                        var nowUtc = DateTime.UtcNow;

                        if (serialKey.Type == SerialKeyType.Trial)
                        {
                            keyMessage = KeyExpireWarnings(serialKey, nowUtc, "Trial");
                        }
                        else if (serialKey.Type == SerialKeyType.Rental)
                        {
                            keyMessage = KeyExpireWarnings(serialKey, nowUtc, "Rental");
                        }
                        else
                        {
                            keyMessage = null;
                        }
                    }
                }
                catch
                {
                    keyMessage = KeyNotValidMessage();
                }

                if (keyMessage != null)
                {
                    productView.Parts.Add(keyMessage);
                }

                // Check Maintenance Mode status
                var maintenanceMode = _cache.Get<bool?>("SystemParameters/MaintenanceMode");

                // A cached true is used without touching the database. Otherwise the
                // MaintenanceMode parameter is read; only a value that parses as true adds the
                // part and stores true in the cache. A missing, false or unparsable value adds
                // nothing and is read again on the next build.
                if (maintenanceMode.HasValue == true && maintenanceMode.Value == true)
                {
                    // Add maintenance mode validation only from cache!
                    productView.Parts.Add(AddMaintenanceMode());
                }
                else
                {
                    var maintenanceModeDB = SystemParameterManager.GetByKey("MaintenanceMode");

                    if (maintenanceModeDB != null && bool.TryParse(maintenanceModeDB.Value, out var isEnabled))
                    {
                        if (isEnabled)
                        {
                            _cache.Add("SystemParameters/MaintenanceMode", true);
                            productView.Parts.Add(AddMaintenanceMode());
                        }
                    }
                }

                //Notifications
                var userIdOrDomainUserName = currentUser.UserId is not null ? currentUser.UserId?.ToString() : currentUser.DomainUserName;
                // Active notifications for the user's roles are cached per user for one minute,
                // under a key built from the user id or, without one, the domain user name.
                var userNotifications = this._cache.GetOrAdd($"User/{userIdOrDomainUserName}/UserNotifications", () => GetUserNotificationsByRoles(), DateTimeOffset.Now.AddMinutes(1));

                if (userNotifications != null && userNotifications.Count > 0)
                {
                    // Ordered by Status descending, then by Title. Each notification becomes one
                    // part whose Status is cast straight to PartStatusCode, so the meaning relies
                    // on the two enums' numeric values lining up. Link is set only when
                    // GetHrefForItem returns a value.
                    foreach (var userNotification in userNotifications.OrderByDescending(un => un.Status).ThenBy(un => un.Title))
                    {
                        // Add all messages to Gallerel.
                        var link = this.GetHrefForItem(userNotification);

                        var partView = new Gallerel.Model.Api.v4.Status.PartStatus() { Message = userNotification.Title, Status = (PartStatusCode)userNotification.Status, IsPromoted = userNotification.IsPromoted, Count = 1, Link = link != null ? link.ToString() : null };
                        productView.Parts.Add(partView);
                    }
                }

                // Both service checks are awaited together here, so reading their Result
                // properties below does not block.
                await Task.WhenAll(loggingServiceView, monitoringServiceView);

                using (impersonatedUser.Impersonate())
                {
                    // Each service check adds exactly one part to its module, ahead of the monitor
                    // view groups.
                    logView.Parts.Add(loggingServiceView.Result);
                    monitorView.Parts.Add(monitoringServiceView.Result);

                    // Only monitor views visible to the current user's roles are counted.
                    var monitorViews = MonitorViewManager.GetAllStatusByRoles(this.currentUser.Roles.ToList());

                    // Views are grouped by status code, with a missing code mapped to -1, and each
                    // group becomes one part. For example, three Warning views and one view
                    // without a code give two parts, with counts 3 and 1.
                    monitorView.Parts.AddRange(monitorViews.GroupBy(ms => ms.StatusCode.HasValue ? (int)ms.StatusCode.Value : -1).ToDictionary(g => g.Key, g => g.Count()).Select(kv => CreateMonitorViewPart(kv.Value, kv.Key)).ToList()); // Get the status

                    if (productView.Parts.Count > 0)
                    {
                        // Push Gallerel view, Is status about Gallerel Products..
                        shuttle.Modules.Add(productView);
                    }

                    // The shuttle is returned as the Data of a single Item in a Collection whose
                    // Href is the request URI; this Collection is the value Get caches and sends.
                    var item = new Item(){ Data = shuttle };
                    var items = new System.Collections.Generic.List<Item>() { item };

                    var collection = new Collection()
                    {
                        Items = items,
                        Href = Request.RequestUri
                    };

                    return collection;
                }
            }
        }

        private List<Gallerel.Model.Config.UserNotification> GetUserNotificationsByRoles()
        {
            // The user's roles are reduced with GetUniqueItemIds before the active notifications
            // are looked up.
            return this.UserNotificationManager.GetActiveByRoles(this.currentUser.Roles.GetUniqueItemIds());
        }

        private static PartStatus AddMaintenanceMode()
        {
            // Promoted error part shown while maintenance mode is on; both the cached path and the
            // database path use it.
            return new PartStatus() { IsPromoted = true, Count = 1, Message = "Gallerel is now in Maintenance Mode. This state is set by a Gallerel administrator during the update process to a newer version", Status = PartStatusCode.Error };
        }

        private static PartStatus KeyNotValidMessage()
        {
            // Promoted error part used both for a key that fails verification and for any
            // exception raised during verification.
            return new PartStatus() { Message = "Product key not valid", Status = PartStatusCode.Error, IsPromoted = true, Count = 1 };
        }

        private static PartStatus KeyExpireWarnings(SerialKey serialKey, DateTime nowUtc, string typeName)
        {
            // Returns null unless the key expires within 14 whole days, in which case the Gallerel
            // module gets no key part. Each span is cast to int, which truncates toward zero.
            PartStatus view = null;

            var daysLeft = (int)(serialKey.ExpirationDate - nowUtc).TotalDays;
            // Example: 3.5 days left gives daysLeft 3, hoursLeft 84 and minLeft 5040, so the
            // message stays "Trial key expires in 3 days" with status Attention. With 30 minutes
            // left the result is "Trial key expires in 30 minutes" with Error.
            if (daysLeft <= 14)
            {
                var hoursLeft = (int)(serialKey.ExpirationDate - nowUtc).TotalHours;
                var minLeft = (int)(serialKey.ExpirationDate - nowUtc).TotalMinutes;

                view = new PartStatus() { IsPromoted = true, Count = 1, Message = String.Format("{0} key expires in {1} days", typeName, daysLeft), Status = PartStatusCode.Warning };
                // The checks go from finest to coarsest. 60 minutes or less reports minutes and 24
                // hours or less reports hours, both as Error. Otherwise the days message stays,
                // with Error for 2 days or less, Attention for 5 or less, and Warning up to 14.
                if (minLeft <= 60)
                {
                    view.Message = String.Format("{0} key expires in {1} minutes", typeName, minLeft);
                    view.Status = PartStatusCode.Error;
                }
                else if (hoursLeft <= 24)
                {
                    view.Message = String.Format("{0} key expires in {1} hours", typeName, hoursLeft);
                    view.Status = PartStatusCode.Error;
                }
                else if (daysLeft <= 2)
                {
                    view.Status = PartStatusCode.Error;
                }
                else if (daysLeft <= 5)
                {
                    view.Status = PartStatusCode.Attention;
                }
            }

            return view;
        }

        private PartStatus CreateMonitorViewPart(int count, int monitorStatusCode)
        {
            // Turns one group of monitor views into a part. From GetStatus, count comes from a
            // non-empty group, so it is at least 1. Code -1 stands for views without a status
            // code, and any code not listed below keeps status OK and the text "OK".
            var status = PartStatusCode.OK;
            var message = "OK";

            if (count > 0)
            {
                if (monitorStatusCode == -1)
                {
                    status = PartStatusCode.NoMonitorView;
                    message = "Nothing to Monitor";
                }
                else if (monitorStatusCode == (int)MonitorViewStatusCodes.Warning)
                {
                    status = PartStatusCode.Warning;
                    message = "Warning";
                }
                else if (monitorStatusCode == (int)MonitorViewStatusCodes.Error)
                {
                    status = PartStatusCode.Attention;
                    message = "Error";
                }
                else if (monitorStatusCode == (int)MonitorViewStatusCodes.Unavailable)
                {
                    status = PartStatusCode.Unavailable;
                    message = "Unavailable";
                }
                else if (monitorStatusCode == (int)MonitorViewStatusCodes.ConnectionError)
                {
                    status = PartStatusCode.RelationsError;
                    message = "Connection Error";
                }
            }

            // The message is plural only for counts above one; for example, count 3 with Warning
            // gives "3 Warning views". The link points at the monitor views route with the raw
            // code as statusCode, so -1 is passed on for views without a code.
            PartStatus partStatus = new PartStatus { Message = string.Format("{0} {1} view{2}", count, message, count > 1 ? "s" : ""), Count = count, IsPromoted = false, Status = status, Link = string.Format("{0}{1}?statusCode={2}", this.BaseUrlApiPath, MonitorViewsController.RoutePrefix, monitorStatusCode) };

            return partStatus;
        }

        /// <summary>
        /// Get Logging Service status
        /// </summary>
        /// <param name="impersonatedUser"></param>
        /// <returns></returns>
        private Task<PartStatus> GetLoggingServiceStatus(WindowsIdentity impersonatedUser)
        {
            // Reads the artifacts JSON from system parameters, selects the logging service entry
            // and hands it to GetServiceStatus. If reading or parsing throws, the error is logged
            // and a promoted Unavailable part is returned inside a task, so callers await success
            // and failure in the same way.
            try
            {
                using (impersonatedUser.Impersonate())
                {
                    var serviceName = "Logging Service";
                    var service = SystemParameterManager.GetByKey(SystemParameterKeys.ProductArtifactsPath).Value.GetArtifactFromJsonString(ArtifactTypes.LoggingService);
                    return GetServiceStatus(service, serviceName, impersonatedUser);
                }
            }
            catch (Exception ex)
            {
                var logText = "Logging Service failed to fetch the service status. Unknown error: " + ex.Message;
                log.Error(logText, ex);

                return Task.Run(() =>
                {
                    return new PartStatus() { IsPromoted = true, Message = logText, Count = 1, Status = PartStatusCode.Unavailable };
                });
            }
        }

        private Task<PartStatus> GetMonitoringServiceStatus(WindowsIdentity impersonatedUser)
        {
            // Same flow as GetLoggingServiceStatus, but selects the monitoring service entry and
            // uses its own log text.
            try
            {
                using (impersonatedUser.Impersonate())
                {
                    var serviceName = "Monitoring Service";
                    var service = SystemParameterManager.GetByKey(SystemParameterKeys.ProductArtifactsPath).Value.GetArtifactFromJsonString(ArtifactTypes.MonitoringService);

                    return GetServiceStatus(service, serviceName, impersonatedUser);
                }
            }
            catch (Exception ex)
            {
                var logText = "Monitoring Service failed to fetch the service status, unknown error: " + ex.Message;
                log.Error(logText, ex);

                return Task.Run(() =>
                {
                    return new PartStatus() { IsPromoted = true, Message = logText, Count = 1, Status = PartStatusCode.Unavailable };
                });
            }
        }

        private static Task<PartStatus> GetServiceStatus(Artifact service, string serviceName, WindowsIdentity impersonatedUser)
        {
            // Runs the liveness probe on a worker that impersonates the captured identity itself.
            // Offline gives Attention, online gives OK, and an exception gives a logged
            // Unavailable part whose message carries the exception text. Every result is promoted
            // with count 1.
            return Task.Run(() =>
            {
                using (impersonatedUser.Impersonate())
                {
                    ApiConnectionManager serviceManager = new ApiConnectionManager(service) { Timeout = 9 };

                    try
                    {
                        if (!TryGetIsAlive(serviceManager))
                        {
                            // Is offline
                            return new PartStatus() { Message = serviceName + " is now offline", Status = PartStatusCode.Attention, Count = 1, IsPromoted = true };
                        }
                        else
                        {
                            return new PartStatus() { Message = serviceName + " is now online", Status = PartStatusCode.OK, Count = 1, IsPromoted = true }; ;
                        }
                    }
                    catch (Exception ex)
                    {
                        var status = new PartStatus() { Message = serviceName + " failed to fetch the service status. Error: '" + ex.Message + "'", Status = PartStatusCode.Unavailable, Count = 1, IsPromoted = true };
                        log.Error(status.Message, ex);
                        return status;
                    }
                }
            });

        }

        /// <summary>
        /// Get Artifact information from Gallerel Configuration Database and LogService APIs
        /// </summary>
        /// <returns></returns>
        /// <response code="200">Get Artifact information from Gallerel Configuration Database and LogService APIs</response>
        /// <response code="401">The requesting User must be a member of the Gallerel Administrators role to use this function.</response>
        [Route("overview")]
        [ActionName("overview")]
        [HttpGet]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(ArtifactInformation))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [GallerelAuthorization(ProtectionLevels.Administrator)]
        public async Task<HttpResponseMessage> Overview()
        {
            // Collects one ArtifactInformation per component in a fixed order: the configuration
            // database, each log database, the five product artifacts, then the active monitor
            // agents. Each check catches its own errors and marks its entry not alive, so one
            // failing component does not fail the whole response.
            try
            {
                using var impersonatedUser = System.Security.Principal.WindowsIdentity.GetCurrent();

                //* Get the SqlServer.
                var gallerelServer = SystemParameterManager.GetByKey(SystemParameterKeys.ProductArtifactsPath);
                // The SqlServer parameter, when present, holds JSON for SqlServerDetailsDTO. It
                // only affects which server name is used when reading the configuration database
                // details.
                var productServer = SystemParameterManager.GetByKey(SystemParameterKeys.SqlServer);

                SqlServerDetailsDTO sqlServerDetailsDTO = null;
                if (productServer != null)
                {
                    sqlServerDetailsDTO = Newtonsoft.Json.JsonConvert.DeserializeObject<SqlServerDetailsDTO>(productServer.Value);
                }

                // All five product artifacts are selected from the same artifacts JSON held in the
                // ProductArtifactsPath parameter.
                var logApiArtifact = gallerelServer.Value.GetArtifactFromJsonString(ArtifactTypes.LogAPI);
                var webApiArtifact = gallerelServer.Value.GetArtifactFromJsonString(ArtifactTypes.WebAPI);
                var webClientArtifact = gallerelServer.Value.GetArtifactFromJsonString(ArtifactTypes.WebClient);
                var loggingServiceArtifact = gallerelServer.Value.GetArtifactFromJsonString(ArtifactTypes.LoggingService);
                var monitoringServiceArtifact = gallerelServer.Value.GetArtifactFromJsonString(ArtifactTypes.MonitoringService);

                var productArtifacts = new List<Artifact>() { logApiArtifact, webApiArtifact, webClientArtifact, loggingServiceArtifact, monitoringServiceArtifact };

                var result = new List<ArtifactInformation>();

                // Start of Verify connection to configuration database.
                SqlConnection c = new SqlConnection(GallerelConfigDatabaseConnectionString);

                // The SqlConnection is only read for Database and DataSource to build the display
                // URI. The entry starts out alive with an empty error dictionary, and only the
                // catch below marks it down.
                var configDatabaseInfo = new ArtifactInformation()
                {
                    Artifact = new Artifact() { Name = "Configuration Database", Uri = $"database: '{c.Database}' on server: '{c.DataSource}'" },
                    IsAlive = true,
                    Information = new Information() { Errors = new Dictionary<string, string>() }
                };

                SqlConnectionStringBuilder connectionString = new SqlConnectionStringBuilder(GallerelConfigDatabaseConnectionString);

                string serverName = connectionString.DataSource;

                try
                {
                    if (sqlServerDetailsDTO != null && sqlServerDetailsDTO.IsCloudServer)
                    {
                        serverName = sqlServerDetailsDTO.Host;
                    }
                    else
                    {
                        // For a cloud server the configured host is used. Otherwise a data source
                        // of "." is resolved through GetServerName, and any other data source is
                        // replaced by "localhost".
                        serverName = serverName == "." ? serverName = IBSS.Libraries.Utils.IMDatabase.GetServerName(BaseApiController.GallerelConfigDatabaseConnectionString) : "localhost";
                    }
                    configDatabaseInfo.Information = IBSS.Libraries.Utils.IMDatabase.Information(connectionString.ConnectionString, serverName, connectionString.InitialCatalog);

                }
                catch (Exception ex)
                {
                    // On failure the entry is still added, marked not alive, with Type SqlServer,
                    // Version UNKNOWN and the exception message stored under "Failed to get
                    // information".
                    var serverNameLog = serverName;
                    configDatabaseInfo.IsAlive = false;
                    log.Error($"Failed to get database information about configuration database '{serverNameLog}'", ex);
                    configDatabaseInfo.Information = new Information() { Errors = new Dictionary<string, string>(), Type = ArtifactType.SqlServer, Version = "UNKNOWN" };
                    configDatabaseInfo.Information.Errors.Add("Failed to get information", ex.Message);
                }
                result.Add(configDatabaseInfo);
                // End of Verify connection to configuration database.

                // Log Databases
                var logDatabases = this.LogDatabasesManager.GetAll();

                // Each log database is probed with IsAvailable, and details are read only when it
                // is available. The read uses the configuration database connection string
                // together with the log database's host (for cloud servers) or server, and its
                // database name. Start and end dates are added as properties, with an empty end
                // date when it equals DateTime.MinValue.
                foreach (var ld in logDatabases)
                {
                    var logDatabaseInfo = new ArtifactInformation()
                    {
                        Artifact = new Artifact() { Name = "Log Database", Uri = ld.DatabaseOnServerToString() }
                    };

                    try
                    {
                        logDatabaseInfo.IsAlive = this.LogDatabasesManager.IsAvailable(ld);

                        if (logDatabaseInfo.IsAlive)
                        {
                            logDatabaseInfo.Information = IBSS.Libraries.Utils.IMDatabase.Information(connectionString.ConnectionString, ld.IsCloudServer.HasValue && ld.IsCloudServer.Value ? ld.Host : ld.Server, ld.Database);
                            logDatabaseInfo.Information.Properties.Add("Start date", ld.StartDate.ToString());
                            logDatabaseInfo.Information.Properties.Add("End date", ld.EndDate != DateTime.MinValue ? ld.EndDate.ToString() : "");
                        }
                    }
                    catch (Exception ex)
                    {
                        log.Error("There is a problem to get Information about the Log Database: " + logDatabaseInfo.Artifact.Uri, ex);
                        logDatabaseInfo.IsAlive = false;
                    }

                    result.Add(logDatabaseInfo);
                }

                // Product artifacts

                foreach (var artifact in productArtifacts)
                {
                    // The artifact is copied with XApiKey left null, so any key from the artifacts
                    // JSON stays out of the response. Each artifact is probed with default
                    // credentials, and details are read only when it answers as alive.
                    var viewModel = new ArtifactInformation()
                    {
                        Artifact = new Artifact() { Name = artifact.Name, Uri = artifact.Uri, XApiKey = null }
                    };

                    try
                    {
                        //* Get information about Product Artifact.
                        var apiConnectionManager = new ApiConnectionManager(artifact) { UseDefaultCredentials = true };

                        viewModel.IsAlive = apiConnectionManager.IsAlive();

                        if (viewModel.IsAlive)
                        {
                            viewModel.Information = apiConnectionManager.Information();
                        }
                    }
                    catch (Exception ex)
                    {
                        log.Error(String.Format("There is a problem to get Information about the Artifact Name: {0}, URI: '{1}'", viewModel.Artifact.Name, viewModel.Artifact.Uri), ex);
                        viewModel.IsAlive = false;
                    }

                    result.Add(viewModel);
                }

                // Get Monitor Agents
                var monitorAgentInformation = await CallMonitorAgents(impersonatedUser);

                // Monitor agent entries are appended last, in the order GetAllActive returned the
                // agents.
                result.AddRange(monitorAgentInformation);

                return Response_Ok_WithEtag(CreateCollection_MultiOk(result, result.Count, -1, -1), null);
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, "Failed to load the Gallerel Overview");
            }

        }

        /// <summary>
        /// Calls all available Monitoring Agents.
        /// </summary>
        /// <param name="impersonatedUser">Context user</param>
        /// <returns></returns>
        private async Task<List<ArtifactInformation>> CallMonitorAgents(WindowsIdentity impersonatedUser)
        {
            var monitorAgents = new List<Task<ArtifactInformation>>();

            var agents = MonitorAgentManager.GetAllActive(-1, -1, "", "", true, null);

            // Starts one probe per active agent without awaiting each one, so the probes run
            // concurrently. After WhenAll, reading Result does not block and keeps the agents'
            // original order.
            foreach (var agent in agents)
            {
                var viewMonitorAgent = CallMonitoringAgent(agent, impersonatedUser);

                monitorAgents.Add(viewMonitorAgent);
            }

            await Task.WhenAll(monitorAgents);

            return monitorAgents.Select(m => m.Result).ToList();
        }

        /// <summary>
        /// Call and test connection to Monitor Agent instance
        /// </summary>
        /// <param name="monitorAgent"></param>
        /// <param name="impersonatedUser"></param>
        /// <returns></returns>
        private static Task<ArtifactInformation> CallMonitoringAgent(MonitorAgent monitorAgent, WindowsIdentity impersonatedUser)
        {
            // Each agent is probed on a worker that impersonates the captured identity. The probe
            // uses the agent's own URL and authentication key, not default credentials, with a
            // timeout of 10. When the agent is alive, its agent type is added to the details.
            var runner = Task.Run(() =>
            {
                using (impersonatedUser.Impersonate())
                {
                    var viewModel = new ArtifactInformation()
                    {
                        Artifact = new Artifact() { Name = ("Monitoring Agent: " + monitorAgent.Name), Uri = monitorAgent.ServiceURL }
                    };

                    try
                    {
                        //* Get information about Product Artifact.
                        var apiConnectionManager = new ApiConnectionManager(monitorAgent.ServiceURL, monitorAgent.AuthenticationKey) { Timeout = 10, UseDefaultCredentials = false };

                        viewModel.IsAlive = apiConnectionManager.IsAlive();

                        if (viewModel.IsAlive)
                        {
                            viewModel.Information = apiConnectionManager.Information();
                            viewModel.Information.Properties.Add("Agent Type", monitorAgent.AgentType);
                        }
                    }
                    catch
                    {
                        // Any exception only marks the agent not alive, without logging, so the
                        // overview still completes with an entry for this agent.
                        viewModel.IsAlive = false;
                    }

                    return viewModel;
                }
            });

            return runner;
        }
    }
}
