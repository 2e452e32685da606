/*
 * Reads and writes system parameter records through stored procedures named
 * cnfg_SystemParameters_*, mapping each result row onto SystemParameter. Every public method
 * builds a DynamicParameters set and passes it, with a procedure name, to the private Query helper
 * or to the inherited Execute. Insert and Update share one parameter builder, which stamps each
 * write with the inherited currentUser and a correlation id.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using Gallerel.DAL.Dapper;

using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;

using Gallerel.DAL;
using Gallerel.Model.Config;

namespace Gallerel.Authorization.DAL
{
    using VALRITO.Libraries.Common.Generic;

    using Gallerel.Authorization.DAL.Abstractions;

    public class SystemParametersRespository : DataAccess, ISystemParametersRespository
    {
        public SystemParametersRespository(IConfiguration configuration, IHttpContextAccessor httpContextAccessor) : base(configuration, httpContextAccessor)
        {
        }

        /// <summary>
        /// Selects all system parameters
        /// </summary>
        /// <returns>A list with <see cref="SystemParameter">system parameters</see></returns>
        public IList<SystemParameter> SelectAll()
        {
            // No parameters are added, so the procedure runs unfiltered and ToList collects every
            // row it returns.
            var p = new DynamicParameters();

            return this.Query(p, "cnfg_SystemParameters_SelectAll").ToList();
        }

        /// <summary>
        /// Selects a specific system parameter
        /// </summary>
        /// <returns><see cref="SystemParameter">A system parameters</see>s</returns>
        public SystemParameter SelectById(int systemParameterId)
        {
            var p = new DynamicParameters();
            p.Add("@systemParameterId", systemParameterId);

            // SingleOrDefault gives null when no row matches and throws if the procedure returns
            // more than one row.
            return this.Query(p, "cnfg_SystemParameters_SelectById").SingleOrDefault<SystemParameter>();
        }

        /// <summary>
        /// Selects a specific system parameter based on key
        /// </summary>
        /// <returns><see cref="SystemParameter">A system parameters</see>s</returns>
        public SystemParameter SelectByKey(string key)
        {
            var p = new DynamicParameters();
            p.Add("@key", key);

            // As with SelectById, a missing key gives null and more than one row for a key throws.
            return this.Query(p, "cnfg_SystemParameters_SelectByKey").SingleOrDefault<SystemParameter>();
        }

        /// <summary>
        /// Inserts a new system parameter
        /// </summary>
        /// <returns><see cref="SystemParameter">A system parameters</see></returns>
        [Obsolete("Use Insert with correlationId")]
        public SystemParameter Insert(SystemParameter systemParameter)
        {
            // Each call to this overload gets a fresh correlation id, so its write cannot be
            // grouped with other writes under a shared id.
            Guid correlationId = SequentialGuid.NewSequentialGuid();
            return this.Insert(systemParameter, correlationId);
        }

        /// <summary>
        /// Inserts a new system parameter
        /// </summary>
        /// <returns><see cref="SystemParameter">A system parameters</see></returns>
        public SystemParameter Insert(SystemParameter systemParameter, Guid correlationId)
        {
            // Insert uses the same builder as Update, so both send key, value, data type,
            // description, acting user and correlation id.
            var p = this.CreateDefaultInsertUpdateParameters(systemParameter, correlationId);

            return this.Query(p, "cnfg_SystemParameters_Insert").SingleOrDefault<SystemParameter>();
        }

        /// <summary>
        /// Updates a system parameter
        /// </summary>
        /// <returns><see cref="SystemParameter">A system parameters</see></returns>
        [Obsolete("Use Update with correlationId")]
        public SystemParameter Update(SystemParameter systemParameter)
        {
            Guid correlationId = SequentialGuid.NewSequentialGuid();
            return this.Update(systemParameter, correlationId);
        }

        /// <summary>
        /// Updates a system parameter
        /// </summary>
        /// <returns><see cref="SystemParameter">A system parameters</see></returns>
        public SystemParameter Update(SystemParameter systemParameter, Guid correlationId)
        {
            var p = this.CreateDefaultInsertUpdateParameters(systemParameter, correlationId);

            // The id is added on top of the shared fields to pick the row being changed.
            p.Add("@systemParameterId", systemParameter.SystemParameterId);

            return this.Query(p, "cnfg_SystemParameters_Update").SingleOrDefault<SystemParameter>();
        }

        /// <summary>
        /// Deletes a system parameter
        /// </summary>
        public void Delete(SystemParameter systemParameter)
        {
            var p = new DynamicParameters();
            p.Add("@systemParameterId", systemParameter.SystemParameterId);
            // Only the id and the acting user are sent; no other field of systemParameter is read.
            p.Add("@domainUser", this.currentUser);

            this.Execute(p, "cnfg_SystemParameters_Delete");
        }

        /// <summary>
        /// Collects the fields common to inserting and updating, and records this.currentUser as
        /// the acting user.
        /// </summary>
        private DynamicParameters CreateDefaultInsertUpdateParameters(SystemParameter systemParameter, Guid correlationId)
        {
            var p = new DynamicParameters();

            p.Add("@key", systemParameter.Key);
            p.Add("@value", systemParameter.Value);
            p.Add("@dataType", systemParameter.DataType);
            p.Add("@description", systemParameter.Description);
            p.Add("@domainUser", this.currentUser);
            p.Add("@correlationId", correlationId);

            return p;
        }

        private IEnumerable<SystemParameter> Query(DynamicParameters p, string procedureName)
        {
            // A connection is obtained for each call and disposed when this method exits.
            using var sqlConnection = this.GetSqlConnection();

            // Runs procedureName as a stored procedure, binding p's names to its parameters and
            // mapping each row's columns onto SystemParameter properties by name.
            return sqlConnection.Query<SystemParameter>(procedureName, p, commandType: CommandType.StoredProcedure);
        }
    }
}
