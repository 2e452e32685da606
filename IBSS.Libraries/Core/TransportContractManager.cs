using System.Collections.Generic;
using System.Linq;
using Dapper;
using Gallerel.Model.Config;

namespace IBSS.Libraries.Core
{
    /// <summary>
    /// The transport contracts: how a contract's messages travel (its end points and message types).
    /// </summary>
    public class TransportContractManager : ConfigDatabaseManager
    {
        public TransportContractManager(string connectionString, string userName) : base(connectionString, userName)
        {
        }

        /// <summary>
        /// The transport contracts with the end point and the message type (an id of -1 is not used).
        /// </summary>
        public List<TransportContract> GetByMessageTypeIdAndEndPointId(int messageTypeId, int endPointId)
        {
            using (var connection = Open())
            {
                return connection.Query<TransportContract>(
                    "SELECT * FROM TransportContract t WHERE (@endPointId = -1 OR t.TransportContractId IN (SELECT TransportContractId FROM EndPointInTransportContract WHERE EndPointId = @endPointId)) " +
                    "AND (@messageTypeId = -1 OR t.TransportContractId IN (SELECT TransportContractId FROM MessageTypeInTransportContract WHERE MessageTypeId = @messageTypeId)) ORDER BY t.Name",
                    new { messageTypeId, endPointId }).ToList();
            }
        }
    }
}
