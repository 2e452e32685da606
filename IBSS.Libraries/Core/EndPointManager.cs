using System.Collections.Generic;
using Dapper;
using Gallerel.Model.Config;
using Gallerel.Model.Config.Types;

namespace IBSS.Libraries.Core
{
    /// <summary>
    /// The end points of the repository: where services send or receive messages.
    /// </summary>
    public class EndPointManager : RepositoryItemManager<EndPoint>
    {
        private const string OfService = "EndPointId IN (SELECT EndPointId FROM EndPointInService WHERE ServiceId = @relatedId)";

        public EndPointManager(string connectionString, string userName) : base(connectionString, userName)
        {
        }

        protected override string Table => "EndPoint";

        protected override string IdColumn => "EndPointId";

        protected override CustomMetaDataRepositoryTypes RepositoryType => CustomMetaDataRepositoryTypes.EndPoints;

        protected override ConfigItemTypes ItemType => ConfigItemTypes.EndPoint;

        protected override string RelatedTo(ConfigItemTypes type) => type == ConfigItemTypes.Service ? OfService : null;

        public List<EndPoint> GetAllByServiceId(int serviceId) => GetItems(true, -1, -1, null, null, new List<string> { OfService }, new DynamicParameters(new { relatedId = serviceId }));

        public List<EndPoint> GetAllActiveByServiceId(int serviceId) => GetItems(false, -1, -1, null, null, new List<string> { OfService }, new DynamicParameters(new { relatedId = serviceId }));
    }
}
