using System.Collections.Generic;
using Dapper;
using Gallerel.Model.Config;
using Gallerel.Model.Config.Types;

namespace IBSS.Libraries.Core
{
    /// <summary>
    /// The systems of the repository; a system holds services, and contracts join a system and a service.
    /// </summary>
    public class SystemManager : RepositoryItemManager<Gallerel.Model.Config.System>
    {
        public SystemManager(string connectionString, string userName) : base(connectionString, userName)
        {
        }

        protected override string Table => "System";

        protected override string IdColumn => "SystemId";

        protected override CustomMetaDataRepositoryTypes RepositoryType => CustomMetaDataRepositoryTypes.Systems;

        protected override ConfigItemTypes ItemType => ConfigItemTypes.System;

        protected override string RelatedTo(ConfigItemTypes type)
        {
            switch (type)
            {
                case ConfigItemTypes.Service: return "SystemId IN (SELECT SystemId FROM Service WHERE ServiceId = @relatedId)";
                case ConfigItemTypes.Contract: return "SystemId IN (SELECT SystemId FROM Contract WHERE ContractId = @relatedId)";
                default: return null;
            }
        }

        /// <summary>
        /// The system of the service, or null.
        /// </summary>
        public Gallerel.Model.Config.System GetSystemByServiceId(int serviceId) => Get(RelatedTo(ConfigItemTypes.Service).Replace("@relatedId", "@serviceId"), new { serviceId });
    }
}
