using System.Collections.Generic;
using Dapper;
using Gallerel.Model.Config;
using Gallerel.Model.Config.Types;

namespace IBSS.Libraries.Core
{
    /// <summary>
    /// The message types of the repository, used by services.
    /// </summary>
    public class MessageTypeManager : RepositoryItemManager<MessageType>
    {
        private const string OfService = "MessageTypeId IN (SELECT MessageTypeId FROM MessageTypeInService WHERE ServiceId = @relatedId)";

        public MessageTypeManager(string connectionString, string userName) : base(connectionString, userName)
        {
        }

        protected override string Table => "MessageType";

        protected override string IdColumn => "MessageTypeId";

        protected override CustomMetaDataRepositoryTypes RepositoryType => CustomMetaDataRepositoryTypes.MessageTypes;

        protected override ConfigItemTypes ItemType => ConfigItemTypes.MessageType;

        protected override string RelatedTo(ConfigItemTypes type) => type == ConfigItemTypes.Service ? OfService : null;

        public List<MessageType> GetAllByServiceId(int serviceId) => GetItems(true, -1, -1, null, null, new List<string> { OfService }, new DynamicParameters(new { relatedId = serviceId }));

        public List<MessageType> GetAllActiveByServiceId(int serviceId) => GetItems(false, -1, -1, null, null, new List<string> { OfService }, new DynamicParameters(new { relatedId = serviceId }));
    }
}
