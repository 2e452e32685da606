/*
 * Reads and writes alarm configuration through stored procedures, building a DynamicParameters set
 * in each public method and handing it to one of two private helpers that map result rows into
 * objects with Dapper multi-mapping. Alarm rows become an Alarm with its AlarmAssembly and
 * Stylesheet attached, and recurrence rows become an AlarmRecurrence with up to five time
 * intervals. Each call opens its own connection from the DataAccess base. Writes that return
 * nothing run Execute inside a TransactionScope. Every write sends currentUser as @domainUser.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using System.Transactions;

using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;

using Gallerel.DAL.Dapper;

using Gallerel.DAL;
using Gallerel.Model.Config;
using Gallerel.Authorization.DAL.Abstractions;

namespace Gallerel.Authorization.DAL
{
    public class AlarmsRepository : DataAccess, IAlarmsRepository
    {
        // Constructor
        public AlarmsRepository(IConfiguration configuration, IHttpContextAccessor httpContextAccessor)
            : base(configuration, httpContextAccessor)
        {
        }

        #region ALARM

        public int CountAll(bool includeDeleted, string filter = "")
        {
            DynamicParameters p = new DynamicParameters();
            p.Add("@includeDeleted", includeDeleted);

            if (!string.IsNullOrEmpty(filter))
            {
                p.Add("@s", filter);
            }

            return Count(p, "cnfg_Alarms_CountAll");

        }

        public IList<Alarm> SelectAll(bool includeDeleted, int numberOfItems, int page, string filter = "", string orderBy = "")
        {
            DynamicParameters p = new DynamicParameters();
            p.Add("@includeDeleted", includeDeleted);
            p.Add("@numberOfItems", numberOfItems);
            p.Add("@page", page);

            if (!string.IsNullOrEmpty(filter))
            {
                p.Add("@s", filter);
            }

            if (!string.IsNullOrWhiteSpace(orderBy))
            {
                p.Add("@orderBy", orderBy);
            }

            return Query(p, "cnfg_Alarms_SelectAll").ToList();
        }

        public IList<Alarm> SelectAll(bool includeDeleted, string filter = "")
        {
            DynamicParameters p = new DynamicParameters();
            p.Add("@includeDeleted", includeDeleted);

            if (!string.IsNullOrEmpty(filter))
            {
                p.Add("@s", filter);
            }

            return Query(p, "cnfg_Alarms_SelectAll").ToList();
        }

        /// <summary>
        /// Retrieve all Alarms
        /// </summary>
        /// <param name="includeDeleted">
        ///    <para>True: Retrieves all Alarms</para>
        ///    <para>False: Retrieves all enabled Alarms</para>
        /// </param>
        /// <returns></returns>
        public IList<Alarm> SelectAll(bool includeDeleted)
        {
            DynamicParameters p = new DynamicParameters();
            p.Add("@includeDeleted", includeDeleted);

            return Query(p, "cnfg_Alarms_SelectAll").ToList();
        }

        /// <summary>
        /// The true flag makes any call to this method a compile error; the body only forwards to
        /// SelectById.
        /// </summary>
        [Obsolete("Use SelectById", true)]
        public Alarm GetByKey(int alarmId)
        {
            return this.SelectById(alarmId);
        }
        /// <summary>
        /// Retrieving an alarm by alarmId
        /// </summary>
        /// <param name="alarmId"></param>
        /// <returns></returns>
        public Alarm SelectById(int alarmId)
        {
            DynamicParameters p = new DynamicParameters();
            p.Add("@alarmId", alarmId);

            // FirstOrDefault gives null when no alarm has this id, so callers must check for null.
            return this.Query(p, "cnfg_Alarms_SelectByKey").FirstOrDefault<Alarm>();
        }

        /// <summary>
        /// Deletes an Alarm
        /// </summary>
        /// <param name="alarmId">Uniqiue Alarm id</param>
        public void Delete(int alarmId)
        {
            DynamicParameters p = new DynamicParameters();

            p.Add("@alarmId", alarmId);
            p.Add("@domainUser", currentUser);

            // Required joins an ambient transaction if one exists. The connection is opened inside
            // the scope so that it enlists. If Execute throws, Complete is skipped and disposing
            // the scope rolls the work back.
            using (TransactionScope transactionScope = new TransactionScope(TransactionScopeOption.Required))
            {
                using (var cn = GetSqlConnection())
                {
                    cn.Execute("cnfg_Alarms_Delete", p, commandType: CommandType.StoredProcedure);
                }

                transactionScope.Complete();
            }
        }

        public Alarm Insert(Alarm alarm)
        {
            DynamicParameters p = new DynamicParameters();

            p.Add("@name", alarm.Name);
            // alarm.Assembly must not be null here, or reading PluginGUID throws a
            // NullReferenceException; Version is read from it again further down.
            p.Add("@pluginGUID", alarm.Assembly.PluginGUID);
            p.Add("@description", alarm.Description);
            p.Add("@website", alarm.WebSite);
            // An alarm with no stylesheet sends a null @stylesheetId instead of throwing.
            p.Add("@stylesheetId", alarm.Stylesheet == null ? null : alarm.Stylesheet.StylesheetId);
            p.Add("@settings", alarm.Settings);
            p.Add("@settingsSchema", alarm.SettingsSchema);
            p.Add("@usingStylesheet", alarm.UsingStylesheet);
            p.Add("@specificOptionsSchema", alarm.SpecificOptionsSchema);
            p.Add("@specificOptions", alarm.SpecificOptions);
            p.Add("@version", alarm.Assembly.Version);
            p.Add("@domainUser", currentUser);

            // First throws InvalidOperationException if the procedure returns no row. The value
            // returned is the row the database sends back, not the alarm object that was passed
            // in.
            var response = Query(p, "cnfg_Alarms_Insert").First();

            return response;

        }

        /// <summary>
        /// Only description, website, deleted flag, stylesheet and settings are sent; the name,
        /// plugin GUID, schemas and version go through UpdatePlugin.
        /// </summary>
        public Alarm Update(Alarm alarm)
        {
            DynamicParameters p = new DynamicParameters();

            p.Add("@alarmId", alarm.AlarmId);
            p.Add("@description", alarm.Description);
            p.Add("@website", alarm.WebSite);
            p.Add("@isDeleted", alarm.IsDeleted);
            p.Add("@stylesheetId", alarm.Stylesheet == null ? null : alarm.Stylesheet.StylesheetId);
            p.Add("@settings", alarm.Settings);
            p.Add("@domainUser", currentUser);

            var response = Query(p, "cnfg_Alarms_Update").First();

            return response;
        }

        /// <summary>
        /// This is the counterpart of Update. It sends the plugin-derived fields and the deleted
        /// flag, but not description, website, stylesheet or settings.
        /// </summary>
        public Alarm UpdatePlugin(Alarm alarm)
        {
            DynamicParameters p = new DynamicParameters();

            p.Add("@alarmId", alarm.AlarmId);
            p.Add("@name", alarm.Name);
            p.Add("@pluginGUID", alarm.Assembly.PluginGUID);
            p.Add("@settingsSchema", alarm.SettingsSchema);
            p.Add("@usingStylesheet", alarm.UsingStylesheet);
            p.Add("@specificOptionsSchema", alarm.SpecificOptionsSchema);
            p.Add("@specificOptions", alarm.SpecificOptions);
            p.Add("@isDeleted", alarm.IsDeleted);
            p.Add("@version", alarm.Assembly.Version);
            p.Add("@domainUser", currentUser);

            var response = Query(p, "cnfg_Alarms_UpdatePlugin").First();
                
            return response;
        }

        public List<Alarm> SelectForMonitorView(int monitorViewId)
        {
            DynamicParameters p = new DynamicParameters();
            // The procedure's parameter is named @messageViewId, and it receives the monitor view
            // id.
            p.Add("@messageViewId", monitorViewId);

            return Query(p, "cnfg_Alarms_SelectByMessageViewId").ToList();
        }

        public AlarmRecurrence SelectRecurrenceForAlarmInMonitorView(int alarmId, int monitorViewId)
        {
            DynamicParameters p = new DynamicParameters();
            p.Add("@alarmId", alarmId);
            p.Add("@messageViewId", monitorViewId);

            // Returns null when no recurrence row exists for this alarm and view pair.
            return QueryRecurrence(p, "cnfg_AlarmRecurrence_SelectByAlarmIdAndMessageViewId").FirstOrDefault<AlarmRecurrence>();
        }

        public void UpdateSentForAlarmInMonitorView(int alarmId, int monitorViewId, MonitorStatusCode lastSentStatusCode, DateTime lastSentDateTime)
        {
            DynamicParameters p = new DynamicParameters();
            p.Add("@alarmId", alarmId);
            p.Add("@messageViewId", monitorViewId);
            // The enum is sent as its underlying int value.
            p.Add("@lastSentStatusCode", (int)lastSentStatusCode);
            p.Add("@lastSent", lastSentDateTime);

            // Uses the same transaction pattern as Delete, so a failed Execute never reaches
            // Complete.
            using (TransactionScope transactionScope = new TransactionScope(TransactionScopeOption.Required))
            {
                using (var cn = GetSqlConnection())
                {
                    cn.Execute("cnfg_AlarmRecurrence_UpdateStatusByAlarmIdAndMessageViewId", p, commandType: CommandType.StoredProcedure);
                }

                transactionScope.Complete();
            }
        }

        #endregion

        #region PRIVATE

        /// <summary>
        /// Each row is cut into six objects at the five named columns. Everything before
        /// OkTimeIntervalId becomes the AlarmRecurrence, and each later segment becomes one
        /// TimeInterval in the order Ok, Warning, Error, Unavailable, ConnectionError. Dapper's
        /// default buffered Query reads every row before the connection is disposed.
        /// </summary>
        private IEnumerable<AlarmRecurrence> QueryRecurrence(DynamicParameters p, string procedureName)
        {
            using (var cn = GetSqlConnection())
            {
                return cn.Query<AlarmRecurrence, TimeInterval, TimeInterval, TimeInterval, TimeInterval, TimeInterval, AlarmRecurrence>(procedureName,
                    (ar, oti, wti, eti, uti, sti) =>
                    {
                        // An interval is attached only when both the object and its TimeIntervalId
                        // exist, so a segment with no id leaves the property unset. For example, a
                        // row whose only id is an OkTimeIntervalId of 5 sets just OkTimeInterval.
                        if (oti != null)
                        {
                            if (oti.TimeIntervalId.HasValue)
                            {
                                ar.OkTimeInterval = oti;
                            }
                        }

                        if (wti != null)
                        {
                            if (wti.TimeIntervalId.HasValue)
                            {
                                ar.WarningTimeInterval = wti;
                            }
                        }

                        if (eti != null)
                        {
                            if (eti.TimeIntervalId.HasValue)
                            {
                                ar.ErrorTimeInterval = eti;
                            }
                        }

                        if (uti != null)
                        {
                            if (uti.TimeIntervalId.HasValue)
                            {
                                ar.UnavailableTimeInterval = uti;
                            }
                        }

                        if (sti != null)
                        {
                            if (sti.TimeIntervalId.HasValue)
                            {
                                // The last segment, split at ConnectionErrorTimeIntervalId, goes
                                // to ConnectionErrorTimeInterval.
                                ar.ConnectionErrorTimeInterval = sti;
                            }
                        }

                        return ar;
                    },
                    p,
                    splitOn: "OkTimeIntervalId,WarningTimeIntervalId,ErrorTimeIntervalId,UnavailableTimeIntervalId,ConnectionErrorTimeIntervalId",
                    commandType: CommandType.StoredProcedure);
            }

        }

        /// <summary>
        /// Columns before PluginGUID map to Alarm, the columns from PluginGUID up to StylesheetId
        /// map to AlarmAssembly, and the rest map to Stylesheet. The procedure's column order must
        /// match these split points. As in QueryRecurrence, the default buffered Query reads all
        /// rows before the connection closes.
        /// </summary>
        private IEnumerable<Alarm> Query(DynamicParameters p, string procedureName)
        {
            using (var cn = GetSqlConnection())
            {
                return cn.Query<Alarm, AlarmAssembly, Stylesheet, Alarm>(procedureName,
                    (a, aa, s) =>
                    {
                        // Both parts are attached as they come, so a null stylesheet segment
                        // leaves Alarm.Stylesheet null, which Insert and Update handle.
                        a.Assembly = aa;
                        a.Stylesheet = s;
                        return a;
                    },
                    p,
                    splitOn: "PluginGUID,StylesheetId",
                    commandType: CommandType.StoredProcedure);
            }
        }
        #endregion
    }
}
