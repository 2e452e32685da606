/*
 * Counts and pages the MonitorEvent rows. These can be narrowed to one resource, to the
 * non-deleted resources of a monitor view, and to a window of LogDateTime. Count and Get share
 * Where, which builds the where clause and adds its values to the caller's parameter object, so a
 * count and its pages use the same conditions. Get joins each event to its resource and, through
 * left joins, to the resource's agent, category and application. Dapper's multi-mapping then
 * splits each row into those five objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dapper;
using Gallerel.Model.Config;
using Gallerel.Model.Log;

namespace IBSS.Libraries.Core
{
    /// <summary>
    /// The changes of state of the resources (written by the Monitoring Service): those of one
    /// resource or of the resources a monitor view shows, in a window of time.
    /// </summary>
    public class MonitorEventManager : ConfigDatabaseManager
    {
        public MonitorEventManager(string connectionString, string userName) : base(connectionString, userName)
        {
        }

        /// <summary>
        /// The number of events of the resource (or of the view's resources) logged from fromDate to
        /// toDate (each bound only when given).
        /// </summary>
        public int Count(int? monitorViewId, int? resourceId, DateTime? fromDate, DateTime? toDate)
        {
            var parameters = new DynamicParameters();
            // The parameters are filled by Where as a side effect, so they must be created before
            // the query text is built.
            string where = Where(monitorViewId, resourceId, fromDate, toDate, parameters);

            using (var connection = Open())
                return connection.ExecuteScalar<int>("SELECT COUNT(*) FROM MonitorEvent e" + where, parameters);
        }

        /// <summary>
        /// A page of those events, newest first unless orderBy is "LogDateTime asc", each with its
        /// resource and the resource's monitor agent, category and application.
        /// </summary>
        public List<MonitorEvent> Get(int? monitorViewId, int? resourceId, DateTime? fromDate, DateTime? toDate, string orderBy, int numberOfItems, int page)
        {
            var parameters = new DynamicParameters();
            // Column order matters: each split column (ResourceId, MonitorAgentId, CategoryId,
            // ApplicationId) starts the next object, and repeated names such as Name go to the
            // object of their own segment. Events are sorted by julianday so that the stored dates
            // compare as points in time; ties are then broken by event id, which keeps the pages
            // stable.
            string sql = "SELECT e.MonitorEventId, e.LogDateTime, e.StatusCode, e.ExpectedStatusCode, e.UsingExpectedState, e.ErrorCode, e.LogText, " +
                "r.ResourceId, r.Name, r.Description, r.WebSite, r.ArtifactRenaming, " +
                "a.MonitorAgentId, a.Name, a.Description, a.WebSite, a.ArtifactRenaming, a.Server, a.Environment, a.Version, a.AgentType, " +
                "c.CategoryId, c.Name, c.Description, c.WebSite, c.ArtifactRenaming, p.ApplicationId, p.Name, p.Description, p.WebSite, p.ArtifactRenaming " +
                "FROM MonitorEvent e JOIN Resource r ON r.ResourceId = e.ResourceId LEFT JOIN MonitorAgent a ON a.MonitorAgentId = r.MonitorAgentId " +
                "LEFT JOIN Category c ON c.CategoryId = r.CategoryId LEFT JOIN Application p ON p.ApplicationId = r.ApplicationId" +
                Where(monitorViewId, resourceId, fromDate, toDate, parameters) +
                " ORDER BY julianday(e.LogDateTime) " + (string.Equals(orderBy?.Trim(), "LogDateTime asc", StringComparison.OrdinalIgnoreCase) ? "ASC" : "DESC") + ", e.MonitorEventId";

            // Paging applies only when both values are positive; otherwise every matching event is
            // returned.
            if (numberOfItems > 0 && page > 0)
            {
                sql += " LIMIT @pageSize OFFSET @pageOffset";
                parameters.Add("pageSize", numberOfItems);
                // Pages count from 1; e.g. 20 items on page 3 skips 40 rows. The cast to long
                // keeps the product from overflowing int.
                parameters.Add("pageOffset", (long)numberOfItems * (page - 1));
            }

            using (var connection = Open())
            {
                // Builds each event from its five parts, hanging the agent, category and
                // application on the resource and the resource on the event.
                return connection.Query<MonitorEvent, Resource, MonitorAgent, Category, Application, MonitorEvent>(sql, (monitorEvent, resource, monitorAgent, category, application) =>
                {
                    resource.MonitorAgent = monitorAgent;
                    resource.Category = category;
                    resource.Application = application;
                    monitorEvent.Resource = resource;
                    return monitorEvent;
                }, parameters, splitOn: "ResourceId,MonitorAgentId,CategoryId,ApplicationId").ToList();
            }
        }

        private static string Where(int? monitorViewId, int? resourceId, DateTime? fromDate, DateTime? toDate, DynamicParameters parameters)
        {
            var where = new List<string>();
            // The view and resource conditions can both apply, which keeps events of that resource
            // only when the view shows it.
            if (monitorViewId.HasValue)
                where.Add("e.ResourceId IN (SELECT m.ResourceId FROM MonitorViewResource m JOIN Resource r ON r.ResourceId = m.ResourceId WHERE m.MonitorViewId = @monitorViewId AND r.IsDeleted = 0)");
            if (resourceId.HasValue)
                where.Add("e.ResourceId = @resourceId");
            // Both date bounds are inclusive and compared through julianday, so each bound is
            // optional and independent.
            if (fromDate.HasValue)
                where.Add("julianday(e.LogDateTime) >= julianday(@fromDate)");
            if (toDate.HasValue)
                where.Add("julianday(e.LogDateTime) <= julianday(@toDate)");

            // All four values are bound even when they are null; only the clauses added above
            // refer to them.
            parameters.AddDynamicParams(new { monitorViewId, resourceId, fromDate, toDate });
            // Starts with a space so that it can be appended straight after the FROM clause.
            return where.Count == 0 ? string.Empty : " WHERE " + string.Join(" AND ", where);
        }
    }
}
