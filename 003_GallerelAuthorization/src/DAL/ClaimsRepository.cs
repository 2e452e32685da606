using System.Collections.Generic;
using System.Data;

using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;

using Gallerel.DAL.Dapper;

using Gallerel.DAL;
using Gallerel.Model.Config;
using Gallerel.Authorization.DAL.Abstractions;
using System.Collections.ObjectModel;

namespace Gallerel.Authorization.DAL
{
    public class ClaimsRepository : DataAccess, IClaimsRepository
    {
        // Constructor
        public ClaimsRepository(IConfiguration configuration, IHttpContextAccessor httpContextAccessor)
            : base(configuration, httpContextAccessor)
        {
        }

        #region Claim

        /// <summary>
        /// Retrieves all Claims with roles
        /// </summary>
        /// <param name="includeDeleted">
        ///    <para>True: Returns all Claims, regardless is it's enabled or not</para>
        ///    <para>False: Retrieves all enabled Claims</para>
        /// </param>
        /// <returns>List of Claims</returns>
        public List<InternalClaim> SelectAll(bool includeDeleted)
        {
            DynamicParameters p = new DynamicParameters();
            p.Add("@includeDeleted", includeDeleted);

            return this.Query("cnfg_Claims_SelectAll", p);
        }

        #endregion

        #region PRIVATE

        /// <summary>
        /// Folds the flat claim-role rows into one claim per ClaimId. This relies on the procedure
        /// returning rows grouped by ClaimId. If the rows for one claim are not next to each other,
        /// the claim appears twice with its roles split between the copies.
        /// </summary>
        private List<InternalClaim> Query(string procedureName, DynamicParameters p)
        {
            InternalClaim currentClaim = null;
            var claims = new List<InternalClaim>();

            using (var cn = GetSqlConnection())
            {
                // Note the Splitn on Role Id so all our infos that we need are mapped into our domain model
                cn.Query<InternalClaim, Role, InternalClaim>(procedureName,
                        (clm, r) =>
                        {
                            if (currentClaim == null || currentClaim.ClaimId != clm.ClaimId)
                            {
                                //first time here or new claim id
                                clm.Roles = new Collection<Role>();
                                claims.Add(clm);
                                currentClaim = clm;
                            }

                            // A claim with no roles still gets an empty Roles collection rather
                            // than null.
                            if (r != null) // avoids null after the left join for claims without roles
                            {
                                currentClaim.Roles.Add(r);
                            }

                            return currentClaim;
                        },
                        p,
                        splitOn: "RoleId",
                        commandType: CommandType.StoredProcedure);
            }

            return claims;
        }
        #endregion
    }
}
