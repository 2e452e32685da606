/*
 * Exposes HTTP endpoints under api/LogDatabases to list, read, add, edit and delete log database
 * records, and to fetch their properties and reports. Each action hands its work to
 * LogDatabasesManager and wraps the result in a Collection through base-controller helpers.
 * Actions that sit inside a try block turn any exception into a Response_Exception reply. Add and
 * Edit both run ValidateItem and VerifyDatabase first, then add duplicate, archive and read-only
 * checks. They collect every failure into one error list that comes back as a single 400. Start
 * and end dates are converted to UTC only after validation passes, just before Save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using IBSS.Libraries.Api;
using System.Web;
using Gallerel.Model.Api;
using Gallerel.Model.Api.v1_0;
using Gallerel.Model.Api.v4.LogDatabaseReport;
using IBSS.Libraries.Models.Generic.Base.SQL.AvailabilityGroups;
using Swagger.Net.Annotations;
using System.Net.Http.Headers;
using Gallerel.Model.Config;
using IBSS.Libraries.Common;
using IBSS.Libraries.Common.Generic;
using IBSS.Libraries.Common.Sql;
using IBSS.Libraries.Models.Generic.Api.Collection_Json;
using IBSS.Libraries.Models.Generic.Base.SQL;
using Gallerel.WebApi.Attributes;

namespace Gallerel.WebApi.ApiControllers
{
    /// <summary>
    /// Every action inherits the Administrator protection level from the class attribute unless it
    /// declares its own attribute. The {id:int} route constraint means a non-integer id never
    /// reaches the id-based actions.
    /// </summary>
    [RoutePrefix("api/LogDatabases")]
    [GallerelAuthorization(ProtectionLevels.Administrator)]
    public class LogDatabasesController : BaseApiController
    {
        /// <summary>
        /// Holds the same segment as the RoutePrefix attribute, without the api/ part, for use
        /// elsewhere in the assembly.
        /// </summary>
        internal static string RoutePrefix = "LogDatabases";

        /// <summary>
        /// Get all existing Log Databases
        /// </summary>
        /// <param name="numberOfItems"></param>
        /// <param name="page"></param>
        /// <param name="filter"></param>
        /// <param name="orderBy"></param>
        /// <returns></returns>
        [Route(""), HttpGet]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(IEnumerable<LogDatabase>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized,
            Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.",
            Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        public HttpResponseMessage List(int numberOfItems = 25, int page = 1, string filter = "",
            string orderBy = null)
        {
            // Any exception from counting, fetching or building the collection becomes an error
            // response labelled "List Log Databases".
            try
            {
                // Starts empty, so a rejected page still produces a valid, empty collection
                // instead of null.
                IList<LogDatabase> results = new List<LogDatabase>();
                var totalNumberOfItemsAvailable = 0;

                // The filter is applied to the count so that the total and the page of items
                // describe the same filtered set.
                totalNumberOfItemsAvailable = LogDatabasesManager.CountAll(filter);
                // Items are fetched only when the base check accepts the page and size against the
                // total. Otherwise the empty list goes out with the real total.
                if (ValidPaginationGetAll(totalNumberOfItemsAvailable, numberOfItems, page))
                {
                    results = LogDatabasesManager.GetAll(numberOfItems, page, filter, orderBy);
                }

                // The collection builder receives the total, page and size so it can add paging
                // links. No ETag value is supplied.
                return Response_Ok_WithEtag(
                    CreateCollection_MultiOk_WithLinks(results, totalNumberOfItemsAvailable, page, numberOfItems), null);
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, "List Log Databases");
            }
        }

        /// <summary>
        /// Get all existing Log Databases without any properties except Dates
        /// </summary>
        /// <returns></returns>
        [Route("Dates"), HttpGet]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(IEnumerable<LogDatabase>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized,
            Description = "The requesting User must be authenticated and be a member of a role that permits the use of this function.",
            Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [GallerelAuthorization(ProtectionLevels.Authenticated)]
        public HttpResponseMessage ListDates()
        {
            // This action carries its own attribute with the Authenticated level, alongside the
            // class-level Administrator attribute. How the two combine is decided by that
            // attribute type.
            try
            {
                IList<LogDatabase> results = new List<LogDatabase>();

                // Counts with no filter, so every record is included.
                var totalNumberOfItemsAvailable = LogDatabasesManager.CountAll(null);
                // The fetch is skipped when the count is zero, which leaves results as the empty
                // list.
                if (totalNumberOfItemsAvailable > 0)
                {
                    // Passes -1 for both the item count and the page, and null for filter and
                    // order, instead of the paged arguments that List uses.
                    results = LogDatabasesManager.GetAll(-1, -1, null, null);
                }

                List<Item> items = new List<Item>();

                // Each record is copied into a new LogDatabase that carries only the id, start
                // date and end date, so no other property reaches the caller.
                foreach (LogDatabase item in results)
                {
                    items.Add(new Item
                    {
                        Data = new LogDatabase
                        {
                            LogDatabaseId = item.LogDatabaseId, StartDate = item.StartDate, EndDate = item.EndDate
                        }
                    });
                }

                // The collection is built by hand here rather than through the paging helper, so
                // no paging links are added.
                var createdResults = new Collection() {Items = items };

                createdResults.Href = Request.RequestUri;
                // The pagination block reports a single page whose size equals the total. For
                // example, 12 records give Page 1, NumberOfItems 12 and
                // TotalNumberOfItemsAvailable 12. With zero records all three sizes are 0.
                createdResults.Pagination = new Pagination
                {
                    Page = 1, NumberOfItems = totalNumberOfItemsAvailable,
                    TotalNumberOfItemsAvailable = totalNumberOfItemsAvailable
                };

                return Response_Ok_WithEtag(createdResults, null);
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, "Get Log Database dates");
            }
        }

        /// <summary>
        ///     Get'ers currently active Log Database
        /// </summary>
        /// <returns></returns>
        [Route("Active"), HttpGet]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(LogDatabase))]
        [SwaggerResponse(HttpStatusCode.Unauthorized,
            Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.",
            Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        public HttpResponseMessage Active()
        {
            try
            {
                // The manager decides which record counts as active. A null result means none was
                // found and produces a 404 rather than an empty collection.
                var ld = LogDatabasesManager.SelectActiveLogDatabase();
                if (ld == null)
                {
                    return Response_NotFound("404", "Not Found", "Did not find any active Log Database");
                }

                return Response_Ok_WithEtag(CreateCollection_SingleOk(ld), null);
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, "Active Log Database");
            }
        }

        /// <summary>
        ///     Get'ers information of specified Id.
        /// </summary>
        /// <param name="id">The id of the SQL Database to get.</param>
        /// <returns>Description</returns>
        [Route("{id:int}"), HttpGet, ActionName("GetById")]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(LogDatabase))]
        [SwaggerResponse(HttpStatusCode.Unauthorized,
            Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.",
            Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        public HttpResponseMessage Get(int id)
        {
            try
            {
                // Looks the record up by id. A missing id gives a 404 whose message includes the
                // requested id.
                var resultItem = LogDatabasesManager.GetById(id);
                if (resultItem == null)
                {
                    return Response_NotFound("404", "Not Found",
                        string.Format("The provided Log Database with Id: '{0}' does not match any of the existing Log Databases.", id));
                }

                return Response_Ok_WithEtag(CreateCollection_SingleOk(resultItem), null);
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, "Get Log Database");
            }
        }

        /// <summary>
        /// Deletes the specified Log Database, returns true on sucessful deletion.(Note: the login used in the overall connectionstring &amp; the login persisted in the repository.config, needs to have dboDelete rights on the specified SQL Server Instance, and also, both logins need to be a Login in SQL Server Instance and a User in the Database they are meant to delete any Log Database instance).
        /// </summary>
        /// <param name="id">Log Database to delete</param>
        /// <returns></returns>
        [Route("{id:int}"), HttpDelete]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(bool))]
        [SwaggerResponse(HttpStatusCode.Unauthorized,
            Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.",
            Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        public HttpResponseMessage Delete(int id)
        {
            try
            {
                // The lookup happens first so that an unknown id returns 404 before any delete is
                // attempted.
                var logDatabaseObject = LogDatabasesManager.GetById(id);

                if (logDatabaseObject == null)
                {
                    return Response_NotFound("404", "Not Found", string.Format("The provided Log Database with Id='{0}' does not match with any of the existing Log Databases.", id));
                }

                // A newly generated sequential GUID is passed to the manager as the user
                // identifier for this operation.
                var userGuid = (Guid)SequentialGuid.NewSequentialGuid();

                LogDatabasesManager.Delete(id, userGuid);

                // The reply collection holds one item whose data is the text of
                // ActionStatus.Deleted, with Href set to the request URI.
                var createdResult = new Collection
                {
                    Href = Request.RequestUri,
                    Items = new List<Item>
                    {
                        new Item { Data = ActionStatus.Deleted.ToString() }
                    }
                };

                return Response_Ok_WithEtag(createdResult, null);
            }
            catch (Exception ex)
            {
                // The failure message includes the id, so each logged failure can be traced to a
                // specific record.
                return Response_Exception(ex, string.Format($"Failed to delete the Log Database with Id='{id}'"));
            }
        }

        /// <summary>
        ///     Edits an existing SQL Database definition in the Repository
        /// </summary>
        /// <param name="id"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        [Route("{id:int}"), HttpPut]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(LogDatabase))]
        [SwaggerResponse(HttpStatusCode.Unauthorized,
            Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.",
            Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.BadRequest, Description = "The input data is invalid", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        public HttpResponseMessage Edit(int id, LogDatabase data)
        {
            try
            {
                // A newly generated sequential GUID is used as the user identifier passed to Save.
                var userGuid = (Guid)SequentialGuid.NewSequentialGuid();

                // The route id overrides any id in the body, so the record that is saved is always
                // the one named in the URL.
                data.LogDatabaseId = id;
                // Loads the stored record, which is used both for the 404 check and for comparing
                // the old server and database pair with the new one.
                LogDatabase result = LogDatabasesManager.GetById(id);

                if (result == null)
                {
                    return Response_NotFound("404", "Not Found", string.Format("The provided Log Database with Id='{0}', does not match with any of the existing Log Databases.", id));
                }

                // This flag is true when the server and database pair may be kept or used. Later,
                // a false value adds the duplicate error.
                bool isDatabaseAndServerIsDuplicate;

                // The comparison ignores case. For example, stored "LOGDB" on "SQL1" against
                // submitted "logdb" on "sql1" counts as unchanged, so the record is not reported
                // as clashing with itself.
                if (string.Compare(result.Database, data.Database, true) == 0 &&
                    string.Compare(result.Server, data.Server, true) == 0)
                {
                    isDatabaseAndServerIsDuplicate = true;
                }
                else
                {
                    // Only a changed pair is sent to the manager's availability check against the
                    // other records.
                    isDatabaseAndServerIsDuplicate =
                        LogDatabasesManager.IsServerAndDatabaseNameAvailable(data.Server, data.Database);
                }

                // ValidateItem returns a list that later checks append to. All errors found are
                // returned together instead of stopping at the first one.
                var errors = ValidateItem(data);

                // Checks that the database exists and is consistent on its server, or on every
                // availability group replica; see VerifyDatabase.
                if (!VerifyDatabase(data))
                {
                    errors.Add(new Error
                    {
                        Title = "Exists check",
                        Message =
                            $"Log database '{data.Database}' does not exist on SQL Server instance '{data.Server}'"
                    });
                }

                // The duplicate and read-only checks run only when basic validation and the
                // existence check produced no errors. This avoids piling follow-on errors onto bad
                // input.
                if (errors.Count == 0)
                {
                    if (!isDatabaseAndServerIsDuplicate)
                    {
                        errors.Add(new Error()
                        {
                            Title = "Duplicate check",
                            Message =
                                "Cannot insert duplicate entries! Combination of Database name & SQL Server instance name is already in use"
                        });
                    }

                    // A record may be flagged read-only only when its end date is set and has
                    // already passed.
                    if (data.IsReadOnly)
                    {
                        // An unset end date (DateTime.MinValue) or one later than the local
                        // current time means the database is still active. For example, an end
                        // date of tomorrow is rejected. The comparison uses DateTime.Now, before
                        // the dates are converted to UTC below.
                        if (data.EndDate == DateTime.MinValue || data.EndDate > DateTime.Now)
                        {
                            errors.Add(new Error()
                            {
                                Title = "Active database check",
                                Message = "Cannot apply the read-only flag on the active Log Database"
                            });
                        }
                    }
                }

                if (errors.Count > 0)
                {
                    return Response_BadRequest("400", "Bad Request", "Input error(s)", errors);
                }

                // The dates are converted to UTC only after validation, so the read-only check
                // above compares the values as they were submitted.
                data.StartDate = data.StartDate.ToUniversalTime();
                data.EndDate = data.EndDate.ToUniversalTime();

                // A null result from Save is reported as the server or database not existing,
                // which gives a 400 instead of a 500.
                result = LogDatabasesManager.Save(data, userGuid);
                if (result == null)
                {
                    return Response_BadRequest("400", "Bad Request", "SQL Server instance and/or Database does not exist");
                }

                // Success returns 200 through Response_Ok without an ETag, while Add returns 201.
                return Response_Ok(CreateCollection_SingleOk(result));
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, string.Format($"Edit operation of Log Database with Id='{id}' failed"));
            }
        }

        /// <summary>
        ///     Adds a new SQL Database definition to the Repository
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [Route(""), HttpPost, ActionName("Add")]
        [SwaggerResponse(HttpStatusCode.Created, Type = typeof(LogDatabase))]
        [SwaggerResponse(HttpStatusCode.Unauthorized,
            Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.",
            Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.BadRequest, Description = "The input data is invalid", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        public HttpResponseMessage Add(LogDatabase data)
        {
            try
            {
                // Set when the submitted properties mark this record as an archive. Only archive
                // records may be added as read-only.
                var isDoingArchive = false;
                // Clears any id the client sent, so Save receives a record with no id.
                data.LogDatabaseId = null;

                var errors = ValidateItem(data);

                if (!VerifyDatabase(data))
                {
                    errors.Add(new Error
                    {
                        Title = "Log Database",
                        Message = $"Log database '{data.Database}' does not exist on server '{data.Server}'"
                    });
                }

                if (errors.Count == 0)
                {
                    // A new record has no stored pair to compare against, so the availability
                    // check always runs here.
                    if (!LogDatabasesManager.IsServerAndDatabaseNameAvailable(data.Server, data.Database))
                    {
                        errors.Add(new Error
                        {
                            Title = "Log database and server",
                            Message =
                                $"Cannot insert duplicate entries! Combination of '{data.Database}' on '{data.Server}' already in use on another Log Database"
                        });
                    }

                    if (data.DatabaseProperties != null)
                    {
                        // Looks for a property whose key is exactly "Archive"; the match is
                        // case-sensitive. When no entry matches, the following Key check treats
                        // the property as absent.
                        var keyValuePair = data.DatabaseProperties.FirstOrDefault(k => k.Key == "Archive");
                        if (keyValuePair.Key != null)
                        {
                            // The value must parse as a boolean and be true. bool.TryParse ignores
                            // case, so "True" and "true" both turn on archive handling. Any other
                            // value leaves the flag false.
                            if (bool.TryParse(keyValuePair.Value, out var b) && b)
                            {
                                isDoingArchive = true;
                                // For an archive, the manager reports the time of the first event
                                // in the database. A StartDate of DateTime.MinValue means no event
                                // was found, so the database is refused as empty.
                                var firstEvent  = LogDatabasesManager.GetArchiveTime(data);
                                if (firstEvent.StartDate == DateTime.MinValue)
                                {
                                    errors.Add(new Error
                                    {
                                        Title = "Archive Log Database",
                                        Message = "The database contains no data and should not be added"
                                    });
                                }
                            }
                        }
                    }
                        

                    // Read-only is accepted only when archiving. A non-archive record with
                    // IsReadOnly set gets an error.
                    if (!isDoingArchive && data.IsReadOnly)
                    {
                        errors.Add(new Error
                        {
                            Title = "Read only",
                            Message = "Cannot set read only for active / none archive Log Databases"
                        });
                    }
                }

                if (errors.Count > 0)
                {
                    return Response_BadRequest("400", "Could not save", "Input error(s)", errors);
                }

                // The dates are converted to UTC after all checks pass, just as in Edit.
                data.StartDate = data.StartDate.ToUniversalTime();
                data.EndDate = data.EndDate.ToUniversalTime();

                var userGuid = (Guid)SequentialGuid.NewSequentialGuid();
                
                // A null result from Save is turned into a 400 that says the server or database
                // does not exist.
                var result = LogDatabasesManager.Save(data, userGuid);
                
                if (result == null)
                {
                    return Response_BadRequest("400", "Could not save", "Server or Database does not exist");
                }

                // Success replies with Created and the saved record as returned by the manager.
                return Response_Created(CreateCollection_SingleOk(result));
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, "Add Log Database");
            }
        }

        /// <summary>
        /// Returns true only when the database can be reached and passes the consistency check. It
        /// checks every replica of the configured availability group when one exists, and otherwise
        /// the record's own server.
        /// </summary>
        private bool VerifyDatabase(LogDatabase logDatabase)
        {
            var isAvailable = false;
            var isConsistent = false;

            // The availability group is read through the configuration database connection, not
            // the log database's own server.
            var availabilityGroup =
                new MicrosoftSqlServerManager(GallerelConfigDatabaseConnectionString).GetAvailabilityGroup();

            if (availabilityGroup != null)
            {
                // Every replica is checked with the submitted database name against the replica's
                // server name, so the record's own Server value plays no part on this path.
                foreach (Replica replica in availabilityGroup.Replicas)
                {
                    isAvailable = LogDatabasesManager.IsAvailable(new LogDatabase
                    {
                        Server = replica.ServerName, Database = logDatabase.Database
                    });

                    // The consistency check runs only against a replica that is available.
                    if (isAvailable)
                    {
                        isConsistent = LogDatabasesManager.IsConsistent(new LogDatabase
                        {
                            Server = replica.ServerName, Database = logDatabase.Database
                        });
                    }

                    // The loop stops at the first replica that is unavailable or inconsistent.
                    // That leaves a false flag, so the method returns false.
                    if (!isAvailable)
                    {
                        break;
                    }
                    
                    // When every replica passes, both flags stay true from the last replica
                    // checked. If the group has no replicas, both stay false and the method
                    // returns false.
                    if (!isConsistent)
                    {
                        break;
                    }
                }
            }
            else
            {
                // Without an availability group, the submitted server and database are checked
                // directly, and consistency only after availability succeeds.
                isAvailable = LogDatabasesManager.IsAvailable(logDatabase);
                
                if (isAvailable)
                {
                    isConsistent = LogDatabasesManager.IsConsistent(logDatabase);
                }
            }

            return isAvailable && isConsistent;
        }

        /// <summary>
        /// Indicates if Log Database can be Attached. (DEPRECATED)
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [Route("{id:int}/IsAvailable"), HttpGet]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(bool))]
        [SwaggerResponse(HttpStatusCode.Unauthorized,
            Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.",
            Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        public HttpResponseMessage IsAvailable(int id)
        {
            // Unlike the other id actions above, this body has no try block. An exception here is
            // not turned into a Response_Exception reply.
            var item = LogDatabasesManager.GetById(id);
            if (item == null)
            {
                return Response_NotFound("404", "Not Found",
                    string.Format("The specified Log Database with Id='{0}' does not match with any of the existing Log Databases.", id));
            }

            // Returns the manager's availability result for the stored server and database,
            // wrapped as a single item.
            var result = LogDatabasesManager.IsAvailable(item);
            return Response_Ok(CreateCollection_SingleOk(result));
        }

        /// <summary>
        /// List all database properties and it's values
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [Route("{id:int}/DatabaseProperties"), HttpGet, ActionName("DatabaseProperties")]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(bool))]
        [SwaggerResponse(HttpStatusCode.Unauthorized,
            Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.",
            Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        public HttpResponseMessage GetDatabaseProperties(int id)
        {
            // A missing id gives a 404 before any properties are read.
            var logDatabase = LogDatabasesManager.GetById(id);
            if (logDatabase == null)
            {
                return Response_NotFound("404", "Not Found",
                    string.Format("The specified Log Database with Id='{0}' does not match with any of the existing Log Databases", id));
            }

            // The properties are loaded separately and attached to the fetched record, so the
            // reply is the full record with its properties filled in.
            logDatabase.DatabaseProperties = LogDatabasesManager.GetPropertiesForLogDatabase(logDatabase);

            return Response_Ok_WithEtag(CreateCollection_SingleOk(logDatabase), null);
        }

        /// <summary>
        /// Gets a Report of the Log Database metrics.
        /// </summary>
        /// <param name="id">The Log Database ID.</param>
        /// <returns></returns>
        [Route("{id:int}/Report"), HttpGet, ActionName("Report")]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(bool))]
        [SwaggerResponse(HttpStatusCode.Unauthorized,
            Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.",
            Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        public HttpResponseMessage Report(int id)
        {
            var item = LogDatabasesManager.GetById(id);
            if (item == null)
            {
                return Response_NotFound("404", "Not Found",
                    string.Format(
                        "The specified Log Database with Id='{0}' does not match with any of the existing Log Databases", id));
            }

            // The manager builds the metrics report from the stored record. The report object, not
            // the record, is returned.
            LogDatabaseReport report = LogDatabasesManager.LogDatabaseReport(item);


            return Response_Ok_WithEtag(CreateCollection_SingleOk(report), null);
        }

        /// <summary>
        /// Gets a Report of the Log Database metrics for specific SQL Server(passing it's Name in the database server name attribute).
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [Route("{id:int}/Report/Server"), HttpGet, ActionName("Report_Server")]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(bool))]
        [SwaggerResponse(HttpStatusCode.Unauthorized,
            Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.",
            Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        public HttpResponseMessage Report_Server(int id)
        {
            var item = LogDatabasesManager.GetById(id);
            if (item == null)
            {
                return Response_NotFound("404", "Not Found",
                    string.Format(
                        "The specified Log Database with Id='{0}' does not match with any of the existing Log Databases", id));
            }

            // Same flow as Report, but the manager builds a report for the server named in the
            // stored record. It returns a LogDatabaseReportServer.
            LogDatabaseReportServer report = LogDatabasesManager.LogDatabaseReport_Server(item);


            return Response_Ok_WithEtag(CreateCollection_SingleOk(report), null);
        }
    }
}
