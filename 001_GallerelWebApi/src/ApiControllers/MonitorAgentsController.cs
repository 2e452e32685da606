/*
 * An ASP.NET Web API controller for administering monitoring agents. It lists, reads, creates,
 * edits, deletes and restores agent records through MonitorAgentManager. Other actions reach a
 * live agent through an ApiConnectionManager built from the agent's ServiceURL and
 * AuthenticationKey, to check liveness, fetch diagnostics, and read or write its remote
 * configuration behind a version check. It also pages configuration backups and the resources
 * under an agent, and forwards a sync request to the monitoring service. Most actions load the
 * agent first and answer 404 when it is missing. Results are wrapped in Collection+JSON by
 * base-class helpers, and caught exceptions become error responses.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.Json.Nodes;
using System.Web.Http;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;
using IBSS.Libraries.Api;
using IBSS.Libraries.Api.Exceptions;
using IBSS.Libraries.Common.Generic;
using IBSS.Libraries.Core;
using Gallerel.Model;
using Gallerel.Model.Api.v1_0;
using Gallerel.Model.Config;
using Gallerel.Model.Config.Interfaces;
using Gallerel.Model.Config.Types;
using Gallerel.Model.Core;
using Gallerel.Model.Queries;
using Gallerel.Model.Queries.Interfaces;
using IBSS.Libraries.Models.Generic.Api.Collection_Json;
using IBSS.Libraries.Models.Generic.Artifacts.Extensions;
using IBSS.Libraries.Models.Generic.AutoFields;
using IBSS.Libraries.Models.Generic.File;
using log4net;
using Newtonsoft.Json;
using Gallerel.WebApi.Attributes;
using Gallerel.WebApi.Models;
using Gallerel.WebClient.Models;
using Swagger.Net.Annotations;

namespace Gallerel.WebApi.ApiControllers
{
    /// <summary>
    ///     Monitoring Agents
    /// </summary>
    /// <remarks>
    ///     The Monitoring Service (Windows service installed) connects to Monitoring Agents
    /// </remarks>
    [RoutePrefix("api/MonitorAgents")]
    [GallerelAuthorization(ProtectionLevels.Administrator)]

    public class MonitorAgentsController : BaseApiController
    {
        /// <summary>
        /// Holds the route segment without the "api/" part that the RoutePrefix attribute adds.
        /// </summary>
        internal static string RoutePrefix = "MonitorAgents";

        /// <summary>
        /// This action's attribute names Administrator and Repository, where the class attribute
        /// names Administrator alone.
        /// </summary>
        [GallerelAuthorization(ProtectionLevels.Administrator | ProtectionLevels.Repository)]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(IEnumerable<MonitorAgent>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]

        [Route("")]
        [HttpGet]
        public HttpResponseMessage List(bool? includeDeleted = null,
            int numberOfItems = 25, int page = 1, string filter = "", string agentType = "", string orderBy = null, bool basicModel = false)
        {
            // Both branches below count first and fetch second, so the page check can use the
            // count before any rows are loaded.
            try
            {
                List<MonitorAgent> items = new List<MonitorAgent>();
                int totalNumberOfMonitorAgents = 0;
                int unfilteredNumberOfMonitorAgents = 0;

                // A null includeDeleted counts as false, so only an explicit true takes the branch
                // that also counts and returns deleted agents.
                if (includeDeleted != null && (bool)includeDeleted)
                {
                    totalNumberOfMonitorAgents = MonitorAgentManager.CountAll(filter, agentType);
                    // The unfiltered count only goes into a response header; the filtered total
                    // drives paging and the collection links.
                    unfilteredNumberOfMonitorAgents = UnfilteredCount(true, filter, totalNumberOfMonitorAgents);

                    // When the page lies outside the total, nothing is fetched and an empty list
                    // is returned, but the total is still reported.
                    if (ValidPaginationGetAll(totalNumberOfMonitorAgents, numberOfItems, page))
                        items = MonitorAgentManager.GetAll(numberOfItems, page, filter, agentType, basicModel, orderBy);
                }
                else
                {
                    // This is the default path, which counts and returns active agents only.
                    totalNumberOfMonitorAgents = MonitorAgentManager.CountAllActive(filter, agentType);
                    unfilteredNumberOfMonitorAgents = UnfilteredCount(false, filter, totalNumberOfMonitorAgents);

                    if (ValidPaginationGetAll(totalNumberOfMonitorAgents, numberOfItems, page))
                        items = MonitorAgentManager.GetAllActive(numberOfItems, page, filter, agentType, basicModel, orderBy);
                }

                // Example: a filter matching 3 of 40 active agents gives a collection total of 3
                // and an unfiltered-count header of 40.
                return Response_Ok_WithEtag(CreateCollection_MultiOk_WithLinks(items, totalNumberOfMonitorAgents, page, numberOfItems), CreateHeaderUnfilteredNumberOfItems(unfilteredNumberOfMonitorAgents));
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, "Could not list sources");
            }
        }

        /// <summary>
        /// Only the text filter decides whether a recount is needed. With an empty filter the total
        /// is returned as it is, even when agentType narrowed it. With a filter, the recount passes
        /// a null filter and an empty agent type, which drops both.
        /// </summary>
        private int UnfilteredCount(bool includeDeleted, string filter, int totalNumberOfMonitorAgents)
        {

            // Check if Filtered=true -> Get unfiltered count
            // Check if Filtered=false -> Return total count
            int unfilteredNumberOfMonitorAgents = 0;

            // An empty filter reuses the caller's total, so no second query is made.
            if (string.IsNullOrEmpty(filter))
                unfilteredNumberOfMonitorAgents = totalNumberOfMonitorAgents;
            else if (includeDeleted)
                unfilteredNumberOfMonitorAgents = MonitorAgentManager.CountAll(null, "");
            else
                unfilteredNumberOfMonitorAgents = MonitorAgentManager.CountAllActive(null, "");

            return unfilteredNumberOfMonitorAgents;
        }

        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(MonitorAgent))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]

        [Route("{id:int}")]
        [HttpGet]
        public HttpResponseMessage Get(int id, bool basicModel = false)
        {
            try
            {
                // basicModel is passed straight to the manager, which decides how much of the
                // agent is loaded.
                MonitorAgent m = MonitorAgentManager.GetById(id, basicModel);

                // A missing agent gets a 404 whose message echoes the requested id.
                if (m == null)
                    return Response_NotFound("404", "Not Found", $"The provided Monitoring Agent id '{id}' does not match with any of the existing Monitoring Agents.");

                // The single agent is wrapped in a one-item collection, and the response carries
                // an ETag.
                return Response_Ok_WithEtag(CreateCollection_SingleOk(m));
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, $"Failed to get Monitoring Agent with id={id}");
            }
        }

        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(List<MonitorAgent>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [Route("GetByServiceIdsOrContractIds")]
        [ActionName("GetByServiceIdsOrContractIds")]
        [HttpGet]
        public HttpResponseMessage GetByServiceIdsOrContractIds(string serviceIds = "", string contractIds = "", int numberOfItems = -1, int page = -1, string filter = "")
        {
            try
            {
                // The cache key is built from every argument, with null strings turned into empty
                // ones so that null and "" share an entry. Example: serviceIds "5", contractIds
                // "7" and the other defaults give "5_7_-1_-1_".
                string joinedArguments = string.Join("_", serviceIds == null ? string.Empty : serviceIds.ToString(),
                    contractIds == null ? string.Empty : contractIds.ToString(), numberOfItems.ToString(), page.ToString(), filter == null ? string.Empty : filter);

                // Within ten seconds of a build, a request with the same arguments is answered
                // from the cached collection. The factory runs only when the key has no entry, and
                // Response(this) turns the CachedResult into the HTTP response.
                return _cache.GetOrAdd($"MonitorAgents_GetByServiceIdsOrContractIds_{joinedArguments}", () =>
                {
                    // Both id strings are parsed by GetIntListFromString. numberOfItems, page and
                    // filter go to the manager unchanged, including the -1 defaults.
                    List<MonitorAgent> items = MonitorAgentManager.GetAllByServiceIdsOrContractIds(GetIntListFromString(serviceIds), GetIntListFromString(contractIds), numberOfItems, page, filter);

                    // The total handed to the collection is the number of items returned by this
                    // call.
                    Collection items2 = CreateCollection_MultiOk(items, items.Count, page, numberOfItems);

                    return new CachedResult { Collection = items2 };
                },
                    DateTimeOffset.UtcNow.AddSeconds(10)).Response(this);
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, $"Failed to get monitor agents by service or contract ids: {serviceIds}; {contractIds} ");
            }
        }

        [SwaggerResponse(HttpStatusCode.Created, Type = typeof(MonitorAgent))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.BadRequest, Description = "The input data is invalid", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]

        [Route("")]
        [ActionName("Add")]
        [HttpPost]
        public HttpResponseMessage Add(MonitorAgent data)
        {
            try
            {
                // The validation errors and the name-in-use error are gathered into one list, so
                // the client sees all of them in a single 400.
                var inputErrors = ValidateItem(data);

                if (!MonitorAgentManager.IsNameAvailable(data.Name))
                    inputErrors.Add(new Error { Title = "Monitoring Agent name", Message = "Monitoring Agent name already in use on another Monitoring Agent" });

                // Nothing is saved while any input error remains.
                if (inputErrors.Count > 0)
                    return Response_BadRequest("400", "Bad Request", "Input error(s)", inputErrors);

                // A fresh SequentialGuid is generated for each write and passed to the manager
                // together with the data.
                SequentialGuid sequentialGuid = SequentialGuid.NewSequentialGuid();
                MonitorAgent savedData = MonitorAgentManager.Save(data, sequentialGuid);

                // Add answers 201 Created with the object returned by Save, rather than with the
                // posted body.
                return Response_Created(CreateCollection_SingleOk(savedData));
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, "Add Monitoring Agent");
            }
        }

        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(MonitorAgent))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.BadRequest, Description = "The input data is invalid", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]

        [Route("{id:int}")]
        [HttpPut]
        public HttpResponseMessage Edit(int id, MonitorAgent data)
        {
            try
            {
                // The stored agent is loaded first, both for the 404 check and to compare its
                // current name with the new one.
                MonitorAgent oldData = MonitorAgentManager.GetById(id, true);

                if (oldData == null)
                    return Response_NotFound("404", "Not Found", $"The provided Monitoring Agent id '{id}' does not match with any of the existing Monitoring Agents.");

                // The route id is written into the body, so validation and Save see the route's id
                // whatever id the body carried.
                data.MonitorAgentId = id;
                var inputErrors = ValidateItem(data);

                // Name availability is checked only when Strings.Compare finds the new name
                // different from the stored one, so an edit that keeps its own name is not
                // rejected as a duplicate.
                if (!(Strings.Compare(oldData.Name, data.Name, true)))
                {
                    if (!MonitorAgentManager.IsNameAvailable(data.Name))
                        inputErrors.Add(new Error { Title = "Monitoring Agent name", Message = "Monitoring Agent name already in use on another Monitoring Agent" });
                }

                if (inputErrors.Count > 0)
                    return Response_BadRequest("400", "Bad Request", "Input error(s)", inputErrors);

                SequentialGuid sequentialGuid = SequentialGuid.NewSequentialGuid();
                // oldData is reused to hold the saved result that goes back to the client.
                oldData = MonitorAgentManager.Save(data, sequentialGuid);

                return Response_Ok(CreateCollection_SingleOk(oldData));
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, "Failed to save Monitoring Agent");
            }
        }

        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(bool))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]

        [Route("{id:int}/Restore")]
        [HttpPut]
        public HttpResponseMessage Restore(int id)
        {
            try
            {
                // No existence check is made here; the manager receives the id and a new
                // SequentialGuid, and any exception it raises becomes an error response.
                SequentialGuid sequentialGuid = SequentialGuid.NewSequentialGuid();
                MonitorAgentManager.Restore(id, sequentialGuid);

                // The body is a one-item collection whose data is the text of
                // ActionStatus.Restored, and whose Href is the request URI.
                Collection collection = new Collection
                {
                    Href = Request.RequestUri,
                    Items = new List<Item>
                    {
                        new Item{ Data = ActionStatus.Restored.ToString() }
                    }
                };

                return Response_Ok_WithEtag(collection);
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, $"Failed to restore Monitoring Agent {id}");
            }
        }

        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(bool))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]

        [Route("{id:int}")]
        [HttpDelete]
        public HttpResponseMessage Delete(int id)
        {
            try
            {
                SequentialGuid sequentialGuid = SequentialGuid.NewSequentialGuid();
                // As with Restore, the id goes straight to the manager with a new SequentialGuid,
                // and the reply is the text of ActionStatus.Deleted.
                MonitorAgentManager.Delete(id, sequentialGuid);

                Collection collection = new Collection
                {
                    Href = Request.RequestUri,
                    Items = new List<Item>
                    {
                        new Item{ Data = ActionStatus.Deleted.ToString() }
                    }
                };

                return Response_Ok_WithEtag(collection);
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, "Failed to delete Monitoring Agent");
            }
        }

        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(MonitorAgentStatus))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [Route("{id:int}/Status")]
        [HttpGet]
        [ActionName("Status")]
        public HttpResponseMessage GetAliveStatus(int id)
        {
            try
            {
                // The agent is loaded with basicModel true, because only its URL, key and ping
                // fields are needed.
                MonitorAgent m = MonitorAgentManager.GetById(id, true);

                if (m == null)
                    return Response_NotFound("404", "Not Found", $"The provided Monitoring Agent id '{id}' does not match with any of the existing Monitoring Agents.");

                Collection errors = new Collection();
                ApiConnectionManager api = new ApiConnectionManager(m.ServiceURL, m.AuthenticationKey);
                MonitorAgentStatus status = new MonitorAgentStatus();

                // The agent's own IsAlive action is called through a plain GetAction, so the raw
                // status code, body and exception are all available.
                ApiResponse response = api.GetAction("IsAlive");

                // The agent counts as alive only on HTTP 200 with a body of exactly "true". The
                // case-sensitive comparison means a body of "True" or "true " counts as offline.
                if (string.Compare(response.Body, "true") == 0 && response.StatusCode == HttpStatusCode.OK)
                {
                    status.IsAlive = true;
                }
                else
                {
                    status.IsAlive = false;

                    // A transport exception takes priority for the message; otherwise the
                    // unexpected body is quoted.
                    if (response.Exception != null)
                    {
                        errors.Error = new Error { Code = response.StatusCode.ToString(), Message = $"Exception : '{response.Exception.Message}'", Title = "Offline, the Monitoring Agent is not available right now" };
                    }
                    else
                    {
                        errors.Error = new Error { Code = response.StatusCode.ToString(), Message = $"Received : '{response.Body}'", Title = "Offline, the Monitoring Agent is not available right now" };
                    }
                }

                // The manager receives the agent and the outcome of the check, and returns the
                // value used as LastPing.
                status.LastPing = MonitorAgentManager.AliveStatus(m, status.IsAlive);

                // The response is the agent itself, with LastPing and IsAlive overwritten from
                // this check.
                m.LastPing = status.LastPing;
                m.IsAlive = status.IsAlive;

                return Response_Ok(CreateCollection_SingleOk(m));
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, "Monitoring Agent Alive Status");
            }
        }

        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(bool))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]

        [Route("{id:int}/IsAlive")]
        [HttpGet]
        [ActionName("IsAlive")]
        public HttpResponseMessage GetIsAlive(int id)
        {
            try
            {
                MonitorAgent m = MonitorAgentManager.GetById(id, true);

                if (m == null)
                    return Response_NotFound("404", "Not Found", $"The provided Monitoring Agent id '{id}' does not match with any of the existing Monitoring Agents.");

                ApiConnectionManager api = new ApiConnectionManager(m.ServiceURL, m.AuthenticationKey);

                // The agent's Timeout is used when it is set; otherwise the client gets 5, in
                // whatever unit ApiConnectionManager uses.
                if (m.Timeout != null)
                    api.Timeout = (int)m.Timeout;
                else
                    api.Timeout = 5;

                // Here liveness comes from ApiConnectionManager.IsAlive, unlike the Status action,
                // which inspects the raw response itself.
                MonitorAgentStatus status = new MonitorAgentStatus { IsAlive = api.IsAlive() };

                // The body is a one-item collection holding just the boolean.
                return Response_Ok_WithEtag(CreateCollection_SingleOk(status.IsAlive));
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, "Failed to check alive of Monitoring Agent");
            }
        }

        /// <summary>
        /// This action returns the Transfer object from the agent, wrapped in a collection. The
        /// DiagnosticsDownload action further down returns the decompressed file instead.
        /// </summary>
        [ActionName("DiagnosticsDownload")]
        public HttpResponseMessage GetDiagnosticsDownload(int id)
        {
            try
            {
                MonitorAgent m = MonitorAgentManager.GetById(id, true);

                if (m == null)
                    return Response_NotFound("404", "Not Found", $"The provided Monitoring Agent id '{id}' does not match with any of the existing Monitoring Agents.");

                Collection errors = new Collection();

                ApiConnectionManager api = new ApiConnectionManager(m.ServiceURL, m.AuthenticationKey);

                // The timeout rule is the same as in IsAlive: the agent's own value, or 5 when it
                // has none.
                if (m.Timeout != null)
                    api.Timeout = (int)m.Timeout;
                else
                    api.Timeout = 5;

                Transfer response = api.DiagnosticsDownload();
                return Response_Ok_WithEtag(CreateCollection_SingleOk(response));
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, "Failed to download diagnostic file from Monitoring Agent");
            }
        }

        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(RemoteConfiguration))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]

        [Route("{id:int}/Configuration")]
        [ActionName("Configuration")]
        [HttpGet]
        public HttpResponseMessage MonitorAgentConfiguration(int id)
        {
            try
            {
                MonitorAgent m = MonitorAgentManager.GetById(id, true);

                if (m == null)
                    return Response_NotFound("404", "Not Found", $"The provided Monitoring Agent id '{id}' does not match with any of the existing Monitoring Agents.");

                // Agents without authentication are refused with a 500 before any network call is
                // made.
                if (!m.AuthenticationEnabled)
                    return Response_InternalServerError("500", "Authentication", "Authentication must be enabled for the Monitoring Agent to allow configuration.", null);

                ApiConnectionManager api = new ApiConnectionManager(m.ServiceURL, m.AuthenticationKey);
                RemoteConfiguration response;

                // The liveness probe comes first; an agent that does not answer gets a 503 without
                // a configuration request.
                if (api.IsAlive())
                {
                    try
                    {
                        response = api.Configuration();
                    }
                    catch (WebException ex)
                    {
                        // Only a 401 from the agent is turned into a 401 for the caller; the
                        // rethrow sends every other web error to the outer catch and
                        // Response_Exception.
                        HttpWebResponse respone = (HttpWebResponse)ex.Response;

                        if (respone != null && respone.StatusCode == HttpStatusCode.Unauthorized)
                            return Response_Unauthorized("401", "Unauthorized", "The Monitoring Agent is not available due to wrong Authentication Key check settings and try again", null);

                        throw;
                    }
                }
                else
                    return Response_ServiceUnavailable("503", "Monitoring Agent Unavailable", "The Monitoring Agent is not available at the moment");

                return Response_Ok_WithEtag(CreateCollection_SingleOk(response));
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, "Unable to get Monitoring Agent Remote Configuration");
            }
        }

        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(string))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]

        [Route("{id:int}/ConfigurationVersion")]
        [ActionName("ConfigurationVersion")]
        [HttpGet]
        public HttpResponseMessage MonitorAgentConfigurationVersion(int id)
        {
            try
            {
                MonitorAgent m = MonitorAgentManager.GetById(id, true);

                if (m == null)
                    return Response_NotFound("404", "Not Found", $"The provided Monitoring Agent id '{id}' does not match with any of the existing Monitoring Agents.");

                if (!m.AuthenticationEnabled)
                    return Response_InternalServerError("500", "Authentication", "Authentication must be enabled for the Monitoring Agent to allow configuration.", null);

                ApiConnectionManager api = new ApiConnectionManager(m.ServiceURL, m.AuthenticationKey);
                RemoteConfiguration response;

                if (api.IsAlive())
                {
                    try
                    {
                        // The same fetch as Configuration, but only the Version inside the
                        // settings is returned.
                        response = api.Configuration();
                    }
                    catch (WebException ex)
                    {
                        HttpWebResponse respone = (HttpWebResponse)ex.Response;

                        if (respone != null && respone.StatusCode == HttpStatusCode.Unauthorized)
                            return Response_Unauthorized("401", "Unauthorized", "The Monitoring Agent is not available due to wrong Authentication Key check settings and try again", null);

                        throw;
                    }
                }
                else
                    return Response_ServiceUnavailable("503", "Monitoring Agent Unavailable", "The Monitoring Agent is not available at the moment");

                // Settings is a JSON string; only its Version field is read through ConfigVersion.
                var configVersion = JsonConvert.DeserializeObject<ConfigVersion>(response.Settings);
                return Response_Ok_WithEtag(CreateCollection_SingleOk(configVersion.Version));
            }
            catch (Exception ex)
            {
                // Any exception here is logged and answered with a 404 carrying the agent id, not
                // sent through Response_Exception.
                var error = $"Error getting Monitoring Agent Remote Configuration Version, Id={id}";
                log.Error(error, ex);
                return Response_NotFound("404", "Not Found", error);
            }
        }

        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(RemoteConfiguration))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]

        [Route("{id:int}/SaveConfiguration")]
        [ActionName("SaveConfiguration")]
        [HttpPut]
        public HttpResponseMessage SaveConfiguration(int id, [FromBody] string settings)
        {
            try
            {
                // The raw body string is passed to the shared path that RestoreConfiguration also
                // uses.
                return ManageMonitorAgentConfiguration(id, settings);
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, "Save Monitoring Agent Remote Configuration");
            }
        }

        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(IEnumerable<MonitorAgentConfigurationBackup>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]

        [Route("{id:int}/Backups")]
        [ActionName("Backups")]
        [HttpGet]
        public HttpResponseMessage Backups(int id, int numberOfItems = 25, int page = 1, string orderBy = null)
        {
            try
            {
                List<MonitorAgentConfigurationBackup> items = new List<MonitorAgentConfigurationBackup>(0);

                int totalNumberOfMonitorAgentConfigurationBackups = 0;
                int unfilteredNumberOfMonitorAgentConfigurationBackups = 0;


                // ItemSelect names the backup item type, and OrderedPagedResult carries the page
                // size, page number and order for the fetch.
                ItemSelect itemSelect = new ItemSelect(ConfigItemTypes.BackupMonitorAgent);
                OrderedPagedResult orderedPagedResult = new OrderedPagedResult(numberOfItems, page, orderBy);

                // The only condition is an ItemIdWhere of type ConfigItemTypes.Resource holding
                // the route id.
                List<IQueryWhere> queryWhere = new List<IQueryWhere>
                {
                    new ItemIdWhere(ConfigItemTypes.Resource, id)
                };

                totalNumberOfMonitorAgentConfigurationBackups = MonitorAgentConfigurationBackupManager.Count(queryWhere);
                // The unfiltered count uses the same conditions list, so with this single
                // condition the header value equals the total.
                unfilteredNumberOfMonitorAgentConfigurationBackups = UnfilteredMonitorAgentConfigurationBackupCount(queryWhere, totalNumberOfMonitorAgentConfigurationBackups);

                // When the requested page lies outside the total, the list stays empty and only
                // the counts are reported.
                if (ValidPaginationGetAll(totalNumberOfMonitorAgentConfigurationBackups, numberOfItems, page))
                    items = MonitorAgentConfigurationBackupManager.Get(itemSelect, queryWhere, orderedPagedResult);

                return Response_Ok_WithEtag(CreateCollection_MultiOk_WithLinks(items, totalNumberOfMonitorAgentConfigurationBackups, page, numberOfItems), CreateHeaderUnfilteredNumberOfItems(unfilteredNumberOfMonitorAgentConfigurationBackups));
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, "Could not load Monitoring Agent Configuration Backups");
            }
        }

        /// <summary>
        /// Recounts with whatever conditions it is given and returns that count, whatever the total
        /// passed in.
        /// </summary>
        private int UnfilteredMonitorAgentConfigurationBackupCount(List<IQueryWhere> unfilteredQueryWhere, int totalNumberOfItems)
        {
            // Always return the total count
            return MonitorAgentConfigurationBackupManager.Count(unfilteredQueryWhere);
        }

        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(RemoteConfiguration))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]

        [Route("{id:int}/RestoreConfiguration")]
        [ActionName("RestoreConfiguration")]
        [HttpPut]
        public HttpResponseMessage RestoreConfiguration(int id, [FromBody] int monitorAgentBackupConfigurationId)
        {
            // settings starts as null, and stays null when the backup holds no content.
            string settings = null;

            try
            {
                // The backup is looked up by its own id before any check against the route's
                // agent.
                var monitorAgentBackupConfiguration = MonitorAgentConfigurationBackupManager.GetByMonitorAgentConfigurationBackupId(monitorAgentBackupConfigurationId);
                if (monitorAgentBackupConfiguration == null)
                {
                    return Response_NotFound("404", "Not Found", $"The provided Monitoring Agent Configuration Backup id '{monitorAgentBackupConfigurationId}' does not match with any of the existing Monitoring Agent Configuration Backup.");
                }

                // A backup that belongs to a different agent is refused with a 400, so one agent's
                // configuration cannot be pushed to another through this route.
                if (monitorAgentBackupConfiguration.MonitorAgent.MonitorAgentId != id)
                {
                    return Response_BadRequest("400", "Bad Request", "The monitoring agent backup configuration id does not belong to this monitor agent");
                }

                if (monitorAgentBackupConfiguration.Configuration != null && monitorAgentBackupConfiguration.Configuration.Length > 0)
                {
                    // The stored bytes are decoded with the platform default encoding.
                    settings = Encoding.Default.GetString(monitorAgentBackupConfiguration.Configuration);
                    // Only Environment.NewLine sequences are removed; on Windows that is "\r\n",
                    // so a lone "\n" stays in the text.
                    settings = settings.Replace(Environment.NewLine, string.Empty);
                }

                if (!string.IsNullOrEmpty(settings))
                {
                    // The restore goes through the same version check as a save. Example: a backup
                    // with Version "3" for an agent now on "4" is refused with a 400 reading "(4
                    // != 3".
                    return ManageMonitorAgentConfiguration(id, settings);
                }

                // A backup whose content is null, empty, or empty after newline removal ends here
                // with a 404.
                return Response_NotFound("404", "Not Found", $"No monitoring agent backup configuration available for the provided Monitoring Agent Configuration Backup id '{monitorAgentBackupConfigurationId}'.");
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, "Restore Monitoring Agent backup Configuration");
            }
        }

        /// <summary>
        /// Shared by SaveConfiguration and RestoreConfiguration. It loads the agent, requires
        /// authentication and liveness, reads the agent's current configuration and writes the new
        /// settings only when both Version values match. It has no outer catch of its own;
        /// exceptions it throws are turned into responses by the calling actions.
        /// </summary>
        private HttpResponseMessage ManageMonitorAgentConfiguration(int id, string settings)

        {
            MonitorAgent m = MonitorAgentManager.GetById(id, true);

            if (m == null)
                return Response_NotFound("404", "Not Found", $"The provided Monitoring Agent id '{id}' does not match with any of the existing Monitoring Agents.");

            // This refusal is sent with the NotFound helper but carries code "500".
            if (!m.AuthenticationEnabled)
                return Response_NotFound("500", "Authentication", "Authentication must be enabled for the Monitoring Agent to allow configuration.");

            ApiConnectionManager api = new ApiConnectionManager(m.ServiceURL, m.AuthenticationKey);
            RemoteConfiguration response;

            // The liveness probe comes before both the configuration read and the write.
            if (api.IsAlive())
            {
                try
                {
                    // The agent's current settings are fetched on every save so that the version
                    // can be compared.
                    var currentConfig = JsonConvert.DeserializeObject<ConfigVersion>(api.Configuration().Settings);
                    var newConfig = JsonConvert.DeserializeObject<ConfigVersion>(settings);
                    // Both documents must parse, both must have a non-null Version, and the two
                    // strings must be equal under ordinal, case-sensitive comparison. Example:
                    // "1.2" against "1.2" saves; "1.2" against "1.3", or a missing Version on
                    // either side, gives a 400.
                    if (currentConfig != null && currentConfig.Version != null &&
                        newConfig != null && newConfig.Version != null && string.Equals(currentConfig.Version, newConfig.Version))
                    {
                        // The RemoteConfiguration the agent returns from the save becomes the 200
                        // response body.
                        response = api.SaveConfiguration(settings);
                    }
                    else
                    {
                        return Response_BadRequest("400", "Bad Request", "The specified configuration setting's version does not match the current agent configuration version (" + currentConfig?.Version + " != " + newConfig?.Version);
                    }
                }
                catch (ApiResponseException apiResponseException)
                {
                    try
                    {
                        // When the agent rejected the request with 400 or 500 and sent a body,
                        // that body is read as Collection+JSON. Its error code, title and message
                        // are forwarded with a 400, together with its error list.
                        if (apiResponseException.Response.StatusCode == HttpStatusCode.BadRequest || apiResponseException.Response.StatusCode == HttpStatusCode.InternalServerError)
                        {
                            if (apiResponseException.Response.Body != null)
                            {
                                ApiCollection apiCollection = JsonConvert.DeserializeObject<ApiCollection>(apiResponseException.Response.Body);
                                List<Error> errors = apiCollection.ToObject<List<Error>>();
                                // Fallback
                                return Response_BadRequest(apiCollection.Collection.Error.Code,
                                    apiCollection.Collection.Error.Title,
                                    apiCollection.Collection.Error.Message,
                                    errors);
                            }
                        }

                        // Otherwise the response's inner exception is treated as a WebException,
                        // and a 401 from the agent is sent back with code "401" on a 500 response.
                        HttpWebResponse webResponse = (HttpWebResponse)((WebException)apiResponseException.Response.Exception).Response;

                        if (webResponse != null && webResponse.StatusCode == HttpStatusCode.Unauthorized)
                            return Response_InternalServerError("401", "Unauthorized", "The Monitoring Agent is not available due to wrong Authentication Key check settings and try again", null);
                    }
                    catch
                    {
                        // Anything that goes wrong while reading the agent's error, such as a body
                        // that is not Collection+JSON or an exception that is not a WebException,
                        // is reported with the raw body text included.
                        return Response_Exception(apiResponseException.Response.Exception, "Save Monitoring Agent Remote Configuration, Body response from server: " + apiResponseException.Response.Body);
                    }
                    // Errors that match neither case are rethrown, so the calling action's catch
                    // turns them into a response.
                    throw apiResponseException.Response.Exception;
                }
            }
            else
                return Response_InternalServerError("503", "Monitoring Agent Unavailable", "The Monitoring Agent is not available at the moment", null);

            return Response_Ok(CreateCollection_SingleOk(response));
        }

        [SwaggerResponse(HttpStatusCode.OK)]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]

        [Route("{id:int}/DiagnosticsDownload")]
        [ActionName("DiagnosticsDownload")]
        [HttpGet]
        public HttpResponseMessage DiagnosticsDownload(int id)
        {

            // Unlike most actions here, nothing in this method is inside a try block, so a failing
            // agent call or unparsable body leaves it as an exception.
            MonitorAgent m = MonitorAgentManager.GetById(id, true);

            if (m == null)
                return Response_NotFound("404", "Not Found", $"The specified Monitoring Agent id: '{id}' does not match any of the existing Monitoring Agents.");

            if (!m.AuthenticationEnabled)
                return Response_NotFound("500", "Authentication", "Authentication must be enabled for the Monitoring Agent to allow configuration.");

            ApiConnectionManager api = new ApiConnectionManager(m.ServiceURL, m.AuthenticationKey);


            // An offline agent gets a 400 naming the agent, and no download is attempted.
            if (api.IsAlive())
            {
                ApiResponse diag = api.GetAction("DiagnosticsDownload");
                // The agent replies in Collection+JSON; its item is read as a Transfer carrying
                // content bytes, a content type and a file name.
                Transfer producerDownloadTransfer = JsonConvert.DeserializeObject<ApiCollection>(diag.Body).ToObject<Transfer>();
                // The content is passed through Streams.Decompress and sent as a file with the
                // Transfer's content type and name.
                return Response_File(Streams.Decompress(new MemoryStream(producerDownloadTransfer.Content)), producerDownloadTransfer.ContentType, producerDownloadTransfer.Name);
            }

            return Response_BadRequest("400", $"Monitoring Agent '{m.Name}' is not available", $"Monitoring Agent '{m.Name}' is off-line. Start to enable the use of Remote Actions!");
        }

        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(IEnumerable<Resource>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.BadRequest, Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]

        [Route("{id:int}/Resources")]
        [ActionName("Resources")]
        [HttpGet]
        public HttpResponseMessage Resources(int id,
            bool? includeDeleted = null,
            int numberOfItems = 25, int page = 1, string filter = "",
            string categoryIds = "", string applicationIds = "",
            int? statusCode = null,
            bool includeMonitorViewsCount = false, string orderBy = null, int? autoHealingState = null, string customMetaDataFiltersJson = null)
        {
            try
            {
                List<Error> inputErrors = new List<Error>();

                // The agent id becomes a one-element list, so the resource queries are narrowed to
                // this agent.
                List<int> monitorAgentIds = new List<int>() { id };
                // VerifyInputIdList parses each id string and adds an error to inputErrors when
                // the string is not valid.
                List<int> categoryIdsList = VerifyInputIdList(categoryIds, "categoryIds", inputErrors);
                List<int> applicationIdsList = VerifyInputIdList(applicationIds, "applicationIds", inputErrors);

                List<MonitorStatusCode> statusCodes = new List<MonitorStatusCode>();
                List<AutoHealingState> autoHealingStates = new List<AutoHealingState>();
                // customMetaDataFiltersJson is parsed separately and is not checked against
                // inputErrors.
                List<CustomMetaDataFilter> customMetaDataFilters = this.GetCustomMetaDataFiltersFromString(customMetaDataFiltersJson);

                // A single optional status code or auto-healing state becomes a one-element list.
                // The enum cast accepts any integer, including values with no named member.
                if (statusCode != null)
                    statusCodes.Add((MonitorStatusCode)statusCode);

                if (autoHealingState != null)
                    autoHealingStates.Add((AutoHealingState)autoHealingState);

                // All id-list errors are reported together before any query runs.
                if (inputErrors.Count > 0)
                    return Response_BadRequest("400", "Bad Request", "Input error(s)", inputErrors);

                List<Resource> items = new List<Resource>();
                int totalNumberOfResources = 0;
                int unfilteredNumberOfResources = 0;

                // As in List, only an explicit true includes deleted resources; null and false
                // both take the active-only branch.
                if (includeDeleted != null && (bool)includeDeleted)
                {
                    totalNumberOfResources = ResourceManager.CountAll(filter, statusCodes, monitorAgentIds, categoryIdsList, applicationIdsList, autoHealingStates, customMetaDataFilters, includeDeleted: (bool)includeDeleted);
                    unfilteredNumberOfResources = UnfilteredResourceCount(id, (bool)includeDeleted, filter, statusCodes, categoryIdsList, applicationIdsList, autoHealingStates, totalNumberOfResources);

                    if (ValidPaginationGetAll(totalNumberOfResources, numberOfItems, page))
                        items = ResourceManager.GetAll(numberOfItems, page, filter, statusCodes, monitorAgentIds, categoryIdsList, applicationIdsList, autoHealingStates, customMetaDataFilters, orderBy: orderBy);
                }
                else
                {
                    totalNumberOfResources = ResourceManager.CountAllActive(filter, statusCodes, monitorAgentIds, categoryIdsList, applicationIdsList, autoHealingStates, customMetaDataFilters, includeDeleted: false);
                    unfilteredNumberOfResources = UnfilteredResourceCount(id, false, filter, statusCodes, categoryIdsList, applicationIdsList, autoHealingStates, totalNumberOfResources);

                    if (ValidPaginationGetAll(totalNumberOfResources, numberOfItems, page))
                        items = ResourceManager.GetAllActive(numberOfItems, page, filter, statusCodes, monitorAgentIds, categoryIdsList, applicationIdsList, autoHealingStates, customMetaDataFilters, orderBy: orderBy);
                }

                // View counts are filled in only when asked for and only when the page holds
                // items, so an empty page costs no extra query.
                if (includeMonitorViewsCount && items.Count > 0)
                    items = ResourceManager.MonitorViewsCount(items);

                Dictionary<string, string> headers = CreateHeaderUnfilteredNumberOfItems(unfilteredNumberOfResources);
                // An extra X-Number-Of-AutoHealings header counts auto-healings under the same
                // filters, except the custom metadata filters. A null includeDeleted is passed as
                // false.
                headers.Add("X-Number-Of-AutoHealings", AutoHealingManager.CountByResource(includeDeleted.GetValueOrDefault(), filter, statusCodes, monitorAgentIds, categoryIdsList, applicationIdsList, autoHealingStates).ToString());

                return Response_Ok_WithEtag(CreateCollection_MultiOk_WithLinks(items, totalNumberOfResources, page, numberOfItems), headers);
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, "List Resources");
            }
        }


        /// <summary>
        /// Returns the resource count for the agent as if no filter were applied. The filter text,
        /// status codes, categories, applications and auto-healing states each count as a filter;
        /// the custom metadata filters are not considered. Example: an empty filter with statusCode
        /// 2 still triggers a recount by agent id.
        /// </summary>
        private int UnfilteredResourceCount(int monitorAgentId, bool includeDeleted, string filter, List<MonitorStatusCode> statusCodes, List<int> categories,
                                                    List<int> applications, List<AutoHealingState> autoHealingStates, int totalNumberOfResources)
        {
            // Check if Filtered=true -> Get unfiltered count
            // Check if Filtered=false -> Return total count

            int unfilteredNumberOfResources = 0;

            // With no filter of any kind, the caller's total is reused and no query is made.
            if (string.IsNullOrEmpty(filter) && statusCodes.Count == 0 && categories.Count == 0 && applications.Count == 0 && autoHealingStates.Count == 0)
                unfilteredNumberOfResources = totalNumberOfResources;
            else if (includeDeleted)
                unfilteredNumberOfResources = ResourceManager.CountByMonitorAgentId(monitorAgentId: monitorAgentId);
            else
                unfilteredNumberOfResources = ResourceManager.CountActiveByMonitorAgentId(monitorAgentId);

            return unfilteredNumberOfResources;
        }

        [System.Web.Http.HttpGet]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(bool))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.BadRequest, Description = "The input data is invalid", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]

        [Route("IsNameAvailable")]
        [Route("{id:int}/IsNameAvailable")]
        [ActionName("IsNameAvailable")]
        public HttpResponseMessage IsNameAvailable(string name, int? id = null)
        {
            try
            {
                // A null or empty name is rejected with a 400 before any lookup.
                if (name == null || name.Length == 0)
                    return Response_BadRequest("400", "Bad Request", "name must be set");

                bool available = false;

                // Edit MonitorAgent
                if (id != null)
                {
                    // For an existing agent, the stored name is compared first, so renaming it to
                    // its current name counts as available.
                    MonitorAgent currentMonitorAgent = MonitorAgentManager.GetById(id: (int)id, true);

                    if (currentMonitorAgent == null)
                        return Response_NotFound("404", "Not Found", $"The provided Monitoring Agent id '{id}' does not match with any of the existing Monitoring Agent.");

                    // Check if currentName is equal to name to-be-checked.
                    // That means that name is available as it is already assigned to this agent and still available.
                    if (string.Equals(currentMonitorAgent.Name, name, StringComparison.CurrentCultureIgnoreCase))
                        available = true;
                }

                // The global check runs for a new agent, and for an edit whose name differs from
                // the stored one. Example: agent 7 named "Alpha", checked with "alpha" and id 7,
                // returns true without this query.
                if (!available)
                {
                    // Check if any other agents got this name, if not then new name is available
                    available = MonitorAgentManager.IsNameAvailable(name);
                }

                return Response_Ok(CreateCollection_SingleOk(available));
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, "Failed to check name for Monitoring Agent");
            }
        }

        [System.Web.Http.HttpPost]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(string))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.BadRequest, Description = "The input data is invalid", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]

        [Route("{id:int}/Sync")]
        [ActionName("Sync")]
        public HttpResponseMessage SyncMonitorAgent(int id)
        {
            try
            {
                // The agent must exist and must not be marked deleted before a sync is requested.
                MonitorAgent existingMonitorAgent = MonitorAgentManager.GetById(id: id, true);

                if (existingMonitorAgent == null)
                    return Response_BadRequest("400", "Bad Request", "Monitoring Agent does not exist.");
                if (existingMonitorAgent.IsDeleted)
                    return Response_BadRequest("400", "Bad Request", "Monitoring Agent is deleted.");

                // We need to connect up to the service -> no point going further if we cannot do that!
                string serviceUrl = SystemParameterManager.GetByKey(SystemParameterKeys.ProductArtifactsPath).Value.GetArtifactFromJsonString(ArtifactTypes.MonitoringService);

                // The target is the monitoring service itself, not the agent. Its URL is read from
                // the MonitoringService artifact in the ProductArtifactsPath system parameter, and
                // the connection is built without an authentication key.
                ApiConnectionManager api = new ApiConnectionManager(serviceUrl);
                // If the service does not answer, the request stops here with a 400 and nothing is
                // posted.
                if (!TryGetIsAlive(api))
                    return Response_BadRequest("400", "The Monitoring Service is not available", "Gallerel Monitoring Service is offline/stopped/unavailable, failed to perform the synchronization");

                // The service receives the agent id as a JSON object with a single id property.
                ApiResponse response = api.PostAction("SyncMonitorAgent", new { id = id });

                // A failed post with no body goes to Response_Exception. With a body, the
                // service's Collection+JSON error is forwarded, and a body that cannot be parsed
                // is returned as the message.
                if (response.Exception != null)
                {
                    if (response.Body == null)
                        return Response_Exception(response.Exception, "Failed to perform synchronization of the Monitoring Agent");

                    try
                    {
                        var apiCollection = JsonConvert.DeserializeObject<ApiCollection>(response.Body);

                        return Response_InternalServerError(apiCollection?.Collection.Error.Code, apiCollection?.Collection.Error.Title, apiCollection?.Collection.Error.Message, null);
                    }
                    catch
                    {
                        return Response_InternalServerError("500", "Internal Server Error", response.Body, null);
                    }
                }

                // On success the body's single item is read as a string and returned to the
                // caller.
                string result = JsonConvert.DeserializeObject<ApiCollection>(response.Body)?.ToObject<string>();

                return Response_Ok_WithEtag(CreateCollection_SingleOk(result));

            }
            catch (Exception ex)
            {
                return Response_Exception(ex, $"There is a problem to synchronize with the Monitoring Agent with Id: '{id}'");
            }
        }
    }
}
